/*
 * Eleven tween curves: linear, four polynomial powers, sinusoidal, exponential, circular, elastic,
 * back and bounce.
 */
namespace Blocks.Utils.Tweening
{
	public enum TweenType
	{
		LINEAR,
		QUADRATIC,
		CUBIC,
		QUARTIC,
		QUINTIC,
		SINUSOIDAL,
		EXPONENTIAL,
		CIRCULAR,
		ELASTIC,
		BACK,
		BOUNCE
	}
}
