/*
 * Two reference frames for a force: world or local.
 */
namespace Blocks.Physics
{
	public enum ForceType
	{
		WORLD,
        LOCAL
	}
}
