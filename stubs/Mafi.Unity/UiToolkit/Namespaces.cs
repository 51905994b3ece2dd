// Stand-in for the game's Mafi.Unity assembly: placeholders so that namespaces the mod imports exist.
namespace Mafi.Unity.Ui.Library
{
    /// <summary>Placeholder: this namespace holds nothing the stand-in needs.</summary>
    public static class UiLibraryNamespace
    {
    }
}

namespace Mafi.Unity.UiStatic
{
    /// <summary>Placeholder: this namespace holds nothing the stand-in needs.</summary>
    public static class UiStaticNamespace
    {
    }
}

namespace Mafi.Unity.UiToolkit.Core
{
    /// <summary>Placeholder: this namespace holds nothing the stand-in needs.</summary>
    public static class UiToolkitCoreNamespace
    {
    }
}
