/*
 * Drives a camera whose position and look-at offset are read each frame from two Vector3 tweens
 * registered with the TweenManager. In main-menu mode it adds a slow sinusoidal drift to the
 * position and treats the offset as an absolute world point to look at. Outside the main menu it
 * sits exactly at the tweened position and looks along the offset as a direction. Update advances
 * the drift clock, copies both tween values, then rebuilds the view matrix from them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Blocks.Utils.Tweening;
using Blocks.States;

namespace Blocks.Cameras
{
    public class MenuCamera : Camera
    {
        /// <summary>
        /// Passed to both tweens as their move time.
        /// </summary>
        private const float MENU_MOVE_TIME = 0.65f;

        private Vector3 _menuPosition;
        private Vector3 _menuTargetOffset;

        private Vector3 _targetOffset;

        private TweenVector3 _tweenPos;
        private TweenVector3 _tweenOffset;

        /// <summary>
        /// Separate phase clocks for the drift on each axis. They only advance while in the main
        /// menu, so leaving and returning resumes the drift where it stopped.
        /// </summary>
        private Vector3 _cameraTime;

        private bool _mainMenu;

        public bool MainMenu
        {
            get { return _mainMenu; }
            set { _mainMenu = value; }
        }

        public Vector3 MenuPosition
        {
            get { return _menuPosition; }
        }

        public Vector3 MenuTargetOffset
        {
            get { return _menuTargetOffset; }
        }

        public TweenVector3 TweenPosition
        {
            get { return _tweenPos; }
        }

        public TweenVector3 TweenTargetOffset
        {
            get { return _tweenOffset; }
        }


        public MenuCamera(Vector3 position, CameraSettings camSettings)
            : base(position, camSettings)
        {
            _menuPosition = position;
            _menuTargetOffset = new Vector3(0f, 0f, -1f);
            _cameraTime = Vector3.Zero;

            _mainMenu = true;

            //Tweening
            _tweenPos = new TweenVector3(_menuPosition, _menuPosition,
                                         MENU_MOVE_TIME, 0f, false,
                                         TweenType.QUARTIC, EaseType.EASE_IN_OUT);
            _tweenOffset = new TweenVector3(_menuTargetOffset, _menuTargetOffset,
                                         MENU_MOVE_TIME, 0f, false,
                                         TweenType.QUARTIC, EaseType.EASE_IN_OUT);

            // Update only reads the tweens' Value and never advances them itself.
            TweenManager.Instance.AddTween(_tweenPos);
            TweenManager.Instance.AddTween(_tweenOffset);
        }

        public override void Update(GameTime gt)
        {
            if (_mainMenu)
            {
                // Each axis runs at its own rate per second of game time: X by 1/20, Y by 1/80, Z
                // by 1/60. A full sine cycle therefore takes about 126 s on X, 503 s on Y and 377
                // s on Z, giving a slow, non-repeating-looking wander.
                _cameraTime.Z += (float)gt.ElapsedGameTime.TotalSeconds / 60f;
                _cameraTime.Y += (float)gt.ElapsedGameTime.TotalSeconds / 80f;
                _cameraTime.X += (float)gt.ElapsedGameTime.TotalSeconds / 20f;
            }

            _position = _tweenPos.Value;
            _targetOffset = _tweenOffset.Value;

            UpdateViewMatrix();
        }

        private void UpdateViewMatrix()
        {
            Vector3 posOffset = Vector3.Zero;

            if (_mainMenu)
            {
                // Amplitudes are ±20 on X and Y and ±5 on Z. For example, _cameraTime.X = π/2
                // gives an X offset of -20.
                posOffset.X = -(float)Math.Sin(_cameraTime.X) * 20.0f;
                posOffset.Y = (float)Math.Sin(_cameraTime.Y) * 20.0f;
                posOffset.Z = (float)Math.Sin(_cameraTime.Z) * 5.0f;

                // The target here is _targetOffset itself, a world point, not a point relative to
                // the camera.
                _view = Matrix.CreateLookAt(_position + posOffset, _targetOffset, Vector3.Up);
            }
            else
            {
                // posOffset is still zero here. Adding _targetOffset to the position makes it a
                // view direction, such as (0,0,-1) to look down -Z.
                _view = Matrix.CreateLookAt(_position + posOffset, _position + _targetOffset, Vector3.Up);
            }
        }
    }
}
