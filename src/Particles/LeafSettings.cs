/*
 * Configures a falling-leaf emitter. Particles spawn in a wide box in world space, fall under
 * downward gravity, keep a constant size of 3 and spin slowly either way. They fade from opaque
 * white to transparent and are drawn with normal rather than additive blending.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.Particles
{
    class LeafSettings : EmitterSettings
    {
        public LeafSettings()
        {
            MaxParticles = 40;
            // At 2 particles per second with a 20 second lifetime, up to 2 × 20 = 40 are alive at
            // once, which is exactly the MaxParticles cap.
            Lifetime = TimeSpan.FromSeconds(20);
            ParticlesPerSecond = 2;
            WorldRelative = true;

            MinVelocityX = -2;
            MaxVelocityX = 2;
            MinVelocityY = -6;
            MaxVelocityY = -10;
            MinVelocityZ = -1;
            MaxVelocityZ = 1;

            StartingVelocity = Vector3.Zero;
            EndingVelocityScale = 1f;
            Gravity = Vector3.Down;

            StartColor = new Vector4(1f, 1f, 1f, 1f);
            MidColor = new Vector4(1f, 1f, 1f, 1f);
            // Only alpha changes over a leaf's life, from 1 to 0, so leaves fade out without
            // changing colour.
            EndColor = new Vector4(1f, 1f, 1f, 0f);

            StartSize = 3;
            MidSize = 3f;
            EndSize = 3;

            Type = EmitterType.BOX;
            // Spawn volume is much wider in X (200) than in Y or Z (50 each).
            BoxSize = new Vector3(200f, 50f, 50f);
            MinRotationSpeed = -0.5f;
            MaxRotationSpeed = 0.5f;

            MinAgeScale = 1f;
            MaxAgeScale = 1.25f;

            AdditiveBlending = false;
        }
    }
}
