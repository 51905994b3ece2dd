// Stand-in for the blueprint designer's toolkit mod (another mod that the code finds by its assembly name): a plain replacement so the mod runs outside the game.
namespace DesignerToolkit
{
    /// <summary>Nothing is called in it: being loaded, under an assembly name with "DesignerToolkit", is all it does.</summary>
    public static class DesignerToolkitMod
    {
    }
}
