/*
 * Tweens a 2D vector by easing X and Y separately from a start value toward an end value. The base
 * Tween advances _time and _state, and Update then feeds each component into the ease function
 * picked by _ease, along with its start, its change and the duration. The change is kept in
 * _delta, which both setters recompute, so editing either end mid-tween takes effect on the next
 * Update. Start and Reset put Value back at the start.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.Utils.Tweening
{
    public class TweenVector2 : Tween
    {
        #region Variables
        // Start & end values
        private Vector2 _start;
        private Vector2 _end;

        // Delta, difference between start & end
        private Vector2 _delta;

        // Tweened value
        private Vector2 _value;
        #endregion

        #region Properties
        /// <summary>
        /// Changes only inside Update, Reset or Start; setting StartValue or EndValue leaves it
        /// unchanged until then.
        /// </summary>
        public Vector2 Value { get { return _value; } }
        public Vector2 StartValue
        {
            get { return _start; }
            set
            {
                _start = value;
                _delta = _end - _start;
            }
        }
        public Vector2 EndValue
        {
            get { return _end; }
            set
            {
                _end = value;
                _delta = _end - _start;
            }
        }
        #endregion

        public TweenVector2(Vector2 start, Vector2 end, float duration, float delay, bool yoyo,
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

            switch (_ease)
            {
                case EaseType.EASE_IN:
                    _value.X = _tweenFunction.EaseIn(time, _start.X, _delta.X, _duration);
                    _value.Y = _tweenFunction.EaseIn(time, _start.Y, _delta.Y, _duration);
                    break;

                case EaseType.EASE_OUT:
                    _value.X = _tweenFunction.EaseOut(time, _start.X, _delta.X, _duration);
                    _value.Y = _tweenFunction.EaseOut(time, _start.Y, _delta.Y, _duration);
                    break;

                case EaseType.EASE_IN_OUT:
                    _value.X = _tweenFunction.EaseInOut(time, _start.X, _delta.X, _duration);
                    _value.Y = _tweenFunction.EaseInOut(time, _start.Y, _delta.Y, _duration);
                    break;

                // Any ease type other than the three above uses EaseNone.
                default:
                    _value.X = _tweenFunction.EaseNone(time, _start.X, _delta.X, _duration);
                    _value.Y = _tweenFunction.EaseNone(time, _start.Y, _delta.Y, _duration);
                    break;
            }
        }

        public override void Start()
        {
            // Snaps Value back to the start before the base class starts timing, so a restart
            // never shows the last tweened value.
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
