/*
 * Parameterless void callback type for transitions.
 */
namespace Blocks
{
	public delegate void TransitionCallback();
}
