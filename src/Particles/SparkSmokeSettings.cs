/*
 * Configures a short smoke puff for sparks. Grey particles come from a single point, relative to
 * the emitter rather than the world, and rise under upward gravity. They grow from size 3 to 7,
 * have no spin, and fade to transparent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.Particles
{
    class SparkSmokeSettings : EmitterSettings
    {
        public SparkSmokeSettings()
        {
            MaxParticles = 4;
            // At 4 per second and 0.4 seconds of life, about 4 × 0.4 = 1.6 particles are alive at
            // once, well under the cap of 4.
            Lifetime = TimeSpan.FromSeconds(0.4f);
            ParticlesPerSecond = 4;
            WorldRelative = false;

            MinVelocityX = -5;
            MaxVelocityX = 5;
            MinVelocityY = -5;
            MaxVelocityY = -20;
            MinVelocityZ = -5;
            MaxVelocityZ = 5;

            StartingVelocity = Vector3.Zero;
            EndingVelocityScale = 1f;
            // Gravity points up at twice unit strength, so the smoke drifts upward.
            Gravity = Vector3.Up * 2;

            StartColor = new Vector4(0.75f, 0.75f, 0.75f, 1f);
            MidColor = new Vector4(0.75f, 0.75f, 0.75f, 1f);
            EndColor = new Vector4(0.75f, 0.75f, 0.75f, 0f);

            StartSize = 3;
            MidSize = 7;
            EndSize = 7;

            Type = EmitterType.POINT;
            MinRotationSpeed = 0f;
            MaxRotationSpeed = 0f;

            MinAgeScale = 1f;
            MaxAgeScale = 1.25f;

            AdditiveBlending = false;
        }
    }
}
