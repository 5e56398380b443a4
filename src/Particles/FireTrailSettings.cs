/*
 * Preset for a short fire trail: a point emitter with at most 25 particles at 100 per second, each
 * living 0.25 s, with no velocity or gravity, so particles stay where they were emitted while
 * shrinking from size 6 to 3 and shifting colour. Both rotation speeds are 0, so Emitter draws it
 * with the non-rotating "Particles" technique.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.Particles
{
    class FireTrailSettings : EmitterSettings
    {
        /// <summary>
        /// Contructor. Setups the settings with custom values
        /// </summary>
        public FireTrailSettings()
        {
            // 100 per second times 0.25 s gives about 25 particles alive at once, which matches
            // this cap.
            MaxParticles = 25;
            Lifetime = TimeSpan.FromSeconds(.25f);
            ParticlesPerSecond = 100;
            MinVelocityX = .0f;
            MaxVelocityX = .0f;
            MinVelocityY = .0f;
            MaxVelocityY = .0f;
            MinVelocityZ = .0f;
            MaxVelocityZ = .0f;
            StartingVelocity = Vector3.Zero;
            EndingVelocityScale = 1f;
            Gravity = Vector3.Zero;
            StartColor = new Vector4(1, .5f, .5f, 1);
            MidColor = new Vector4(1, .9f, .0f, 1);
            EndColor = new Vector4(1f, .5f, .0f, .0f);
            StartSize = 6;
            MidSize = 4f;
            EndSize = 3;
            Type = EmitterType.POINT;
            MinRotationSpeed = 0.0f;
            MaxRotationSpeed = 0.0f;
            MinAgeScale = 1.0f;
            MaxAgeScale = 1.0f;
            AdditiveBlending = true;
        }
    }
}
