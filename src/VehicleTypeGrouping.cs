using System.Collections.Generic;

namespace UtilitiesPP;

/// <summary>
/// Battery (Battery), digger (SD), heavy (H) and fork-front (S) variants share the base proto's
/// pool counter. A known suffix is stripped only when the resulting base id actually exists.
/// </summary>
public static class VehicleTypeGrouping {
    /// <summary>
    /// Resolves <paramref name="id"/> to its base prototype id if a known variant
    /// suffix is present and the resulting base id is an existing prototype;
    /// otherwise returns <paramref name="id"/> unchanged.
    /// </summary>
    public static string ResolveBaseId(string id, HashSet<string> existingIds) {
        // The length check demands at least one character beyond "Battery", so the base id is
        // never empty.
        if (id.Length > 7 && id.EndsWith("Battery")) {
            string baseId = id.Substring(0, id.Length - 7);
            if (existingIds.Contains(baseId)) {
                return baseId;
            }
        }

        // Digger: strip the "SD" suffix (e.g. UPG8SSD -> UPG8S).
        if (id.Length > 2 && id.EndsWith("SD")) {
            string candidate = id.Substring(0, id.Length - 2);
            if (existingIds.Contains(candidate)) {
                return candidate;
            }
        }

        // Heavy / fork-front variant: strip a single trailing "H" or "S"
        // (e.g. UPGC30H -> UPGC30, UPG2SS -> UPG2S).
        if (id.Length > 1) {
            // Only one character is stripped, so resolution is not repeated on the result.
            if (id.EndsWith("H") || id.EndsWith("S")) {
                string candidate = id.Substring(0, id.Length - 1);
                if (existingIds.Contains(candidate)) {
                    return candidate;
                }
            }
        }

        // Ids with no suffix, or whose stripped form is not an existing id, map to themselves.
        return id;
    }
}
