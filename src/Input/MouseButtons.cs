/*
 * Identifies the three mouse buttons: left, middle and right.
 */
namespace Blocks.Input
{
	public enum MouseButtons
	{
		LEFT,
		MIDDLE,
		RIGHT
	}
}
