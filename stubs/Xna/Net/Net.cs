// Stand-in for the Microsoft.Xna.Framework.Net namespace (the game only imports it).
namespace Microsoft.Xna.Framework.Net
{
    /// <summary>Placeholder so the game's `using` of this namespace compiles.</summary>
    public enum NetworkSessionType { Local }
}
