/*
 * Three emitter shapes: a single point, a box or a path.
 */
namespace Blocks.Particles
{
	public enum EmitterType
	{
		POINT,
		BOX,
		PATH
	}
}
