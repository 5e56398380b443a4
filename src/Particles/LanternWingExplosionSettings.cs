/*
 * Fills an EmitterSettings preset with fixed values in its constructor. It differs from the other
 * two presets by using the POINT type, setting DiscreteMinMaxX and DiscreteXRange, and allowing a
 * MaxAgeScale of 3.
 */
using System;
using Microsoft.Xna.Framework;

namespace Blocks.Particles
{
    class LanternWingExplosionSettings : EmitterSettings
    {
        public LanternWingExplosionSettings()
        {
            MaxParticles = 50;
            Lifetime = TimeSpan.FromSeconds(2.0);
            ParticlesPerSecond = 50;
            // X spans -10 to 10, which is wider than the bounds given for Y and Z.
            MinVelocityX = -10;
            MaxVelocityX = 10f;
            MinVelocityY = .5f;
            MaxVelocityY = -.5f;
            MinVelocityZ = .5f;
            MaxVelocityZ = -.5f;
            DiscreteMinMaxX = true;
            DiscreteXRange = 1;
            StartingVelocity = Vector3.Zero;
            EndingVelocityScale = 1f;
            Gravity = Vector3.Zero;
            StartColor = new Vector4(1, 1, 1, 0);
            MidColor = new Vector4(1, 1, 1, 1);
            EndColor = new Vector4(1, 1, 1, 1);
            ColorRangeStart = new Vector3(1, .25f, .25f);
            ColorRangeEnd = new Vector3(1, 1, 1);
            StartSize = 3;
            MidSize = 4;
            EndSize = 0;
            // BoxSize is not assigned here, so it keeps whatever value EmitterSettings gives it.
            Type = EmitterType.POINT;
            MinRotationSpeed = 0;
            MaxRotationSpeed = 0;
            MinAgeScale = 1;
            // With MinAgeScale at 1, this allows a scale up to three times the base, compared with
            // 1.25 in the other presets.
            MaxAgeScale = 3;
            AdditiveBlending = true;
        }
    }
}
