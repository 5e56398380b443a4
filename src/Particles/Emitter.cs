/*
 * Emits, ages and draws GPU point particles held in a fixed array that is used as a ring buffer.
 * Update turns elapsed time into a whole number of emissions, spreading them along the path the
 * emitter moved during the frame. EmitParticle writes each new particle at the dead head of the
 * ring. CheckParticleAge retires expired particles from the alive head. Draw pushes the whole
 * array, with settings chosen by SetEffectParameters, through one shader pass. Start, StartAllOnce
 * and Stop only switch the on and recycle flags, and the emitter turns itself off once recycling
 * stops and the last particle has expired.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Blocks.Cameras;
using Blocks.Assets;

namespace Blocks.Particles
{
    /// <summary>
    /// Live particles occupy the run of slots that starts at _firstAliveParticle, and new particles
    /// go into the slot at _firstDeadParticle. Both indices wrap at MaxParticles. Every emit and
    /// every expiry moves one particle between the alive and dead counts, so the two counts always
    /// add up to MaxParticles.
    /// </summary>
    public class Emitter
    {
        // Particle array
        private VertexParticle[] _particles;

        // Special update function
        private SpecialUpdate _specialUpdateDelegate;

        // Particle variables
        int _firstAliveParticle;
        /// <summary>
        /// Slot that the next emission writes into; it advances by one per emitted particle and
        /// wraps to 0.
        /// </summary>
        int _firstDeadParticle;
        int _numParticlesAlive;
        /// <summary>
        /// Free slots left; when this reaches 0, EmitParticle drops new emissions instead of
        /// overwriting the oldest particle.
        /// </summary>
        int _numParticlesDead;

        // State variables
        bool _on;
        /// <summary>
        /// Gates emission only: with it false the emitter can stay on and keep aging and drawing
        /// until the last particle expires.
        /// </summary>
        bool _recycle;
        /// <summary>
        /// Seconds accumulated by Update since the last reset; each particle is stamped with it
        /// when emitted, and the age check compares against it.
        /// </summary>
        float _currentTime;
        /// <summary>
        /// Reciprocal of ParticlesPerSecond, e.g. 100 per second gives 0.01 s between particles.
        /// </summary>
        float _timeBetweenParticles;

        // Position
        Vector3 _currentPosition;
        /// <summary>
        /// Position at the end of the previous frame that was on; it is the start of the lerp that
        /// spreads one frame's particles along the path moved.
        /// </summary>
        Vector3 _previousPosition;

        // World matrix
        Matrix _world;

        //Orientation matrix
        Matrix _orientation;

        // Settings
        EmitterSettings _settings;
        /// <summary>
        /// Leftover seconds, below one spawn interval, carried to the next frame so the emission
        /// rate doesn't depend on the frame rate.
        /// </summary>
        float _timePile;

        // Particle effect/texture
        Effect _particleEffect;
        Texture2D _texture;

        #region Public variables
        /// <summary>
        /// True if the emitter is on
        /// </summary>
        public bool On { get { return _on; } }

        /// <summary>
        /// Gets and Sets the position of the emitter
        /// </summary>
        public Vector3 CurrentPosition { get { return _currentPosition; } set { _currentPosition = value; } }

        /// <summary>
        /// Gets the emitter settings
        /// </summary>
        public EmitterSettings Settings { get { return _settings; } }

        /// <summary>
        /// Gets and sets the emitter texture
        /// </summary>
        public Texture2D Texture { get { return _texture; } set { _texture = value; } }

        /// <summary>
        /// Gets an sets the world matrix
        /// </summary>
        public Matrix World { get { return _world; } set { _world = value; } }

        /// <summary>
        /// Gets and sets the orientation matrix
        /// </summary>
        public Matrix Orientation { get { return _orientation; } set { _orientation = value; } }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settings">Emitter Settings</param>
        /// <param name="texture">particle texture</param>
        public Emitter(EmitterSettings settings, Texture2D texture)
        {
            // Identity means emitted velocities are left unrotated until Orientation is set.
            _orientation = Matrix.Identity;
            _settings = settings;
            _particleEffect = AssetManager.Instance.GetEffect("Particle");
            _texture = texture;

            // Setup emitter variables
            ResetEmitter();

            // Setup update delegate
            _specialUpdateDelegate = null;

            // Setup particle attributes
            _timeBetweenParticles = 1.0f / _settings.ParticlesPerSecond;

            // The wrap points in EmitParticle and CheckParticleAge, and the dead count set by
            // ResetEmitter, all assume exactly MaxParticles slots.
            _particles = new VertexParticle[_settings.MaxParticles];

            for (int i = 0; i < _settings.MaxParticles; i++)
            {
                _particles[i] = new VertexParticle();
            }

            _world = Matrix.Identity;
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="gt">Game Time</param>
        public virtual void Update(GameTime gt)
        {
            // Stop leaves _on true, so aging and the self-reset below keep running after emission
            // stops.
            if (_on)
            {
                // Runs before the rate and positions are read, so the delegate can move
                // CurrentPosition or change settings for this same frame.
                if (_specialUpdateDelegate != null)
                    _specialUpdateDelegate(gt);

                // Recomputed each frame so changes to ParticlesPerSecond take effect at once; a
                // rate of 0 gives positive infinity, and the loop below then emits nothing.
                _timeBetweenParticles = 1.0f / _settings.ParticlesPerSecond;

                float time = (float)gt.ElapsedGameTime.TotalSeconds;

                _currentTime += time;

                // A zero-length frame emits nothing, which also keeps the division by time below
                // from dividing by zero.
                if (time > 0)
                {
                    // timeStart begins the carried time before this frame. Example: interval 0.01,
                    // pile 0.004 and frame 0.025 give a pile of 0.029 and two emissions at offsets
                    // 0.24 and 0.64 of the way from the old position to the new one, with 0.009
                    // carried over.
                    float timeStart = -_timePile;
                    _timePile += time;

                    // Strict comparison: a pile exactly equal to one interval waits until the next
                    // frame.
                    while (_timePile > _timeBetweenParticles)
                    {
                        timeStart += _timeBetweenParticles;
                        _timePile -= _timeBetweenParticles;

                        float incrementOffset = timeStart / time;
                        Vector3 particlePosition = Vector3.Lerp(_previousPosition, _currentPosition, incrementOffset);
                        EmitParticle(particlePosition);
                    }
                }

                // Saved after emission so that next frame's interpolation starts where this frame
                // ended.
                _previousPosition = _currentPosition;

                // Runs after emission, so particles emitted this frame have age 0 and always
                // survive this check.
                CheckParticleAge();

                // If no particle is alive and the recycle flag is off then reset the emitter
                if (_numParticlesAlive == 0 && !_recycle)
                {
                    // After Stop or StartAllOnce, this turns the emitter off and zeroes its clock
                    // as soon as the last particle has expired.
                    ResetEmitter();
                }
            }
        }

        /// <summary>
        /// Check and kills particles that have been alive for too much time
        /// </summary>
        public void CheckParticleAge()
        {
            // Calculate the current age of the particles
            float ageInSeconds = (float)_settings.Lifetime.TotalSeconds;

            // Particles are stamped in emission order around the ring, so the walk starts at the
            // oldest and stops at the first one still within Lifetime, since every later one is
            // younger.
            int index = _firstAliveParticle;

            int aliveCount = _numParticlesAlive;

            for (int i = 0; i < aliveCount; i++)
            {
                // Wraps only the local walk index; _firstAliveParticle is wrapped separately
                // below.
                if (index >= _settings.MaxParticles)
                    index = 0;

                float age = _currentTime - _particles[index].Time;

                if (age > ageInSeconds)
                {
                    // A size scale of 0 marks the slot as dead, but the slot stays in the array
                    // that Draw submits.
                    _particles[index].SizeScale = 0.0f;

                    // Update first alive particle
                    _firstAliveParticle++;

                    if (_firstAliveParticle >= _settings.MaxParticles)
                        _firstAliveParticle = 0;

                    // Update particle count
                    _numParticlesAlive--;
                    _numParticlesDead++;
                }
                else
                {
                    // The first young particle ends the walk, so each call costs only the number
                    // of expired particles plus one.
                    break;
                }

                index++;
            }
        }

        /// <summary>
        /// Draw
        /// </summary>
        public void Draw()
        {
            // When the emitter is off, nothing is drawn, even if slots still hold particle data.
            if (_on)
            {
                SetEffectParameters();

                _particleEffect.Begin();
                _particleEffect.CurrentTechnique.Passes[0].Begin();

                // Submits every slot, live and dead, as one point list; dead slots carry a size
                // scale of 0.
                Blocks.Device.DrawUserPrimitives<VertexParticle>(PrimitiveType.PointList, _particles, 0, _particles.Length);

                _particleEffect.CurrentTechnique.Passes[0].End();
                _particleEffect.End();
            }
        }

        /// <summary>
        /// Selects the effect technique and sets the parameters for the current effect
        /// </summary>
        public void SetEffectParameters()
        {
            // One of four techniques is chosen from two tests: whether either rotation speed is
            // nonzero, and whether the type is PATH. For example, both speeds 0 on a BOX emitter
            // selects "Particles".
            if(_settings.MinRotationSpeed == 0 && _settings.MaxRotationSpeed == 0)
            {
                if(_settings.Type == EmitterType.PATH)
                {
                    _particleEffect.CurrentTechnique = _particleEffect.Techniques["ParticlesPath"];
                }
                else
                {
                    _particleEffect.CurrentTechnique = _particleEffect.Techniques["Particles"];
                }
            }
            else
            {
                if(_settings.Type == EmitterType.PATH)
                {
                    _particleEffect.CurrentTechnique = _particleEffect.Techniques["RotatingParticlesPath"];
                }
                else
                {
                    _particleEffect.CurrentTechnique = _particleEffect.Techniques["RotatingParticles"];
                }
            }

            // When WorldRelative is set, EmitParticle already moved positions into world space at
            // emission, so Identity keeps World from being applied a second time. Otherwise, the
            // current World is applied to every particle at each draw, so moving it moves
            // particles already emitted.
            if(!_settings.WorldRelative)
            {
                _particleEffect.Parameters["World"].SetValue(World);
            }
            else
            {
                _particleEffect.Parameters["World"].SetValue(Matrix.Identity);
            }
            _particleEffect.Parameters["View"].SetValue(CameraManager.Instance.CurrentCamera.View);
            _particleEffect.Parameters["Projection"].SetValue(CameraManager.Instance.CurrentCamera.Projection);
            _particleEffect.Parameters["ViewportHeight"].SetValue(Blocks.Device.Viewport.Height);
            // The same clock that EmitParticle stamps into each particle's Time.
            _particleEffect.Parameters["CurrentTime"].SetValue(_currentTime);

            _particleEffect.Parameters["Lifetime"].SetValue((float)_settings.Lifetime.TotalSeconds);
            _particleEffect.Parameters["Gravity"].SetValue(_settings.Gravity);
            _particleEffect.Parameters["EndingVelocityScale"].SetValue(_settings.EndingVelocityScale);

            _particleEffect.Parameters["StartColor"].SetValue(_settings.StartColor);
            _particleEffect.Parameters["MidColor"].SetValue(_settings.MidColor);
            _particleEffect.Parameters["EndColor"].SetValue(_settings.EndColor);

            _particleEffect.Parameters["ColorRangeStart"].SetValue(_settings.ColorRangeStart);
            _particleEffect.Parameters["ColorRangeEnd"].SetValue(_settings.ColorRangeEnd);

            _particleEffect.Parameters["MinRotationSpeed"].SetValue(_settings.MinRotationSpeed);
            _particleEffect.Parameters["MaxRotationSpeed"].SetValue(_settings.MaxRotationSpeed);

            _particleEffect.Parameters["MinAgeScale"].SetValue(_settings.MinAgeScale);
            _particleEffect.Parameters["MaxAgeScale"].SetValue(_settings.MaxAgeScale);

            _particleEffect.Parameters["StartSize"].SetValue(_settings.StartSize);
            _particleEffect.Parameters["MidSize"].SetValue(_settings.MidSize);
            _particleEffect.Parameters["EndSize"].SetValue(_settings.EndSize);

            _particleEffect.Parameters["StartPosition"].SetValue(_settings.StartPosition);
            _particleEffect.Parameters["MidPosition"].SetValue(_settings.MidPosition);
            _particleEffect.Parameters["EndPosition"].SetValue(_settings.EndPosition);

            // Set on every draw, so a new Texture takes effect on the next Draw.
            _particleEffect.Parameters["particleTexture"].SetValue(_texture);
        }

        /// <summary>
        /// Makes one emission attempt per slot at the current position; from a reset emitter this
        /// fills every slot, and attempts after the dead count hits 0 do nothing.
        /// </summary>
        private void EmitAllParticles()
        {
            for (int i = 0; i < _particles.Length; i++)
            {
                EmitParticle(_currentPosition);
            }
        }

        /// <summary>
        /// Particles handling (Emit, Reset, ...)
        /// </summary>
        private void EmitParticle(Vector3 Position)
        {
            // Does nothing when no slot is free or recycling is off, so a full ring simply skips
            // emissions.
            if (_numParticlesDead > 0 && _recycle)
            {
                // Takes the slot at the dead head and advances that head, wrapping at
                // MaxParticles.
                int particleIndex = _firstDeadParticle;

                _firstDeadParticle++;

                if (_firstDeadParticle >= _settings.MaxParticles)
                    _firstDeadParticle = 0;

                // Alive and dead counts move together so their sum stays MaxParticles.
                _numParticlesAlive++;
                // Each velocity axis below adds a random offset to StartingVelocity. In the
                // discrete mode, Next(2) is the lerp amount, so the offset is Min or Max rather
                // than a point between them, plus jitter within ±range; e.g. Min -2, Max 2 and
                // range 0.5 gives values near -2 or near 2, never near 0. In the other mode, the
                // offset is spread uniformly between Min and Max.
                _numParticlesDead--;

                // Setup particle velocity
                Vector3 particleVelocity = _settings.StartingVelocity;
                
                // Custom range can have discrete intervals
                if(_settings.DiscreteMinMaxX)
                    particleVelocity.X += MathHelper.Lerp(_settings.MinVelocityX, _settings.MaxVelocityX, Blocks.Random.Next(2)) + (float)Blocks.Random.NextDouble() * (_settings.DiscreteXRange * 2) - (_settings.DiscreteXRange);
                else
                    particleVelocity.X += MathHelper.Lerp(_settings.MinVelocityX, _settings.MaxVelocityX, (float)Blocks.Random.NextDouble());
                
                // Custom range can have discrete intervals
                if (_settings.DiscreteMinMaxY)
                    particleVelocity.Y += MathHelper.Lerp(_settings.MinVelocityY, _settings.MaxVelocityY, Blocks.Random.Next(2)) + (float)Blocks.Random.NextDouble() * (_settings.DiscreteYRange * 2) - (_settings.DiscreteYRange);
                else
                    particleVelocity.Y += MathHelper.Lerp(_settings.MinVelocityY, _settings.MaxVelocityY, (float)Blocks.Random.NextDouble());
                
                // Custom range can have discrete intervals
                if (_settings.DiscreteMinMaxZ)
                    particleVelocity.Z += MathHelper.Lerp(_settings.MinVelocityZ, _settings.MaxVelocityZ, Blocks.Random.Next(2)) + (float)Blocks.Random.NextDouble() * (_settings.DiscreteZRange * 2) - (_settings.DiscreteZRange);
                else
                    particleVelocity.Z += MathHelper.Lerp(_settings.MinVelocityZ, _settings.MaxVelocityZ, (float)Blocks.Random.NextDouble());

                // Random per particle values
                Vector3 particleRandomValues = new Vector3((float)Blocks.Random.NextDouble(), (float)Blocks.Random.NextDouble(), (float)Blocks.Random.NextDouble());

                // Start position (default will be the current position)
                Vector3 particlePosition = Position;

                // Box particle emitter behaviour
                if (_settings.Type == EmitterType.BOX)
                {
                    // Spreads the start position uniformly over a box centred on the emitter; e.g.
                    // BoxSize.X 4 gives an X offset in [-2, 2).
                    particlePosition.X += (float)Blocks.Random.NextDouble() * _settings.BoxSize.X - (_settings.BoxSize.X / 2.0f);
                    particlePosition.Y += (float)Blocks.Random.NextDouble() * _settings.BoxSize.Y - (_settings.BoxSize.Y / 2.0f);
                    particlePosition.Z += (float)Blocks.Random.NextDouble() * _settings.BoxSize.Z - (_settings.BoxSize.Z / 2.0f);
                }

                // Transform to world relative if WorldRelative is true
                if (!_settings.WorldRelative)
                {
                    // Stored in emitter space; SetEffectParameters then applies the current World
                    // at draw time.
                    _particles[particleIndex].Position = particlePosition;
                    _particles[particleIndex].Velocity = particleVelocity;
                }
                else
                {
                    // Baked into world space at emission, so later changes to World or Orientation
                    // don't affect this particle.
                    _particles[particleIndex].Position = Vector3.Transform(particlePosition, World);
                    _particles[particleIndex].Velocity = Vector3.Transform(particleVelocity, Orientation);
                }

                // The birth time, used both by CheckParticleAge and by the CurrentTime value sent
                // to the effect.
                _particles[particleIndex].Time = _currentTime;
                _particles[particleIndex].RandomValues = particleRandomValues;

                // A size scale of 1 marks the slot live until CheckParticleAge sets it back to 0.
                _particles[particleIndex].SizeScale = 1;
            }
        }

        /// <summary>
        /// Reset all particles
        /// </summary>
        public void ResetAllParticles()
        {
            // The constructor calls ResetEmitter before the array is allocated.
            if (_particles != null)
            {
                for (int i = 0; i < _particles.Length; i++)
                {
                    _particles[i].SizeScale = 0;
                }
            }
        }

        /// <summary>
        /// Reset the emitter
        /// </summary>
        public void ResetEmitter()
        {
            // Returns the ring to empty, with every slot dead and both heads at 0; the clock
            // restarts at 0 so new ages begin fresh.
            _firstAliveParticle = 0;
            _firstDeadParticle = 0;
            _numParticlesAlive = 0;
            _numParticlesDead = _settings.MaxParticles;
            _on = false;
            _recycle = false;
            _currentTime = 0;
            ResetAllParticles();
        }

        /// <summary>
        /// Start the emitter
        /// </summary>
        public void Start()
        {
            // Recycling must be on for EmitParticle to accept particles.
            _recycle = true;
            _on = true;
            // The previous position is only saved while on, so it is brought up to date here
            // for the first frame's particles.
            _previousPosition = _currentPosition;
        }

        /// <summary>
        /// Start the emitter, shows all the particles and then stops the emitter
        /// </summary>
        public void StartAllOnce()
        {
            _on = true;
            // Recycling is turned on only long enough to let EmitAllParticles claim slots;
            // clearing it afterwards stops Update from emitting more, so the emitter resets itself
            // once this burst expires.
            _recycle = true;
            EmitAllParticles();
            _recycle = false;
        }

        /// <summary>
        /// Stop the emitter
        /// </summary>
        public void Stop()
        {
            // Only emission stops; existing particles live out their Lifetime before Update turns
            // the emitter off.
            _recycle = false;
        }

        /// <summary>
        /// Add a custom update function to add extra behaviour to particles if needed
        /// </summary>
        public void AddSpecialUpdate(SpecialUpdate updateDelegate)
        {
            // Replaces any earlier delegate rather than chaining; passing null removes it.
            _specialUpdateDelegate = updateDelegate;
        }

        /// <summary>
        /// Receives the same GameTime that Update was given.
        /// </summary>
        public delegate void SpecialUpdate(GameTime gt);
    }
}
