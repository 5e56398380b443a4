// Stand-in for the Oops namespaces the game imports but uses nothing from (Oops, Oops.Xna.Framework, .Graphics, .Renderer); the game never selects Oops.
namespace Oops { internal static class Marker { } }
namespace Oops.Xna.Framework { internal static class Marker { } }
namespace Oops.Xna.Framework.Graphics { internal static class Marker { } }
namespace Oops.Xna.Framework.Renderer { internal static class Marker { } }
