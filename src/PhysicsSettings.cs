/*
 * Shared tuning constants for gravity, platform thrusters, masses and the pull between crates and
 * the platform.
 */
using Microsoft.Xna.Framework;

namespace Blocks
{
	public class PhysicsSettings
	{
		public const float GRAVITY                      = -30;
		public const float PLATFORM_THRUSTER_FORCE      = 800;
		public const float PLATFORM_THRUSTER_OFFSET     = 0.88f;
		public const float PLATFORM_MASS                = 7.5f;
		public const float CRATE_MASS                   = 5;
		public const float CRATE_PLATFORM_ATTRACTION_FORCE = 200;
	}
}
