/*
 * Four easing choices: none, ease in, ease out, or ease in and out.
 */
namespace Blocks.Utils.Tweening
{
	public enum EaseType
	{
		NONE,
		EASE_IN,
		EASE_OUT,
		EASE_IN_OUT
	}
}
