/*
 * Implements a free-flying camera steered by the right gamepad stick and moved with the left
 * stick, WASD and extra keys or buttons. Each Update reads input into accumulated yaw and pitch,
 * rebuilds the rotation, and moves the position along the camera's own axes. It then rebuilds the
 * view from position and rotation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Blocks.Input;

namespace Blocks.Cameras
{
    public class DebugCamera : Camera
    {
        private const float MOUSE_LOOK_SPEED = 0.006f;
        private const float MOUSE_MOVE_SPEED_SLOW = 40.0f;
        private const float MOUSE_MOVE_SPEED_NORMAL = 400.0f;
        private const float MOUSE_MOVE_SPEED_FAST = 2500.0f;

        private const float GAMEPAD_LOOK_LEFTRIGHT_SPEED = 400.0f;
        private const float GAMEPAD_LOOK_UPDOWN_SPEED = 300.0f;

        private Quaternion _orientation;
        private Matrix _rotation;

        private float _yaw;
        private float _pitch;

        public DebugCamera(Vector3 startingPosition) : this(startingPosition, new CameraSettings()) { }

        public DebugCamera(Vector3 startingPosition, CameraSettings camSettings) : base(startingPosition, camSettings)
        {
            _orientation = Quaternion.Identity;
            _rotation = Matrix.Identity;

            _yaw = 0f;
            _pitch = 0f;
        }

        public override void Update(GameTime gt)
        {
            ProcessInput(gt);

            UpdateViewMatrix();
        }

        private void ProcessInput(GameTime gt)
        {
            float deltaTime = (float)gt.ElapsedGameTime.TotalSeconds;
            bool forceMouseMode = false;

            //look
            float yawMovement = 0f;
            float pitchMovement = 0f;

            if (!forceMouseMode)
            {
                //left/right
                yawMovement = InputManager.Instance.GamePadState.ThumbSticks.Right.X * -GAMEPAD_LOOK_LEFTRIGHT_SPEED * deltaTime;
                pitchMovement = InputManager.Instance.GamePadState.ThumbSticks.Right.Y * -GAMEPAD_LOOK_UPDOWN_SPEED * deltaTime;
            }

            _yaw -= yawMovement * MOUSE_LOOK_SPEED;
            _pitch -= pitchMovement * MOUSE_LOOK_SPEED;

            // Pitch is applied before yaw, so looking up and down tilts about the camera's own
            // side axis after it has turned.
            _orientation = Quaternion.CreateFromYawPitchRoll(0, _pitch, 0) * Quaternion.CreateFromYawPitchRoll(_yaw, 0, 0);
            _rotation = Matrix.CreateFromQuaternion(_orientation);

            //keyboard/gamepad movement
            if (InputManager.Instance.MultiDown(Keys.LeftShift, Buttons.A))
            {
                // From here deltaTime holds movement distance per frame: 2500, 40 or 400 units per
                // second times the seconds elapsed.
                deltaTime *= MOUSE_MOVE_SPEED_FAST;
            }
            else if (InputManager.Instance.MultiDown(Keys.LeftControl, Buttons.B))
            {
                deltaTime *= MOUSE_MOVE_SPEED_SLOW;
            }
            else
            {
                deltaTime *= MOUSE_MOVE_SPEED_NORMAL;
            }

            // Keys are added on top of the stick values, so holding W with the stick fully forward
            // gives 2 and moves at double speed.
            float zMovement = InputManager.Instance.GamePadState.ThumbSticks.Left.Y;
            float xMovement = -InputManager.Instance.GamePadState.ThumbSticks.Left.X;
            float yMovement = 0f;

            if (InputManager.Instance.MultiDown(Keys.Space, Buttons.RightStick))
            {
                yMovement++;
            }
            if (InputManager.Instance.MultiDown(Keys.X, Buttons.LeftStick))
            {
                yMovement--;
            }

            if (InputManager.Instance.KeyboardState.IsKeyDown(Keys.W))
            {
                zMovement++;
            }
            if (InputManager.Instance.KeyboardState.IsKeyDown(Keys.S))
            {
                zMovement--;
            }
            if (InputManager.Instance.KeyboardState.IsKeyDown(Keys.A))
            {
                xMovement++;
            }
            if (InputManager.Instance.KeyboardState.IsKeyDown(Keys.D))
            {
                xMovement--;
            }

            // Inverting the rotation gives the camera's forward and left directions in world
            // space, so movement follows where the camera is looking.
            Matrix invertedRot = Matrix.Invert(_rotation);

            if (zMovement != 0f)
            {
                MoveCameraXYZ((invertedRot.Forward * zMovement) * deltaTime);
            }
            if (xMovement != 0f)
            {
                MoveCameraXYZ((invertedRot.Left * xMovement) * deltaTime);
            }
            if (yMovement != 0f)
            {
                // Vertical movement uses world up, so it is unaffected by pitch.
                MoveCameraXYZ((Vector3.Up * yMovement) * deltaTime);
            }
        }

        public void UpdateViewMatrix()
        {
            // Moves the world by minus the camera position, then applies the rotation.
            _view = Matrix.Invert(Matrix.CreateTranslation(_position)) * _rotation;
        }
    }
}
