/*
 * Configures the lantern smoke emitter: particles rise from a single point under upward gravity,
 * grow from size 3 to 10 and fade through grey.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.Particles
{
    class LanternSmokeSettings : EmitterSettings
    {
        public LanternSmokeSettings()
        {
            // At 50 particles per second and a 2-second lifetime, about 100 are alive at once,
            // which matches this cap.
            MaxParticles = 100;
            Lifetime = TimeSpan.FromSeconds(2.0);
            ParticlesPerSecond = 50;
            MinVelocityX = -3;
            MaxVelocityX = 3;
            MinVelocityY = 3;
            MaxVelocityY = 7;
            MinVelocityZ = -1;
            MaxVelocityZ = 1;
            StartingVelocity = Vector3.Zero;
            EndingVelocityScale = 1.0f;
            Gravity = Vector3.Up;
            // Alpha starts at zero, rises to 0.6 and returns to zero, so the smoke fades in and
            // then out.
            StartColor = new Vector4(0.3f, 0.3f, 0.3f, 0.0f);
            MidColor = new Vector4(0.3f, 0.3f, 0.3f, 0.6f);
            EndColor = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
            StartSize = 3.0f;
            MidSize = 5.0f;
            EndSize = 10.0f;
            Type = EmitterType.POINT;
            MinRotationSpeed = -1.0f;
            MaxRotationSpeed = -2.0f;
            MinAgeScale = 1.0f;
            MaxAgeScale = 1.25f;
            AdditiveBlending = false;
        }
    }
}
