/*
 * Three body kinds: static, dynamic and kinematic.
 */
namespace Blocks.Physics
{
	public enum PhysicsType
	{
		Static,
        Dynamic,
        Kinematic
	}
}
