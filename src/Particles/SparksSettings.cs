/*
 * Sets up a short burst of additive-blended sparks, emitted from a point. At 25 per second with a
 * cap of 25, they live half a second.
 */
using System;
using Microsoft.Xna.Framework;

namespace Blocks.Particles
{
    class SparksSettings : EmitterSettings
    {
        public SparksSettings()
            : base()
        {
            MaxParticles = 25;
            Lifetime = TimeSpan.FromSeconds(0.5);
            ParticlesPerSecond = 25;
            WorldRelative = false;

            MinVelocityX = -5;
            MaxVelocityX = 5;
            MinVelocityY = -10;
            MaxVelocityY = -30;
            MinVelocityZ = -5;
            MaxVelocityZ = 5;

            StartingVelocity = Vector3.Zero;
            EndingVelocityScale = 1;
            // Gravity pulls the sparks down at twice the unit down vector.
            Gravity = Vector3.Down * 2;
            // Colour runs from (1, 0.7, 1) through (1, 0.7, 0.1) to (1, 0.1, 0.1), as size shrinks
            // from 1 to 0.
            StartColor = new Vector4(1.0f, 0.7f, 1.0f, 1.0f);
            MidColor = new Vector4(1.0f, 0.7f, 0.1f, 1.0f);
            EndColor = new Vector4(1.0f, 0.1f, 0.1f, 1.0f);
            StartSize = 1;
            MidSize = 1;
            EndSize = 0;
            Type = EmitterType.POINT;
            MinRotationSpeed = 0;
            MaxRotationSpeed = 0;
            MinAgeScale = 1;
            MaxAgeScale = 1.25f;
            AdditiveBlending = true;
        }
    }
}
