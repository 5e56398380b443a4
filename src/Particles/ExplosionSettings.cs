/*
 * Fills an EmitterSettings preset with fixed values in its constructor. Nothing else in the class
 * reads or changes them, so every new instance starts with exactly these numbers.
 */
using System;
using Microsoft.Xna.Framework;

namespace Blocks.Particles
{
    class ExplosionSettings: EmitterSettings
    {
        public ExplosionSettings()
        {
            MaxParticles = 10;
            Lifetime = TimeSpan.FromSeconds(1.0);
            ParticlesPerSecond = 5;
            // Each velocity axis spans -20 to 20, a symmetric range 40 units wide centred on zero,
            // with no bias toward any direction.
            MinVelocityX = -20f;
            MaxVelocityX = 20f;
            MinVelocityY = -20f;
            MaxVelocityY = 20;
            MinVelocityZ = -20;
            MaxVelocityZ = 20f;
            StartingVelocity = Vector3.Zero;
            EndingVelocityScale = .5f;
            Gravity = Vector3.Up;
            StartColor = new Vector4(1, .5f, .5f, .5f);
            MidColor = new Vector4(1, 1, .5f, .5f);
            EndColor = new Vector4(1, .5f, 0, 0);
            StartSize = 30;
            MidSize = 40;
            EndSize = 40;
            // This is one of the box presets, so it sets BoxSize; the POINT preset leaves BoxSize
            // unassigned.
            Type = EmitterType.BOX;
            BoxSize = new Vector3(10, 10, 10);
            MinRotationSpeed = -5;
            MaxRotationSpeed = 5;
            MinAgeScale = 1;
            MaxAgeScale = 1.25f;
            AdditiveBlending = true;
        }
    }
}
