/*
 * Drives a third-person camera that follows one focus entity, or glides over to frame an island,
 * and adds a decaying shake that also drives high-frequency controller rumble. Each Update
 * refreshes the focus position, then either eases toward the island view or rebuilds the follow
 * target and origin, with zoom set by speed and island distance. The view matrix is built last, so
 * shake decays on every frame in either mode. SetFocus must run before Update or the Position
 * setter, because both read the focus entity's position; SetIslandPosition supplies the point that
 * both the zoom and the island view measure from.
 */
using Microsoft.Xna.Framework;
using System;
using Blocks.Entities;
using Blocks.Input;

namespace Blocks.Cameras
{
    public class BlocksCamera : Camera
    {
        // not publicly accessible
        private struct CameraFocus
        {
            public Vector3 Position;
            public Vector3 LastPosition;
            public Vector3 Velocity;
            public Entity Entity;

            public CameraFocus(Entity focus)
            {
                Entity = focus;
                Position = Vector3.Zero;
                LastPosition = Vector3.Zero;
                Velocity = Vector3.Zero;
            }
        }

        // camera vars
        const float Y_OFFSET = 15.0f;
        const float ZOOM_INTERPOLATION_SPEED = 0.05f;
        const float ZOOM_OUT_START = 25000f;
        const float ZOOM_OUT_END = 10000f;
        const float ZOOM_IN_END = 1000f;
        const float ZOOM_IN_DIST = 75f;
        const float ZOOM_OUT_DIST = 60f;
        const float MAX_VEL = 5000f;
        const float CAMERA_SHAKE_ADJUST = 0.03f;
        const float MIN_CAMERA_SHAKE_STRENGTH = 0.5f;
        const float MAX_CAMERA_SHAKE_STRENGTH = 2.0f;
        const float MIN_MAX_SHAKE_RANGE = 1.5f;

        const float ISLAND_FOCUS_Z_OFFSET = 75.0f;
        const float ISLAND_FOCUS_Y_OFFSET = 10.0f;
        const float ISLAND_FOCUS_INTERPOLATION = 0.1f;

        /// <summary>
        /// Holds a null entity until SetFocus runs; Position and Velocity are refreshed from that
        /// entity in Update.
        /// </summary>
        private CameraFocus _focus;
        /// <summary>
        /// Sits in 0..2 after Shake and is multiplied down each frame in CalculateCameraShake.
        /// </summary>
        private float _shakeStrength;
        private float _shakeTime;

        // stores the camera		
        private Vector3 _target;
        private Vector3 _origin;
        private Vector3 _islandPosition;

        private Vector3 _lastPosition;
        private Vector3 _velocity;

        private bool _focusOnIsland;
        private Vector3 _islandFocusPosition;
        private Vector3 _islandFocusTarget;

        public Vector3 TargetPosition { get { return _focus.Position; } }
        /// <summary>
        /// Changes only while the focus is a PhysicsEntity; otherwise it keeps its last value.
        /// </summary>
        public Vector3 TargetVelocity { get { return _focus.Velocity; } }

        // Read and write properties
        public override Vector3 Position
        {
            get { return _position; }
            set
            {
                _position = value;
                // Needs a focus entity, so SetFocus must come first.
                _lastPosition = _focus.Entity.Position;
            }
        }
        
        // Read only properties
        public Vector3 Velocity { get { return _velocity; } }
        public float YOffset { get { return Y_OFFSET; } }

        public bool FocusOnIsland { get { return _focusOnIsland; } }
        public Vector3 IslandFocusPosition { get { return _islandFocusPosition; } }

        public BlocksCamera(CameraSettings camSettings) : base(Vector3.Zero, camSettings)
        {
            _focus = new CameraFocus();
            _target = Vector3.Zero;
            _origin = Vector3.Zero;
            _islandFocusPosition = Vector3.Zero;
            _shakeStrength = 0f;
            _shakeTime = 0f;
        }

        public override void Update(GameTime gt)
        {
            // The focus must be refreshed before either mode runs, since both read
            // _focus.Position.
            _focus.LastPosition = _focus.Position;
            _focus.Position = _focus.Entity.Position;

            if (_focusOnIsland)
            {
                UpdateIslandFocus();
            }
            else
            {
                // Target and origin are rebuilt first because UpdateVelocityAndZoom overwrites
                // _origin.Z with the zoomed distance.
                UpdateTargetAndOrigin();
                UpdateVelocityAndZoom();
                
                // X and Y track the focus directly with no easing; only the depth comes from the
                // zoom logic.
                _position.X = _focus.Position.X;
                _position.Y = _focus.Position.Y + Y_OFFSET;
                _position.Z = _origin.Z;
            }
        

            UpdateViewMatrix(gt);
        }

