/*
 * Configures a point emitter for a bright additive burst of up to 100 particles. They launch
 * upward at 5 to 15 with up to 3 of sideways spread either way, then are pulled back down by a
 * gravity of 7 over a three-second lifetime.
 */
using System;
using Microsoft.Xna.Framework;

namespace Blocks.Particles
{
    internal class LanternExplosionSettings : EmitterSettings
    {
        public LanternExplosionSettings()
        {
            this.MaxParticles = 100;
            this.Lifetime = TimeSpan.FromSeconds(3);
            this.ParticlesPerSecond = 100;

            this.MinVelocityX = -3f;
            this.MaxVelocityX = 3f;
            this.MinVelocityY = 5f;
            this.MaxVelocityY = 15f;
            this.MinVelocityZ = -3;
            this.MaxVelocityZ = 3f;

            this.StartingVelocity = Vector3.Zero;

            this.EndingVelocityScale = 1;

            this.Gravity = Vector3.Down * 7f;

            // The start colour has alpha 0 while the mid and end colours are opaque white, so
            // particles fade in but do not fade out; size likewise goes 4, 7, 0.
            this.StartColor = new Vector4(1f, 1f, 1f, 0f);
            this.MidColor = new Vector4(1f, 1f, 1f, 1f);
            this.EndColor = new Vector4(1f, 1f, 1f, 1f);

            this.ColorRangeStart = new Vector3(1f, 0.25f, 0.25f);
            this.ColorRangeEnd = new Vector3(1f, 1f, 1f);

            this.StartSize = 4f;
            this.MidSize = 7f;
            this.EndSize = 0f;

            this.Type = EmitterType.POINT;

            this.MinRotationSpeed = 0f;
            this.MaxRotationSpeed = 0f;

            this.MinAgeScale = 1f;
            this.MaxAgeScale = 2f;

            this.AdditiveBlending = true;
        }
    }
}
