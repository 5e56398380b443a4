/*
 * Three physics framework choices: JigLibX, OOPS and Box2D.
 */
namespace Blocks.Physics
{
	public enum PhysicsFramework
	{
		JIGLIBX,
        OOPS,
        BOX2D
	}
}