        private void RumbleFromShake()
        {
		    // Once shake has decayed below 0.5, any running rumble is switched off and the method
		    // returns early, so no further rumble value is sent.
		    if (_shakeStrength < 0.5f && InputManager.Instance.RumbleHighFrequency > 0f)
		    {
			    InputManager.Instance.RumbleHighFreq(0f);
                return;
            }

		    // Maps shake 1.5..2 to rumble 0..1; for example strength 1.75 gives 0.5, and below
		    // 1.5 it is 0.
		    float rumbleIntense = Math.Max(0f, (_shakeStrength - 1.5f) / 0.5f);
		    InputManager.Instance.RumbleHighFreq(rumbleIntense);
        }

        private void UpdateIslandFocus()
        {
            // Each frame closes 10% of the remaining gap toward a point 10 above the island and 75
            // in front of the play plane; a 50-unit gap becomes 45, then 40.5.
            float xDelta = _islandPosition.X - _position.X;
            float yDelta = (_islandPosition.Y + ISLAND_FOCUS_Y_OFFSET) - _position.Y;
            float zDelta = (Blocks.ZPlane + ISLAND_FOCUS_Z_OFFSET) - _position.Z;

            Vector3 positionDelta = new Vector3(xDelta, yDelta, zDelta);
            positionDelta *= ISLAND_FOCUS_INTERPOLATION;
            _position += positionDelta;
            
            // The look-at point eases the same way, from where SetFocusOnIsland placed it toward
            // the raised island target.
            Vector3 focusDelta = _islandFocusTarget - _islandFocusPosition;
            focusDelta *= ISLAND_FOCUS_INTERPOLATION;
            _islandFocusPosition += focusDelta;
        }

        private Vector3 CalculateCameraShake(GameTime gt)
        {
			float elapsed = (float)gt.ElapsedGameTime.TotalSeconds;

			//update time
			_shakeTime += elapsed;

			//calculate random shake position
			//works like magic more or less don't change! :D
			Vector3 shake = Vector3.Zero;
            // Two sine and cosine waves, at 45 and 100 radians per second, with the faster one at
            // half amplitude, give a jitter of up to 1.5 times the strength on X and on Y; Z is
            // left unchanged.
            shake.X += (float)Math.Sin(_shakeTime * 45) * _shakeStrength + (float)Math.Cos(_shakeTime * 100) * _shakeStrength * 0.5f;
            shake.Y += (float)Math.Cos(_shakeTime * 45) * _shakeStrength + (float)Math.Sin(_shakeTime * 100) * _shakeStrength * 0.5f;

			//shrink shake
			elapsed *= 100;
			if (elapsed > 0.85f)
			{
				elapsed = 0.85f;
			}
			_shakeStrength *= elapsed;
			
			RumbleFromShake();
            return shake;
        }

        private void UpdateTargetAndOrigin()
        {
            _target.X = _focus.Position.X;
            _target.Y = _focus.Position.Y + Y_OFFSET;
            _target.Z = _focus.Position.Z;

            _origin.X = _focus.Position.X;
            // Only _origin.Z feeds the camera position in Update.
            _origin.Y = _focus.Position.Y + 25;
            _origin.Z = _focus.Position.Z + ZOOM_IN_DIST;
        }

