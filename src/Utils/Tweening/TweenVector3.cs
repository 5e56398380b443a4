/*
 * Tweens a 3D vector by easing X, Y and Z separately from a start value toward an end value. Each
 * Update first lets the base Tween advance its clock and state, then feeds every component, with
 * its own start and change, into the ease function chosen by _ease over the shared duration.
 * During the delay the time passed in is 0, which holds each component at its start. The setters
 * keep _delta equal to end minus start, so both ends can be changed while running. Start resets
 * Value before timing begins.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.Utils.Tweening
{
    public class TweenVector3 : Tween
    {
        #region Variables
        // Start & end values
        private Vector3 _start;
        private Vector3 _end;

        // Delta, difference between start & end
        private Vector3 _delta;

        // Tweened value
        private Vector3 _value;
        #endregion

        #region Properties
        /// <summary>
        /// Changes only inside Update, Reset or Start; setting StartValue or EndValue leaves it
        /// unchanged until then.
        /// </summary>
        public Vector3 Value { get { return _value; } }
        public Vector3 StartValue
        {
            get { return _start; }
            set
            {
                _start = value;
                _delta = _end - _start;
            }
        }
        public Vector3 EndValue
        {
            get { return _end; }
            set
            {
                _end = value;
                _delta = _end - _start;
            }
        }
        #endregion

        public TweenVector3(Vector3 start, Vector3 end, float duration, float delay, bool yoyo,
            TweenType type, EaseType ease)
            : base(duration, delay, yoyo, type, ease)
        {
            _start = start;
            _end = end;
            _delta = end - start;

            _value = start;
        }

        public override void Update(GameTime gt)
        {
            // Must run first, so the time and state read below are this frame's.
            base.Update(gt);

            float time = _time;

            // Hold value at start value if we're still playing out our delay
            if (_state == TweenState.DELAY)
                time = 0;

            // All three components use the same ease, time and duration, so they start and finish
            // together.
            switch (_ease)
            {
                case EaseType.EASE_IN:
                    _value.X = _tweenFunction.EaseIn(time, _start.X, _delta.X, _duration);
                    _value.Y = _tweenFunction.EaseIn(time, _start.Y, _delta.Y, _duration);
                    _value.Z = _tweenFunction.EaseIn(time, _start.Z, _delta.Z, _duration);
                    break;

                case EaseType.EASE_OUT:
                    _value.X = _tweenFunction.EaseOut(time, _start.X, _delta.X, _duration);
                    _value.Y = _tweenFunction.EaseOut(time, _start.Y, _delta.Y, _duration);
                    _value.Z = _tweenFunction.EaseOut(time, _start.Z, _delta.Z, _duration);
                    break;

                case EaseType.EASE_IN_OUT:
                    _value.X = _tweenFunction.EaseInOut(time, _start.X, _delta.X, _duration);
                    _value.Y = _tweenFunction.EaseInOut(time, _start.Y, _delta.Y, _duration);
                    _value.Z = _tweenFunction.EaseInOut(time, _start.Z, _delta.Z, _duration);
                    break;

                // Any ease type other than the three above uses EaseNone.
                default:
                    _value.X = _tweenFunction.EaseNone(time, _start.X, _delta.X, _duration);
                    _value.Y = _tweenFunction.EaseNone(time, _start.Y, _delta.Y, _duration);
                    _value.Z = _tweenFunction.EaseNone(time, _start.Z, _delta.Z, _duration);
                    break;
            }
        }

        public override void Start()
        {
            // Snaps Value back to the start before the base class starts timing, so a restarted
            // tween doesn't jump from its old value.
            Reset();

            base.Start();
        }

        public override void Reset()
        {
            base.Reset();

            // Reset restores Value as well as the base timing state.
            _value = _start;
        }
    }
}
