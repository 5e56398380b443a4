/*
 * Three panel modes: a win panel, a lose panel, or hidden.
 */
namespace Blocks.GUI
{
	public enum PanelMode
	{
		WIN,
		LOSE,
		HIDDEN
	}
}