        private void UpdateVelocityAndZoom()
        {
            if (_focus.Entity is PhysicsEntity)
            {
                _focus.Velocity = (_focus.Entity as PhysicsEntity).GetVelocity();
                // Eases the smoothed velocity 5% of the way toward the entity's real velocity each
                // frame, which softens sudden zoom changes.
                _velocity += (_focus.Velocity - _velocity) * ZOOM_INTERPOLATION_SPEED;
            }

            // Uses the squared XY speed, so MAX_VEL is a squared threshold; squared speed 2500
            // gives origin Z = focus Z + 75 + 30, and 5000 or more gives the full + 60.
            float velSqr = _velocity.X * _velocity.X + _velocity.Y * _velocity.Y;
            if (velSqr > MAX_VEL)
            {
                _origin.Z = _focus.Position.Z + ZOOM_IN_DIST + ZOOM_OUT_DIST;
            }
            else
            {
                _origin.Z = _focus.Position.Z + ZOOM_IN_DIST + (ZOOM_OUT_DIST * (velSqr / MAX_VEL));
            }

            Vector3 delta = _islandPosition - _focus.Position;
			// Squared distance to the island, compared against squared thresholds: 25000, 10000
			// and 1000.
			float distC = delta.X * delta.X + delta.Y * delta.Y + delta.Z * delta.Z;

			//check if too far away
			if (distC > ZOOM_OUT_START)
			{
				_position.Z = _origin.Z;
			}
            else if (distC > ZOOM_IN_END)
            {
                float roll, rollZ;
				//check if in 2nd zoom range
				if (distC > ZOOM_OUT_END)
				{
					// Between 10000 and 25000 the extra zoom falls as the distance grows; distC
					// 17500 gives roll 0.5 and + 30.
					roll = (distC - ZOOM_OUT_END) / (ZOOM_OUT_START - ZOOM_OUT_END);
					rollZ = _focus.Position.Z + ZOOM_IN_DIST + ((ZOOM_OUT_DIST) * (1-roll));
					
					// Math.Max lets the island zoom only push the camera farther back than the
					// speed zoom, never closer.
					_origin.Z = Math.Max(rollZ, _origin.Z);
				}
				else {	//zoom range 1
					// Between 1000 and 10000 the extra zoom rises with distance, from 0 to the
					// full 60 at 10000; distC 5500 gives roll 0.5 and + 30.
					roll = (distC - ZOOM_IN_END) / (ZOOM_OUT_END - ZOOM_IN_END);
					rollZ = _focus.Position.Z + ZOOM_IN_DIST + ((ZOOM_OUT_DIST) * roll);
					
					_origin.Z = Math.Max(rollZ, _origin.Z);
				}
            }
        }

        private void UpdateViewMatrix(GameTime gt)
        {
            if (_focus.Entity == null)
            {
                _view = Matrix.Identity;
                return;
            }

            // Shake is computed before the island check so it still decays, and rumble still
            // updates, while the island view ignores it.
            Vector3 cameraTarget = CalculateCameraShake(gt) + _target;
		    
            if (_focusOnIsland)
            {
                _view = Matrix.CreateLookAt(_position, _islandFocusPosition, Vector3.Up);
                return;
            }

            _view = Matrix.CreateLookAt(_position, cameraTarget, Vector3.Up);
        }

        public bool Shake(float strength)
        {
            // Scaling by 0.03 means raw strengths below about 16.7 are rejected and those above
            // about 66.7 are clamped.
            strength *= CAMERA_SHAKE_ADJUST;

            if (strength < MIN_CAMERA_SHAKE_STRENGTH)
            {
                return false;
            }

            if (strength > MAX_CAMERA_SHAKE_STRENGTH)
            {
                strength = MAX_CAMERA_SHAKE_STRENGTH;
            }

            // 1.5 is the range between MAX and MIN
            strength = ((strength - MIN_CAMERA_SHAKE_STRENGTH) / MIN_MAX_SHAKE_RANGE) * 2;
            _shakeStrength = strength;
            // Restarts the wave phase so each new shake begins from the same offsets.
            _shakeTime = 0.0f;

            return true;
        }

        #region Focus Accessors/Mutators
        public void SetFocus(Entity entity)
        {
            _focus.Entity = entity;
            // Position and LastPosition are set together, and island mode is cleared, so following
            // starts from the new entity's current position.
            _focus.Position = entity.Position;
            _focus.LastPosition = entity.Position;
            _focusOnIsland = false;
        }

        public void SetIslandPosition(Vector3 position)
        {
            _islandPosition = position;
            _islandFocusTarget = position;
            // The island look-at target sits 10 above the island, matching the height the camera
            // eases toward.
            _islandFocusTarget.Y += ISLAND_FOCUS_Y_OFFSET;
        }

        public void SetFocusOnIsland(bool on)
        {
            _focusOnIsland = on;
            // The look-at point is seeded from where the camera was last looking, so it eases
            // across instead of jumping; with no island set, that seed is skipped.
            if (_focusOnIsland && _islandPosition != Vector3.Zero)
            {
                _islandFocusPosition = _focus.Position;
                _islandFocusPosition.Y += Y_OFFSET;
            }
        }
        #endregion
    }
}
