using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Blocks.Input
{
    /// <summary>
    /// Summary description for InputManager.
    /// </summary>
    public class InputManager
    {
        /// <summary>
        /// Delegat for Game Pad events
        /// </summary>
        public delegate void GamePadEventDelegate();

        /// <summary>
        /// Event that is triggered on game pad disconnection
        /// </summary>
        public event GamePadEventDelegate GamePadDisconnectEventHandler;
        /// <summary>
        /// Event that is triggered on game pad connection
        /// </summary>
        public event GamePadEventDelegate GamePadConnectEventHandler;

        /// <summary>
        /// Length in seconds of a rumble started through RumbleLowFreq or RumbleHighFreq;
        /// UpdateRumbleTimes switches that motor off once the time has run out.
        /// </summary>
        private const float MAX_RUMBLE_TIME = 0.5f;

        // current index for the pad being used (for connection/disconnection checks)
        private int _gpCurrentIndex;

        // states for the keyboard and reference to previous cycle's keyboard state
        // states for mouse and reference to previous cycle's mouse state
        // states for the gamepad and reference to previous cycle's mouse state
        private  KeyboardState _kbState, _prevKbState;
        private GamePadState _gpState, _prevGpState;
        private MouseState _mState, _prevMState;
        /// <summary>
        /// An all-default GamePadState used as the "no input" baseline; a pad whose buttons, DPad
        /// and thumbsticks all equal it counts as idle.
        /// </summary>
        private static GamePadState DefaultGamePadState = new GamePadState();

        private bool _connected; // is controller connected?
        private bool _lockInput; 

        // controller vibration
        private float _currentLowFreqRumble, _currentHighFreqRumble;
        private float _lowFreqTime, _highFreqTime;

        /// <summary>
        /// The Plaeyr Index of the Controller that is active
        /// </summary>
        public PlayerIndex PlayerIndex{get{return (PlayerIndex)_gpCurrentIndex;}}

        /// <summary>
        /// The Current KeyboardState
        /// </summary>
        public KeyboardState KeyboardState{get{return _kbState;}}

        /// <summary>
        /// The Current GamePadState
        /// </summary>
        public GamePadState GamePadState{get{return _gpState;}}
        
        /// <summary>
        /// The Current MouseState
        /// </summary>
        public MouseState MouseState{get{return _mState;}}
        
        /// <summary>
        /// The Previous Cycle's KeyboardState
        /// </summary>
        public KeyboardState PreviousKeyboardState{get{return _prevKbState;}}

        /// <summary>
        /// The Previous Cycle's GamePadState
        /// </summary>
        public GamePadState PreviousGamePadState{get{return _prevGpState;}}

        /// <summary>
        /// The Previous Cycle's MouseState
        /// </summary>
        public MouseState PreviousMouseState{get{return _prevMState;}}

        /// <summary>
        /// Whether or not to lock the Input to only the current controller
        /// </summary>
        public bool LockInput{get{return _lockInput;} set{_lockInput = value;}}

        /// <summary>
        /// Is a Gamepad Connected
        /// </summary>
        public bool IsConnected{get{return _gpCurrentIndex >= 0 && GamePad.GetState((PlayerIndex)_gpCurrentIndex).IsConnected;}}
  
        /// <summary>
        /// The Current Low Frequency Rumble
        /// </summary>
        public float RumbleLowFrequency{get{return _currentLowFreqRumble;}}

        /// <summary>
        /// The Current High Frequency Rumble
        /// </summary>
        public float RumbleHighFrequency{get{return _currentHighFreqRumble;}}

        /// <summary>
        /// Singleton Instance
        /// </summary>
        public static InputManager Instance{get{return instance;}}

        // make sure constructor is private
        private InputManager(){}

        /// <summary>
        /// Created eagerly by the static initializer, so Instance is never null, but Initialize
        /// must still be called before the first Update.
        /// </summary>
        static readonly InputManager instance = new InputManager();

        /// <summary>
        /// Initializes Varaibles and fields as well as the states of the former
        /// </summary>
        public void Initialize()
        {
            // -1 means no pad has been chosen yet; Rumble checks for this and refuses to vibrate.
            _gpCurrentIndex = -1;
            _kbState = new KeyboardState();
            _gpState = DefaultGamePadState;
            _mState = new MouseState();
            // Previous states start equal to the current ones, so no SinglePress or SingleRelease
            // fires on the first frame.
            _prevKbState = _kbState;
            _prevGpState = _gpState;
            _prevMState = _mState;
            _connected = false;
            _lockInput = false;
            _currentHighFreqRumble = 0.0f;
            _currentLowFreqRumble = 0.0f;
        }

        /// <summary>
        /// Updates the current states of the Input devices, as well as checking to see if a game pad is connected and which one is active
        /// </summary>
        /// <param name="gameTime">The gametime to update with</param>
        public void Update(GameTime gameTime)
        {
            // keep a (convient) back up of the input states, get current states, and update rumble emitter
            SavePreviousInput();
            // The previous states must be saved before these reads, or every edge check would
            // compare a state with itself.
            _kbState = Keyboard.GetState();
            _mState = Mouse.GetState();
            // Rumble timers run on every Update call, whether or not input is locked, so a timed
            // rumble always expires.
            UpdateRumbleTimes((float)gameTime.ElapsedGameTime.TotalSeconds);
          
            // if we're locking in input to selected controller
            if (_lockInput)
            {
                // get new gp state either way
                _gpState = GamePad.GetState((PlayerIndex)_gpCurrentIndex);
                // Locking skips the scan of other pads, so only the chosen pad's input is seen. If
                // LockInput is set while the index is still -1, the cast gives an invalid
                // PlayerIndex.
                return;
            }
            else // otherwise: look for input from all controllers (whichever type it is)
            {                                                                              // loop through controllers
                // Scans the four XNA player indices in order, and the first pad with any
                // non-default input wins, so a lower index has priority when two pads are used at
                // once.
                for (int i = 0; i < 4; ++i)
                {
                    GamePad.GetState((PlayerIndex)i);
                    GamePadState newGPState = GamePad.GetState((PlayerIndex)i);
                    // Triggers are not compared, so a pad that only has a trigger pulled is
                    // treated as idle and is not selected.
                    if (newGPState.Buttons != DefaultGamePadState.Buttons || 
                        GamePad.GetState((PlayerIndex)i).DPad != DefaultGamePadState.DPad || 
                        GamePad.GetState((PlayerIndex)i).ThumbSticks != DefaultGamePadState.ThumbSticks)
                    {
                        _gpState = GamePad.GetState((PlayerIndex)i);
                        // The index persists after input stops, so rumble and PlayerIndex keep
                        // pointing at the last pad that was used.
                        _gpCurrentIndex = i;
                        return;
                    }
                    else // If no input
                    {
                        // When no pad shows input, the state becomes the idle default, while
                        // _gpCurrentIndex keeps its last value.
                        _gpState = DefaultGamePadState;
                    }
                }
            }
        }
        /// <summary>
        /// Updates the ConstantRumble timers for both high and low frequencies
        /// </summary>
        /// <param name="dt">The time (in seconds) since the last frame</param>
        private void UpdateRumbleTimes(float dt)
        {
            // if we're still rumbling at high frequency: keep updating until gone
            if (_highFreqTime > 0.0f)
            {
                _highFreqTime -= dt;
                // Clamps an overshoot to zero and stops the motor exactly once; the outer > 0
                // check keeps this from running again on later frames.
                if (_highFreqTime < 0.0f)
                {
                    _highFreqTime = 0.0f;
                    // Calling RumbleHighFreq with 0 keeps the low-frequency motor's current power
                    // and does not restart its timer.
                    RumbleHighFreq(0.0f);
                }
            }
            // if we're still rumbling at low frequency: keep updating until gone
            if (_lowFreqTime > 0.0f)
            {
                _lowFreqTime -= dt;
                if (_lowFreqTime < 0.0f)
                {
                    _lowFreqTime = 0.0f;
                    RumbleLowFreq(0.0f);
                }
            }
        }

        /// <summary>
        /// Saves the previous cycle's state
        /// </summary>
        private void SavePreviousInput()
        {
            // Struct copies, so the previous states are snapshots that later reads cannot change.
            _prevKbState = _kbState;
            _prevGpState = _gpState;
            _prevMState = _mState;
        }

        /// <summary>
        /// Returns whether or not the specified Mouse Button is pressed
        /// </summary>
        /// <param name="mouseButton">The mouse button to check</param>
        /// <returns>If the key is pressed</returns>
        public bool IsMouseDown(MouseButtons mouseButton)
        {
            switch (mouseButton)
            {
                case MouseButtons.LEFT:
                    if (_mState.LeftButton == ButtonState.Pressed)
                        return true;
                    break;
                case MouseButtons.MIDDLE:
                    if (_mState.MiddleButton == ButtonState.Pressed)
                        return true;
                    break;
                case MouseButtons.RIGHT:
                    if (_mState.RightButton == ButtonState.Pressed)
                        return true;
                    break;
                default:
                    // A value outside LEFT, MIDDLE and RIGHT is reported as not down.
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Returns whether or not the specified Mouse Button is not pressed
        /// </summary>
        /// <param name="mouseButton">The mouse button to check</param>
        /// <returns>If the key is not pressed</returns>
        public bool IsMouseUp(MouseButtons mouseButton)
        {
            switch (mouseButton)
            {
                case MouseButtons.LEFT:
                    if (_mState.LeftButton == ButtonState.Released)
                        return true;
                    break;
                case MouseButtons.MIDDLE:
                    if (_mState.MiddleButton == ButtonState.Released)
                        return true;
                    break;
                case MouseButtons.RIGHT:
                    if (_mState.RightButton == ButtonState.Released)
                        return true;
                    break;
                default:
                    // An unknown button is reported as not up, so IsMouseUp is not always the
                    // negation of IsMouseDown.
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Returns whether or not any of the specified multiple inputs are held down
        /// </summary>
        /// <param name="key">A keyboard key to check for</param>
        /// <param name="button">a GamePad Button to check for</param>
        /// <param name="mouseButton">A Mouse Button to check for</param>
        /// <returns>If any of the inputs are pressed</returns>
        public bool MultiDown(Keys key, Buttons button, MouseButtons mouseButton)
        {
            return (_kbState.IsKeyDown(key) || _gpState.IsButtonDown(button) || IsMouseDown(mouseButton));
        }

        /// <summary>
        /// Returns whether or not any of the specified multiple inputs are held down
        /// </summary>
        /// <param name="key">A keyboard key to check for</param>
        /// <param name="button">a GamePad Button to check for</param>
        /// <returns>If any of the inputs are pressed</returns>
        public bool MultiDown(Keys key, Buttons button)
        {
            return (_kbState.IsKeyDown(key) || _gpState.IsButtonDown(button));
        }

        /// <summary>
        /// Returns whether or not any of the specified multiple inputs are held down
        /// </summary>
        /// <param name="key">A keyboard key to check for</param>
        /// <param name="mouseButton">A Mouse Button to check for</param>
        /// <returns>If any of the inputs are pressed</returns>
        public bool MultiDown(Keys key, MouseButtons mouseButton)
        {
            return (_kbState.IsKeyDown(key) || IsMouseDown(mouseButton));
        }

        /// <summary>
        /// Returns whether or not any of the specified multiple inputs are held down
        /// </summary>
        /// <param name="button">a GamePad Button to check for</param>
        /// <param name="mouseButton">A Mouse Button to check for</param>
        /// <returns>If any of the inputs are pressed</returns>
        public bool MultiDown(Buttons button, MouseButtons mouseButton)
        {
            return (_gpState.IsButtonDown(button) || IsMouseDown(mouseButton));
        }

        /// <summary>
        /// Returns whether or not the specified key was first pressed this cycle
        /// </summary>
        /// <param name="key">The key</param>
        /// <returns>If the key was pressed this cycle and was not pressed on the previous cycle</returns>
        public bool SinglePress(Keys key)
        {
            // True only on the first frame of a press: down now and up in the previous Update.
            if (_kbState.IsKeyDown(key) && _prevKbState.IsKeyUp(key))
                return true;
            return false;
        }

        /// <summary>
        /// Returns whether or not the specified button was first pressed this cycle
        /// </summary>
        /// <param name="button">The button</param>
        /// <returns>If the button was pressed this cycle and was not pressed on the previous cycle</returns>
        public bool SinglePress(Buttons button)
        {
            if (_gpState.IsButtonDown(button) && _prevGpState.IsButtonUp(button))
                return true;
            return false;
        }

        /// <summary>
        /// Returns whether or not the specified mouse button was first pressed this cycle
        /// </summary>
        /// <param name="button">The button</param>
        /// <returns>If the button was pressed this cycle and was not pressed on the previous cycle</returns>
        public bool SinglePress(MouseButtons button)
        {
            // Same edge rule as the key overload, applied to the mouse button chosen.
            switch (button)
            {
                case MouseButtons.LEFT:
                    if (_mState.LeftButton == ButtonState.Pressed && _prevMState.LeftButton == ButtonState.Released)
                        return true;
                    break;
                case MouseButtons.MIDDLE:
                    if (_mState.MiddleButton == ButtonState.Pressed && _prevMState.MiddleButton == ButtonState.Released)
                        return true;
                    break;
                case MouseButtons.RIGHT:
                    if (_mState.RightButton == ButtonState.Pressed && _prevMState.RightButton == ButtonState.Released)
                        return true;
                    break;
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Returns whether or not the specified key was first released this cycle
        /// </summary>
        /// <param name="key">The key</param>
        /// <returns>If the key was released this cycle and was not released on the previous cycle</returns>
        public bool SingleRelease(Keys key)
        {
            if (_kbState.IsKeyUp(key) && _prevKbState.IsKeyDown(key))
                return true;
            return false;
        }

        /// <summary>
        /// Returns whether or not the specified button was first released this cycle
        /// </summary>
        /// <param name="button">The button</param>
        /// <returns>If the button was released this cycle and was not released on the previous cycle</returns>
        public bool SingleRelease(Buttons button)
        {
            // True only on the frame the button goes from down to up.
            if (_gpState.IsButtonUp(button) && _prevGpState.IsButtonDown(button))
                return true;
            return false;
        }

        /// <summary>
        /// Returns whether or not the specified mouse button was first released this cycle
        /// </summary>
        /// <param name="button">The button</param>
        /// <returns>If the button was released this cycle and was not released on the previous cycle</returns>
        public bool SingleRelease(MouseButtons button)
        {
            switch (button)
            {
                case MouseButtons.LEFT:
                    if (_mState.LeftButton == ButtonState.Released && _prevMState.LeftButton == ButtonState.Pressed)
                        return true;
                    break;
                case MouseButtons.MIDDLE:
                    if (_mState.MiddleButton == ButtonState.Released && _prevMState.MiddleButton == ButtonState.Pressed)
                        return true;
                    break;
                case MouseButtons.RIGHT:
                    if (_mState.RightButton == ButtonState.Released && _prevMState.RightButton == ButtonState.Pressed)
                        return true;
                    break;
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Gets the current thumbstick position
        /// </summary>
        /// <param name="left">leftthumb?</param>
        /// <returns>The Thumbstic state</returns>
        public Vector2 GetThumbstickValue(bool left)
        {
            // Reads the filtered state, so it returns zero vectors on frames when no pad shows
            // input.
            return left ? _gpState.ThumbSticks.Left : _gpState.ThumbSticks.Right;
        }

        /// <summary>
        /// Cues both rumble motors to vibrate
        /// </summary>
        /// <param name="lowFreq">Low frequency motor power</param>
        /// <param name="highFreq">High frequency motor power</param>
        /// <returns>if the rumble was successful or not</returns>
        private bool Rumble(float lowFreq, float highFreq)
        {
            // there's no gamepad connected
            if (_gpCurrentIndex < 0)
                return false;

            // rumble time
            _currentLowFreqRumble = lowFreq;
            // The values are stored before the call, so the other motor's level can be kept when
            // only one motor is changed.
            _currentHighFreqRumble = highFreq;
            GamePad.SetVibration((PlayerIndex)_gpCurrentIndex, _currentLowFreqRumble, _currentHighFreqRumble);
            return true;
        }

        /// <summary>
        /// Turns off all rumble motors
        /// </summary>
        public void RumbleOff()
        {
            // The timers are cleared as well, so UpdateRumbleTimes will not switch a motor off
            // again later.
            Rumble(0.0f, 0.0f);
            _highFreqTime = 0.0f;
            _lowFreqTime = 0.0f;
        }

        /// <summary>
        /// Turns on just the low frequency rumble
        /// </summary>
        public void RumbleLowFreq(float speed)
        {
            // A speed of 0 stops the motor without starting the timer; a positive speed restarts
            // the full 0.5 s window each time it is called.
            if (Rumble(speed, _currentHighFreqRumble))
                if (speed > 0.0f)
                    _lowFreqTime = MAX_RUMBLE_TIME;
        }

        /// <summary>
        /// Turns on just the high frequency rumble
        /// </summary>
        public void RumbleHighFreq(float speed)
        {
            // Passing the current low-frequency value through leaves that motor untouched.
            if (Rumble(_currentLowFreqRumble, speed))
                if (speed > 0.0f)
                    _highFreqTime = MAX_RUMBLE_TIME;
        }

    }
}
