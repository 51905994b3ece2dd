using System;
using Mafi;

namespace UtilitiesPP
{
    /// <summary>Reflection helpers for game types that are found by name.</summary>
    public static class UtilitiesReflection
    {
        /// <summary>
        /// The type with the given assembly-qualified name, or null after a logged warning that
        /// names the feature that needs it.
        /// </summary>
        public static Type GetTypeOrWarn(string assemblyQualifiedName, string featureDescription)
        {
            Type type = Type.GetType(assemblyQualifiedName);
            if (type == null)
                Log.Warning(featureDescription + ": type '" + assemblyQualifiedName + "' not found, feature disabled.");
            return type;
        }
    }
}
