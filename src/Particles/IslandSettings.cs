/*
 * Fills an EmitterSettings preset with fixed values in its constructor. Unlike the explosion
 * preset, it also sets the colour range pair and gives a larger particle count and a longer
 * lifetime.
 */
using System;
using Microsoft.Xna.Framework;

namespace Blocks.Particles
{
    class IslandSettings: EmitterSettings
    {
        public IslandSettings()
        {
            MaxParticles = 100;
            Lifetime = TimeSpan.FromSeconds(4.0);
            ParticlesPerSecond = 25;
            // X and Z span -1 to 1, while Y spans 3 to 4, so every drawn Y velocity is positive
            // and larger than any X or Z value.
            MinVelocityX = -1;
            MaxVelocityX = 1f;
            MinVelocityY = 3;
            MaxVelocityY = 4f;
            MinVelocityZ = -1f;
            MaxVelocityZ = 1f;
            StartingVelocity = Vector3.Zero;
            EndingVelocityScale = 1f;
            Gravity = Vector3.Zero;
            // The fourth component is 0 at the start and 1 at the middle and end, while the other
            // three components stay at 1.
            StartColor = new Vector4(1, 1, 1, 0);
            MidColor = new Vector4(1, 1, 1, 1);
            EndColor = new Vector4(1, 1, 1, 1);
            ColorRangeStart = new Vector3(1, .25f, .25f);
            ColorRangeEnd = new Vector3(1, 1, 1);
            StartSize = 1;
            MidSize = 7;
            EndSize = 0;
            Type = EmitterType.BOX;
            // The box is 40 wide on X and Z but only 1 on Y, a flat slab.
            BoxSize = new Vector3(40,1,40);
            MinRotationSpeed = 0;
            MaxRotationSpeed = 0;
            MinAgeScale = 1;
            MaxAgeScale = 1.25f;
            AdditiveBlending = true;
        }
    }
}
