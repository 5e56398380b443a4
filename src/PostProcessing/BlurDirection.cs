/*
 * Blur axis choice for a pass: X or Y.
 */
namespace Blocks.PostProcessing
{
	public enum BlurDirection
	{
		X,
		Y
	}
}
