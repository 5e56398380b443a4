/*
 * Sets up a short fire-like particle effect: about 20 particles at most, emitted 40 per second
 * from a point, each living roughly 0.2 seconds, with no gravity and additive blending.
 */
using System;
using Microsoft.Xna.Framework;

namespace Blocks.Particles
{
    class FireSettings : EmitterSettings
    {
        public FireSettings()
        {
            MaxParticles = 20;
            Lifetime = TimeSpan.FromSeconds(.2f);
            ParticlesPerSecond = 40;

            WorldRelative = false;

            MinVelocityX = -1;
            MaxVelocityX = 1;

            MinVelocityY = -10;
            MaxVelocityY = -20;

            MinVelocityZ = -1;
            MaxVelocityZ = 1;

            StartingVelocity = Vector3.Zero;
            EndingVelocityScale = 1.0f;

            Gravity = Vector3.Zero;

            // The start and end alphas are 0 and the mid alpha is 1, so each particle fades in and
            // then fades out over its life.
            StartColor = new Vector4(.5f, .1f, 1f, 0f);
            MidColor = new Vector4(1f, .7f, .1f, 1);
            EndColor = new Vector4(1f, .1f, .1f, 0f);

            StartSize = 1f;
            MidSize = 3f;
            EndSize = 3f;

            Type = EmitterType.POINT;

            MinRotationSpeed = 0;
            MaxRotationSpeed = 0;

            MinAgeScale = 1f;
            MaxAgeScale = 1.25f;

            AdditiveBlending = true;
        }
    }
}
