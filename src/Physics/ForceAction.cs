/*
 * Groups one force request: the target controller, a world or local frame, the force vector, and
 * an application point with a flag saying whether to use it.
 */
using Blocks.Physics.Forces;
using Microsoft.Xna.Framework;

namespace Blocks.Physics
{
    public struct ForceAction
    {
        public BlocksPhysicsController ForceController;
        public ForceType ForceType;
        public Vector3 Force;
        public Vector3 ForcePosition;
        public bool UseForcePosition;
    }
}
