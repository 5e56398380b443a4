/*
 * Names four alpha modes: none, blending, alpha testing and additive.
 */
namespace Blocks.Assets
{
	public enum AlphaType
	{
		NONE,
		ALPHA_BLEND,
		ALPHA_TEST,
		ADDITIVE
	}
}
