/*
 * Five thruster commands: turn the left or right thruster on or off, or turn both off.
 */
namespace Blocks.Levels
{
	public enum ThrusterAdjust
	{
		LEFT_ON,
		LEFT_OFF,
		RIGHT_ON,
		RIGHT_OFF,
		BOTH_OFF
    }
}
