/*
 * Signature for collision handlers that receive both JigLibX collision skins by reference.
 */
using JigLibX.Collision;

namespace Blocks.Physics
{
    public delegate void CollisionCallbackDelegate(ref CollisionSkin owner, ref CollisionSkin collidee);
}
