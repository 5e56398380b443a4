/*
 * Three replay modes: none, ghost, or a full replay.
 */
namespace Blocks.Levels
{
	public enum ReplayMode
	{
		NONE,
		GHOST,
		FULL
	}
}
