/*
 * Two camera projection choices: perspective or orthographic.
 */
namespace Blocks.Cameras
{
	public enum ProjectionType
	{
		PERSPECTIVE,
		ORTHOGRAPHIC
	}
}
