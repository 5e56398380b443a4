/*
 * Moves a particle emitter along a simple ballistic path. While Moving is set, each Update adds
 * Direction to CurrentPosition, scales Direction by Dampen, then subtracts Gravity from its Y
 * component before the base emitter update runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.Particles
{
    public class ProjectileEmitter : Emitter
    {
        private bool _moving;
        public bool Moving { get { return _moving; } set { _moving = value; } }

        private float _gravity;
        private float _dampen;
        private Vector3 _direction;

        public Vector3 Direction { get { return _direction; } set { _direction = value; } }
        public float Dampen { get { return _dampen; } set { _dampen = value; } }
        public float Gravity { get { return _gravity; } set { _gravity = value; } }

        public ProjectileEmitter(EmitterSettings settings, Texture2D texture, float gravity, float dampen) : base(settings, texture)
        {
            _gravity = gravity;
            _dampen = dampen;
            _direction = Vector3.One;
        }

        public override void Update(GameTime gt)
        {
            // Steps are per call, not scaled by elapsed time. For example, with Direction (0, 2,
            // 0), Dampen 0.5 and Gravity 0.1, the first call moves up 2 and leaves Direction at
            // (0, 0.9, 0).
            if (_moving)
            {
                CurrentPosition += _direction;
                _direction *= _dampen;
                _direction.Y -= _gravity;
            }

            base.Update(gt);
        }
    }
}
