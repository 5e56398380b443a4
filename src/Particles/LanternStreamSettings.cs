/*
 * Configures a gentle additive point emitter whose particles drift up slowly. Gravity is set to
 * Vector3.Up, so they keep accelerating upward instead of falling.
 */
using System;
using Microsoft.Xna.Framework;

namespace Blocks.Particles
{
    internal class LanternStreamSettings : EmitterSettings
    {
        public LanternStreamSettings()
        {
            // 20 equals ten particles per second times the two-second lifetime.
            this.MaxParticles = 20;
            this.Lifetime = TimeSpan.FromSeconds(2);
            this.ParticlesPerSecond = 10;

            this.MinVelocityX = -1f;
            this.MaxVelocityX = 1f;
            this.MinVelocityY = 2f;
            this.MaxVelocityY = 4f;
            this.MinVelocityZ = -1f;
            this.MaxVelocityZ = 1f;
            this.StartingVelocity = Vector3.Zero;

            this.EndingVelocityScale = 1;

            this.Gravity = Vector3.Up;

            // Alpha runs 0, 1, 0 across the three colours, so each particle fades in and back out.
            this.StartColor = new Vector4(1f, 1f, 1f, 0f);
            this.MidColor = new Vector4(1f, 1f, 1f, 1f);
            this.EndColor = new Vector4(1f, 1f, 1f, 0f);

            this.StartSize = 4f;
            this.MidSize = 10f;
            this.EndSize = 0f;

            this.Type = EmitterType.POINT;

            this.MinRotationSpeed = 0f;
            this.MaxRotationSpeed = 0f;

            this.MinAgeScale = 1f;
            this.MaxAgeScale = 1.25f;

            this.AdditiveBlending = true;
        }
    }
}
