/*
 * Configures the explosion smoke emitter: particles spawn inside a 10-unit box, move at random
 * velocities of up to 10 units per axis, slow to a stop and grow from size 20 to 40.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Blocks.Particles;


namespace Blocks.Particles
{
    internal class ExplosionSmokeSettings : EmitterSettings
    {
        public ExplosionSmokeSettings()
        {
            MaxParticles = 10;
            Lifetime = TimeSpan.FromSeconds(2.0);
            ParticlesPerSecond = 5;
            MinVelocityX = -10;
            MaxVelocityX = 10;
            MinVelocityY = -10;
            MaxVelocityY = 10;
            MinVelocityZ = -10;
            MaxVelocityZ = 10;
            StartingVelocity = Vector3.Zero;
            EndingVelocityScale = 0.0f;
            Gravity = Vector3.Zero;
            // The colour runs from a pink tint to white and ends fully transparent, so particles
            // fade out over their two-second life.
            StartColor = new Vector4(1.0f, 0.5f, 0.5f, 1.0f);
            MidColor = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            EndColor = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
            StartSize = 20.0f;
            MidSize = 40.0f;
            EndSize = 40.0f;
            Type = EmitterType.BOX;
            BoxSize = new Vector3(10.0f, 10.0f, 10.0f);
            MinRotationSpeed = -0.1f;
            MaxRotationSpeed = 0.1f;
            MinAgeScale = 1.0f;
            MaxAgeScale = 1.25f;
            AdditiveBlending = false;
        }
    }
}
