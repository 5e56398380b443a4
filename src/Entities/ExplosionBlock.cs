/*
 * A static TNT physics box that can be primed, blown up and restored. Prime records when it should
 * go off, optionally a short delay later. Explode hides the block, turns off its collision, plays
 * a sound and registers four particle emitters at its resting position, the two trails sharing one
 * random direction. Reset puts the block back at that position, turns collision on again and
 * removes any emitters, while StopEmitters only halts the two trails and leaves them registered.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BlocksExternalLibrary;
using Blocks.Assets;
using Blocks.Physics;
using Blocks.Particles;
using Blocks.Sound;

namespace Blocks.Entities
{
    public class ExplosionBlock : PhysicsBox
    {
        #region Constants

        /// <summary>
        /// Max distance explosion can jog dynamic objects
        /// </summary>
        public const float EXPLOSION_RADIUS = 30.0f;
        /// <summary>
        /// Squared form of the radius, for comparing against squared distances.
        /// </summary>
        public const float EXPLOSION_RADIUS_SQUARED = EXPLOSION_RADIUS * EXPLOSION_RADIUS;

        /// <summary>
        /// Amount of force the explosion applies to dynamic objects
        /// </summary>
        public const float EXPLOSION_FORCE = 100000.0f;

        /// <summary>
        /// Added to the explode time by Prime when a delay is requested.
        /// </summary>
        private const float EXPLOSION_DELAY = 0.025f;

        private const float SMOKE_SPEED_MIN = 2.0f;
        private const float SMOKE_SPEED_MAX = 5.0f;
        /// <summary>
        /// Equals SMOKE_SPEED_MAX minus SMOKE_SPEED_MIN, so the trail speed chosen in Explode stays
        /// between the two.
        /// </summary>
        private const float SMOKE_SPEED_RANGE = 3.0f;
        /// <summary>
        /// This and SMOKE_GRAVITY are passed to both trail emitters when Explode creates them.
        /// </summary>
        private const float SMOKE_SPEED_DAMPEN = 0.999f;
        private const float SMOKE_GRAVITY = 0.01f;
        #endregion

        #region Fields

        private int _id;
        /// <summary>
        /// True from Reset until Explode.
        /// </summary>
        private bool _active;
        /// <summary>
        /// Spawn position: Reset returns the body here and Explode uses it as the origin of every
        /// emitter, since the body itself is moved away.
        /// </summary>
        private Vector3 _activePosition;
        /// <summary>
        /// Zero after Reset; Prime sets it.
        /// </summary>
        private float _explodeTime;

        /// <summary>
        /// All four emitters are null until Explode creates them, and RemoveEmitters sets them back
        /// to null.
        /// </summary>
        private Emitter _explosionEmitter;
        private Emitter _smokeEmitter;
        private ProjectileEmitter _smokeTrailEmitter;
        private ProjectileEmitter _fireTrailEmitter;

        #endregion

        #region Properties

        public int ID
        {
            get { return _id; }
        }

        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        public float ExplodeTime
        {
            get { return _explodeTime; }
            set { _explodeTime = value; }
        }

        public Vector3 ActivePosition
        {
            get { return _activePosition; }
        }

        #endregion

        /// <summary>
        /// Reset runs last, so a new block starts active, visible and placed at position with
        /// identity rotation.
        /// </summary>
        public ExplosionBlock(int id, Vector3 position, Matrix orientation, Vector3 scale, BlocksPhysicsMaterial physicsMaterial)
            : base(AssetManager.Instance.GetModel("TNT"), AssetManager.Instance.GetMaterial("ExplosionBlock"),
            position, orientation, scale, physicsMaterial, 0.0f, PhysicsType.Static, false)
        {
            _id = id;
            _activePosition = position;
            Reset();
        }

        public void RemoveEmitters()
        {
            // The four emitters are only ever created together in Explode, so checking one of them
            // stands for all four.
            if (_explosionEmitter != null)
            {
                ParticleManager.Instance.RemoveEmitter(_explosionEmitter);
                ParticleManager.Instance.RemoveEmitter(_smokeEmitter);
                ParticleManager.Instance.RemoveEmitter(_smokeTrailEmitter);
                ParticleManager.Instance.RemoveEmitter(_fireTrailEmitter);
                _explosionEmitter = null;
                _smokeEmitter = null;
                _smokeTrailEmitter = null;
                _fireTrailEmitter = null;
            }

            _explosionEmitter = null;
            _smokeEmitter = null;
            _smokeTrailEmitter = null;
            _fireTrailEmitter = null;
        }

        public void Reset()
        {
            _active = true;
            _visible = true;
            _explodeTime = 0.0f;
            // Turns the collision body back on after Explode turned it off.
            CollisionSkin.Owner.SetActive();
            SetTransform(_activePosition, Matrix.Identity);
            // Drops emitters left from an earlier explosion so a reused block does not keep old
            // particles in the manager.
            RemoveEmitters();
        }

        public void Prime(float currentTime, bool delay)
        {
            // Example: currentTime 3.0 with delay gives 3.025; without delay it gives 3.0.
            _explodeTime = currentTime + (delay ? EXPLOSION_DELAY : 0.0f);
        }

        public void Explode()
        {
            _active = false;
            _visible = false;

            CollisionSkin.Owner.SetInactive();

            SoundManager.Instance.PlayExplosion();

            Vector3 direction = new Vector3();
            // Next(-10, 10) yields -10 to 9 on each axis, so all three can come out zero.
            direction.X = Blocks.Random.Next(-10, 10);
            direction.Y = Blocks.Random.Next(-10, 10);
            direction.Z = Blocks.Random.Next(-10, 10);

            if(direction == Vector3.Zero)
            {
                // A zero vector has no direction to normalize, so it is replaced by Up.
                direction = Vector3.Up;
            }
       
            direction.Normalize();

            // NextDouble is in [0, 1), so the speed lands in [2, 5).
            direction *= ((float)Blocks.Random.NextDouble() * SMOKE_SPEED_RANGE + SMOKE_SPEED_MIN);

            // New emitters are built on every explosion; Reset or RemoveEmitters must run before
            // another Explode or the old ones stay registered.
            _explosionEmitter = new Emitter(new ExplosionSettings(), AssetManager.Instance.GetTexture("Flare"));
            _smokeEmitter = new Emitter(new ExplosionSmokeSettings(), AssetManager.Instance.GetTexture("Smoke"));
            _smokeTrailEmitter = new ProjectileEmitter(
                new SmokeTrailSettings(), AssetManager.Instance.GetTexture("Smoke"), SMOKE_GRAVITY, SMOKE_SPEED_DAMPEN);
            _fireTrailEmitter = new ProjectileEmitter(
                new FireTrailSettings(), AssetManager.Instance.GetTexture("Flare"), SMOKE_GRAVITY, SMOKE_SPEED_DAMPEN);

            _explosionEmitter.CurrentPosition = _activePosition;
            _smokeEmitter.CurrentPosition = _activePosition;
            _smokeTrailEmitter.CurrentPosition = _activePosition;
            _fireTrailEmitter.CurrentPosition = _activePosition;

            ParticleManager.Instance.AddEmitter(_explosionEmitter);
            ParticleManager.Instance.AddEmitter(_smokeEmitter);
            ParticleManager.Instance.AddEmitter(_smokeTrailEmitter);
            ParticleManager.Instance.AddEmitter(_fireTrailEmitter);

            _smokeTrailEmitter.CurrentPosition = _activePosition;
            _fireTrailEmitter.CurrentPosition = _activePosition;

            _smokeTrailEmitter.Direction = direction;
            _fireTrailEmitter.Direction = direction;

            _smokeTrailEmitter.Moving = true;
            _fireTrailEmitter.Moving = true;
            _explosionEmitter.StartAllOnce();
            _smokeEmitter.StartAllOnce();
            _smokeTrailEmitter.Start();
            _fireTrailEmitter.Start();
            // Moves the hidden, inactive body out to the origin; Reset brings it back to
            // _activePosition.
            SetTransform(Vector3.Zero, Matrix.Identity);
        }

        public void StopEmitters()
        {
            // Both trails are created together, so one null check covers the fire trail too.
            if(_smokeTrailEmitter != null)
            {
                _smokeTrailEmitter.Stop();
                _fireTrailEmitter.Stop();
            }
        }
    }
}
