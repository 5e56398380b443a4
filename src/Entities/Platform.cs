/*
 * A dynamic physics platform made of three boxes, pushed upward by a left or right pair of
 * thrusters. It also owns a non-physics ghost copy, and for each of four thruster locations a fire
 * emitter, spark emitter, smoke emitter, fire plane and flare plane. Update runs the physics step,
 * then builds the thruster matrices, applies thrust and sets visibility, positions emitters and
 * planes, and finally measures velocity change for camera shake. Emitters and sparks read the
 * matrices built earlier in that sequence, so the order matters. In FULL replay mode all effects
 * follow the ghost's transform, no forces are applied and nothing is recorded. AdjustThrusters
 * switches thruster state and logs each change with the level time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Blocks.Assets;
using Blocks.Particles;
using Blocks.Cameras;
using Blocks.Sound;
using Blocks.Physics;
using Blocks.Utils;
using Blocks.States;
using Blocks.Levels;

namespace Blocks.Entities
{
    public class Platform : PhysicsCompound
    {
        private Entity _ghostPlatform;

        /// <summary>
        /// All the per-thruster arrays here are indexed by ThrustLoc, so index i in each array
        /// refers to the same corner.
        /// </summary>
        private Emitter[] _platformEmitter;
        private Emitter[] _platformSparks;
        private Emitter[] _platformSmoke;

        private Entity[] _platformFlare;
        private Entity[] _platformFire;

        private Matrix[] _platformThrusterMatrix;
        /// <summary>
        /// Cached by UpdateThrusterMatrix and reused by UpdateEmitters and StartIndividualSparks.
        /// </summary>
        private Matrix _platformOrientation;

        private ReplayMode _replayMode;

        /// <summary>
        /// Through AdjustThrusters, turning one side on always clears the other, so these two are
        /// never both true from that path.
        /// </summary>
        private bool _thrustersLeft;
        private bool _thrustersRight;

        /// <summary>
        /// Velocity from the previous camera-shake check, used to measure the per-frame change.
        /// </summary>
        private Vector3 _oldVelocity;

        /// <summary>
        /// Declaration order fixes the indices LF=0, LR=1, RF=2, RR=3. UpdateThrusters relies on
        /// this when it hard-codes 0,1 for the left pair and 2,3 for the right pair.
        /// </summary>
        private enum ThrustLoc
        {
            LF, LR, RF, RR
        }

        public Entity GhostPlatform
        {
            get { return _ghostPlatform; }
        }

        public Platform(EntityManager entityManager)
            : base(AssetManager.Instance.GetModel("Platform"), AssetManager.Instance.GetMaterial("Platform"),
                    new Vector3(5.0f), PhysicsType.Dynamic, true)
        {
            _replayMode = ReplayMode.NONE;

            BlocksPhysicsMaterial material = new BlocksPhysicsMaterial(0.75f, 0.75f, 0.5f);
            // The collision shape is a base slab centred 0.9 above the origin, plus two walls at x
            // = ±6.1 that are 3.75 tall and span the full 10 depth.
            AddBox(new Vector3(0f, 0.9f, 0f), Matrix.Identity, new Vector3(10f, 1.8f, 10f), material);
            AddBox(new Vector3(-6.1f, 0.75f, 0f), Matrix.Identity, new Vector3(2f, 3.75f, 10f), material);
            AddBox(new Vector3(6.1f, 0.75f, 0f), Matrix.Identity, new Vector3(2f, 3.75f, 10f), material);

            Finalize(PhysicsSettings.PLATFORM_MASS, new Vector3(0.0f, 14.5f, 0.0f), Matrix.Identity);

            //Create Ghost platform
            _ghostPlatform = new Entity(AssetManager.Instance.GetModel("Platform"),
                                       AssetManager.Instance.GetMaterial("GhostPlatform"));
            // Same model and scale 5 as the physical platform, but with its own material. It is
            // registered only as a plain entity, so it has no physics.
            _ghostPlatform.SetScale(new Vector3(5.0f));
            entityManager.AddEntity(_ghostPlatform);
            
            //Create fire emitters
            _platformThrusterMatrix = new Matrix[4];
            _platformSparks = new Emitter[4];
            _platformSmoke = new Emitter[4];
            _platformEmitter = new Emitter[4];
            // Every emitter is registered with the ParticleManager once at construction. After
            // that, only Start, Stop or StartAllOnce is called on them.
            for (int i = 0; i < _platformEmitter.Length; ++i)
            {
                _platformSparks[i] = new Emitter(new SparksSettings(), 
                                                 AssetManager.Instance.GetTexture("Flare"));
                _platformSmoke[i] = new Emitter(new SparkSmokeSettings(),
                                                 AssetManager.Instance.GetTexture("Smoke"));
                _platformEmitter[i] = new Emitter(new FireSettings(),
                                                  AssetManager.Instance.GetTexture("Flare"));

                ParticleManager.Instance.AddEmitter(_platformSparks[i]);
                ParticleManager.Instance.AddEmitter(_platformSmoke[i]);
                ParticleManager.Instance.AddEmitter(_platformEmitter[i]);
            }

            _platformFlare = new Entity[4];
            _platformFire = new Entity[4];
            // Flares are 15×15 planes and fires are 3×5 planes. Their visibility is switched each
            // frame by UpdateThrusters, and StopThrusters hides them.
            for (int i = 0; i < 4; ++i)
            {
                _platformFlare[i] = new Entity(AssetManager.Instance.GetModel("Plane"),
                                               AssetManager.Instance.GetMaterial("PlatformFlare"));
                _platformFire[i] = new Entity(AssetManager.Instance.GetModel("Plane"),
                                              AssetManager.Instance.GetMaterial("PlatformFire"));

                _platformFlare[i].SetScale(new Vector3(15f, 15f, 1f));
                _platformFire[i].SetScale(new Vector3(3f, 5f, 1f));

                entityManager.AddEntity(_platformFlare[i]);
                entityManager.AddEntity(_platformFire[i]);
            }

            //Reset
            Reset();
        }

        /// <summary>
        /// base.Update runs first so that the matrices and effects use this frame's physics
        /// transform.
        /// </summary>
        public override void Update(GameTime gt)
        {
            base.Update(gt);

            UpdateThrusterMatrix();
            UpdateThrusters();
            UpdateEmitters();
            UpdateEffects();

            UpdateCamShake();
        }

        public void UpdateThrusterMatrix()
        {
            // In FULL replay the physics body is not the displayed motion, so effects are anchored
            // to the ghost instead.
            Vector3 position = _replayMode == ReplayMode.FULL ? _ghostPlatform.Position : Position;
            _platformOrientation = _replayMode == ReplayMode.FULL ? _ghostPlatform.Orientation : Orientation;

            // XNA multiplies row vectors, so the local corner offset is applied first, then
            // rotated, then moved to the world position. With identity orientation at (0,14.5,0),
            // LF lands at (-6,13.5,2.5).
            _platformThrusterMatrix[(int)ThrustLoc.LF] = Matrix.CreateTranslation(new Vector3(-6f, -1f, 2.5f)) *
                                                               _platformOrientation *
                                                               Matrix.CreateTranslation(position);

            _platformThrusterMatrix[(int)ThrustLoc.RF] = Matrix.CreateTranslation(new Vector3(6f, -1f, 2.5f)) *
                                                               _platformOrientation *
                                                               Matrix.CreateTranslation(position);

            _platformThrusterMatrix[(int)ThrustLoc.LR] = Matrix.CreateTranslation(new Vector3(-6f, -1f, -2.5f)) *
                                                               _platformOrientation *
                                                               Matrix.CreateTranslation(position);

            _platformThrusterMatrix[(int)ThrustLoc.RR] = Matrix.CreateTranslation(new Vector3(6f, -1f, -2.5f)) *
                                                               _platformOrientation *
                                                               Matrix.CreateTranslation(position);
        }

        public void UpdateThrusters()
        {
            // Thrust is an upward local force applied at a point offset to the left by
            // PLATFORM_THRUSTER_OFFSET, which both lifts the platform and tilts it. In FULL replay
            // only the visuals are updated.
            if (_thrustersLeft)
            {
                if (_replayMode != ReplayMode.FULL) 
                    ApplyForceAt(Vector3.Up * PhysicsSettings.PLATFORM_THRUSTER_FORCE, Vector3.Left * PhysicsSettings.PLATFORM_THRUSTER_OFFSET, ForceType.LOCAL);

                _platformFire[0].Visible = true;
                _platformFire[1].Visible = true;

                _platformFlare[0].Visible = true;
                _platformFlare[1].Visible = true;
            }
            else
            {
                _platformFire[0].Visible = false;
                _platformFire[1].Visible = false;

                _platformFlare[0].Visible = false;
                _platformFlare[1].Visible = false;
            }

            // Handled the same way as the left side, mirrored to the right offset and to indices 2
            // and 3.
            if (_thrustersRight)
            {
                if (_replayMode != ReplayMode.FULL) 
                    ApplyForceAt(Vector3.Up * PhysicsSettings.PLATFORM_THRUSTER_FORCE, Vector3.Right * PhysicsSettings.PLATFORM_THRUSTER_OFFSET, ForceType.LOCAL);
              
                _platformFire[2].Visible = true;
                _platformFire[3].Visible = true;

                _platformFlare[2].Visible = true;
                _platformFlare[3].Visible = true;
            }
            else
            {
                _platformFire[2].Visible = false;
                _platformFire[3].Visible = false;

                _platformFlare[2].Visible = false;
                _platformFlare[3].Visible = false;
            }
        }

        public void UpdateEmitters()
        {
            for (int i = 0; i < 4; ++i)
            {
                // Uses the matrices built earlier in the same Update, so it must run after
                // UpdateThrusterMatrix.
                _platformEmitter[i].World = _platformThrusterMatrix[i];
                _platformEmitter[i].Orientation = _platformOrientation;
            }
        }

        public void UpdateEffects()
        {
            Vector3 position = _replayMode == ReplayMode.FULL ? _ghostPlatform.Position : Position;
            Matrix orientation = _replayMode == ReplayMode.FULL ? _ghostPlatform.Orientation : Orientation;

            // Fire planes sit at x = ±6.1, 3 units below the platform origin, and rotate with the
            // platform.
            _platformFire[(int)ThrustLoc.LF].SetTransform(
                                          position + Vector3.Transform(new Vector3(-6.1f, -3f, 2.5f), 
                                                                        orientation), orientation);

            _platformFire[(int)ThrustLoc.RF].SetTransform(
                                          position + Vector3.Transform(new Vector3(6.1f, -3f, 2.5f),
                                                                        orientation), orientation);

            _platformFire[(int)ThrustLoc.LR].SetTransform(
                                          position + Vector3.Transform(new Vector3(-6.1f, -3f, -2.5f),
                                                                        orientation), orientation);

            _platformFire[(int)ThrustLoc.RR].SetTransform(
                                          position + Vector3.Transform(new Vector3(6.1f, -3f, -2.5f),
                                                                        orientation), orientation);

            //Flare billboarding
            _platformFlare[(int)ThrustLoc.LF].SetTransform(
                                          position + Vector3.Transform(new Vector3(-6.1f, -1.5f, 2.5f),
                                                                        orientation), Matrix.Identity);

            _platformFlare[(int)ThrustLoc.RF].SetTransform(
                                          position + Vector3.Transform(new Vector3(6.1f, -1.5f, 2.5f),
                                                                        orientation), Matrix.Identity);

            _platformFlare[(int)ThrustLoc.LR].SetTransform(
                                          position + Vector3.Transform(new Vector3(-6.1f, -1.5f, -2.5f),
                                                                        orientation), Matrix.Identity);

            _platformFlare[(int)ThrustLoc.RR].SetTransform(
                                          position + Vector3.Transform(new Vector3(6.1f, -1.5f, -2.5f),
                                                                        orientation), Matrix.Identity);            
        }

        /// <summary>
        /// The shake strength is the length of the velocity change since the last check. For
        /// example, going from (0,-10,0) to (0,0,0) gives 10. When the camera accepts the shake,
        /// that strength is recorded together with the game state's level time for replays.
        /// </summary>
        public void UpdateCamShake()
        {
            if (_replayMode != ReplayMode.FULL)
            {
                Vector3 newVelocity = GetVelocity();
                float veloDiff = (_oldVelocity - newVelocity).Length();

                BlocksCamera cam = CameraManager.Instance.GetCamera("Blocks") as BlocksCamera;
                if (cam.Shake(veloDiff))
                {
                    UserData.Instance.AddReplayCameraData(veloDiff,
                        (StateManager.Instance.GetState("Game") as GameState).LevelTime);
                }

                // Not updated during FULL replays; Reset sets it back to zero.
                _oldVelocity = newVelocity;
            }
        }

        /// <summary>
        /// PlayThruster receives true when the left side is on and false when only the right is on.
        /// When neither side is on, the sound is stopped.
        /// </summary>
        public void CheckThrusterSounds()
        {
            if (_thrustersLeft || _thrustersRight)
                SoundManager.Instance.PlayThruster(_thrustersLeft);
            else
                SoundManager.Instance.StopThruster();
        }

        /// <summary>
        /// A true argument throws sparks from the left locations LF and LR; false uses RF and RR.
        /// </summary>
        public void Sparks(bool left)
        {
            if (left)
            {
                StartIndividualSparks((int)ThrustLoc.LF);
                StartIndividualSparks((int)ThrustLoc.LR);
            }
            else
            {
                StartIndividualSparks((int)ThrustLoc.RF);
                StartIndividualSparks((int)ThrustLoc.RR);
            }   
        }

        private void StartIndividualSparks(int locIndex)
        {
            // A location is retriggered only when both its spark and smoke bursts have finished,
            // so repeated calls do not restart a burst midway. It uses the transforms from the
            // last UpdateThrusterMatrix.
            if (!_platformSparks[locIndex].On && !_platformSmoke[locIndex].On)
            {
                _platformSparks[locIndex].Orientation = _platformOrientation;
                _platformSparks[locIndex].World = _platformThrusterMatrix[locIndex];
                _platformSparks[locIndex].StartAllOnce();

                _platformSmoke[locIndex].Orientation = _platformOrientation;
                _platformSmoke[locIndex].World = _platformThrusterMatrix[locIndex];
                _platformSmoke[locIndex].StartAllOnce();
            }
        }

        /// <summary>
        /// Turning one side on while the other is on throws sparks at the side being shut off, then
        /// stops that side's fire. Turning a side off leaves the other side untouched. Values not
        /// handled by any branch change nothing but are still recorded below.
        /// </summary>
        public void AdjustThrusters(ThrusterAdjust adjust, float levelTime)
        {
            if (adjust == ThrusterAdjust.LEFT_ON)
            {
                if (_thrustersRight)
                    Sparks(false);

                _platformEmitter[(int)ThrustLoc.LF].Start();
                _platformEmitter[(int)ThrustLoc.LR].Start();

                _platformEmitter[(int)ThrustLoc.RF].Stop();
                _platformEmitter[(int)ThrustLoc.RR].Stop();

                _thrustersLeft = true;
                _thrustersRight = false;
            }
            else if (adjust == ThrusterAdjust.LEFT_OFF)
            {
                _platformEmitter[(int)ThrustLoc.LF].Stop();
                _platformEmitter[(int)ThrustLoc.LR].Stop();

                _thrustersLeft = false;
            }
            else if (adjust == ThrusterAdjust.RIGHT_ON)
            {
                if (_thrustersLeft)
                    Sparks(true);

                _platformEmitter[(int)ThrustLoc.LF].Stop();
                _platformEmitter[(int)ThrustLoc.LR].Stop();

                _platformEmitter[(int)ThrustLoc.RF].Start();
                _platformEmitter[(int)ThrustLoc.RR].Start();

                _thrustersRight = true;
                _thrustersLeft = false;
            }
            else if (adjust == ThrusterAdjust.RIGHT_OFF)
            {
                _platformEmitter[(int)ThrustLoc.RF].Stop();
                _platformEmitter[(int)ThrustLoc.RR].Stop();

                _thrustersRight = false;
            }
            else if (adjust == ThrusterAdjust.BOTH_OFF)
            {
                for (int i = 0; i < 4; ++i)
                    _platformEmitter[i].Stop();

                _thrustersRight = false;
                _thrustersLeft = false;
            }

            // Records the resulting state rather than the request itself, with left checked first.
            // A RIGHT_OFF while left is on therefore logs LEFT.
            if (_replayMode != ReplayMode.FULL)
            {
                if (_thrustersLeft)
                    UserData.Instance.AddReplayThrusterData(UserData.ReplayThrusterState.LEFT, levelTime);
                else if (_thrustersRight)
                    UserData.Instance.AddReplayThrusterData(UserData.ReplayThrusterState.RIGHT, levelTime);
                else
                    UserData.Instance.AddReplayThrusterData(UserData.ReplayThrusterState.NONE, levelTime);
            }
        }

        /// <summary>
        /// Clears thrust state and motion only. Emitters keep running until AdjustThrusters or
        /// StopThrusters stops them, while plane visibility follows the cleared flags on the next
        /// UpdateThrusters.
        /// </summary>
        public void Reset()
        {
            _thrustersLeft = false;
            _thrustersRight = false;

            _oldVelocity = Vector3.Zero;

            SetVelocity(Vector3.Zero);
        }

        /// <summary>
        /// Read by every per-frame step to choose between the physics body and the ghost, and to
        /// suppress forces and recording.
        /// </summary>
        public void SetReplayMode(ReplayMode newMode)
        {
            _replayMode = newMode;
        }

        /// <summary>
        /// Hides every plane and stops every fire emitter, but leaves _thrustersLeft and
        /// _thrustersRight unchanged. If either flag is still set, the next UpdateThrusters shows
        /// that side's planes again.
        /// </summary>
        public void StopThrusters()
        {
            for (int i = 0; i < 4; ++i)
            {
                _platformFire[i].Visible = false;
                _platformFlare[i].Visible = false;
                _platformEmitter[i].Stop();
            }
        }
    }
}
