/*
 * Settings for a glowing box-shaped swarm: 10 particles per second, each living 4 seconds.
 * Velocities are random within ±5 on each axis, with no gravity and additive blending. Colour
 * alpha and size rise at mid-life and fall back by the end.
 */
using System;
using Microsoft.Xna.Framework;

namespace Blocks.Particles
{
	class FireflySettings : EmitterSettings
	{
		public FireflySettings()
		{
			// 10 per second over a 4-second lifetime gives 40, which equals this cap.
			MaxParticles = 40;
			Lifetime = TimeSpan.FromSeconds(4.0);
			ParticlesPerSecond = 10;
			WorldRelative = true;
			MinVelocityX = -5f;
			MaxVelocityX = 5f;
			MinVelocityY = -5f;
			MaxVelocityY = 5f;
			MinVelocityZ = -5f;
			MaxVelocityZ = 5f;
			StartingVelocity = Vector3.Zero;
			EndingVelocityScale = 1.0f;
			Gravity = Vector3.Zero;
			StartColor = new Vector4(0.7f, 0.86f, 0.0f, 0.0f);
			MidColor = new Vector4(0.7f, 0.86f, 0.0f, 10.0f);
			EndColor = new Vector4(0.7f, 0.86f, 0.0f, 0.0f);
			StartSize = 0.5f;
			MidSize = 1.25f;
			EndSize = 0.5f;
			Type = EmitterType.BOX;
			BoxSize = new Vector3(200f, 50f, 50f);
			MinRotationSpeed = 0f;
			MaxRotationSpeed = 0f;
			MinAgeScale = 1f;
			MaxAgeScale = 3f;
			AdditiveBlending = true;
		}
	}
}
