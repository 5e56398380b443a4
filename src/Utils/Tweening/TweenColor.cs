#region usings
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Blocks.Utils.Tweening
{
    /// <summary>
    /// Summary description for TweenColor.
    /// </summary>
    class TweenColor : Tween
    {
        #region fields 
        private Color _start;
        private Color _end;
        private Color _delta;
        private Color _value;
        #endregion

        /// <summary>
        /// Gets the Current Value
        /// </summary>
        public Color Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Gets/Sets the start value
        /// </summary>
        public Color StartValue
        {
            get { return _start; }
            set 
            {
                _start = value;
                // The byte cast wraps negative differences, so the delta only tells whether a
                // channel changes; Update eases by the signed difference of the ends.
                _delta.R = (byte)(_end.R - _start.R);
                _delta.G = (byte)(_end.G - _start.G);
                _delta.B = (byte)(_end.B - _start.B);
                _delta.A = (byte)(_end.A - _start.A);
            }
        }

        /// <summary>
        /// Gets/Sets the end value
        /// </summary>
        public Color EndValue
        {
            get { return _end; }
            set 
            {
                _end = value;
                _delta.R = (byte)(_end.R - _start.R);
                _delta.G = (byte)(_end.G - _start.G);
                _delta.B = (byte)(_end.B - _start.B);
                _delta.A = (byte)(_end.A - _start.A);
            }
        }

        /// <summary>
        /// Creates an instance of a TweenColor class.
        /// </summary>
        /// <param name="start">Start value.</param>
        /// <param name="end">End value.</param>
        /// <param name="duration">Duration.</param>
        /// <param name="delay">Delay.</param>
        /// <param name="yoyo">Yoyo?</param>
        /// <param name="type">Type.</param>
        /// <param name="ease">Ease type.</param>
        public TweenColor(Color start, Color end, float duration, float delay = 0.0f, bool yoyo = false, TweenType type = TweenType.LINEAR, EaseType ease = EaseType.NONE)
            : base(duration, delay, yoyo, type, ease)
        {
            // Fields are set directly here rather than through the properties, so the delta is
            // computed once, after both ends are known.
            _start = start;
            _end = end;
            _delta.R = (byte)(_end.R - _start.R);
            _delta.G = (byte)(_end.G - _start.G);
            _delta.B = (byte)(_end.B - _start.B);
            _delta.A = (byte)(_end.A - _start.A);
            _value = start;
        }

        /// <summary>
        /// Updates the tween.
        /// </summary>
        /// <param name="gt">Gametime.</param>
        public override void Update(GameTime gt)
        {
            // update base
            base.Update(gt);

            // if true tween is delaying use 0 for time so as not to mess with incremental lerping
            float time = _time;
            // While the delay runs, the value is held at the start colour.
            if (_state == TweenState.DELAY)
                time = 0;

            // update value based on ease type
            switch (_ease)
            {
                case EaseType.EASE_IN:
                    // A channel that does not change skips the ease call and keeps its exact start
                    // byte, avoiding rounding drift.
                    _value.R = (_delta.R == 0 ? _start.R : (byte)_tweenFunction.EaseIn(time, _start.R, _end.R - _start.R, _duration));
                    _value.G = (_delta.G == 0 ? _start.G : (byte)_tweenFunction.EaseIn(time, _start.G, _end.G - _start.G, _duration));
                    _value.B = (_delta.B == 0 ? _start.B : (byte)_tweenFunction.EaseIn(time, _start.B, _end.B - _start.B, _duration));
                    _value.A = (_delta.A == 0 ? _start.A : (byte)_tweenFunction.EaseIn(time, _start.A, _end.A - _start.A, _duration));
                    break;
                case EaseType.EASE_OUT:
                    _value.R = (_delta.R == 0 ? _start.R : (byte)_tweenFunction.EaseOut(time, _start.R, _end.R - _start.R, _duration));
                    _value.G = (_delta.G == 0 ? _start.G : (byte)_tweenFunction.EaseOut(time, _start.G, _end.G - _start.G, _duration));
                    _value.B = (_delta.B == 0 ? _start.B : (byte)_tweenFunction.EaseOut(time, _start.B, _end.B - _start.B, _duration));
                    _value.A = (_delta.A == 0 ? _start.A : (byte)_tweenFunction.EaseOut(time, _start.A, _end.A - _start.A, _duration));
                    break;
                case EaseType.EASE_IN_OUT:
                    _value.R = (_delta.R == 0 ? _start.R : (byte)_tweenFunction.EaseInOut(time, _start.R, _end.R - _start.R, _duration));
                    _value.G = (_delta.G == 0 ? _start.G : (byte)_tweenFunction.EaseInOut(time, _start.G, _end.G - _start.G, _duration));
                    _value.B = (_delta.B == 0 ? _start.B : (byte)_tweenFunction.EaseInOut(time, _start.B, _end.B - _start.B, _duration));
                    _value.A = (_delta.A == 0 ? _start.A : (byte)_tweenFunction.EaseInOut(time, _start.A, _end.A - _start.A, _duration));
                    break;
                default:
                    _value.R = (_delta.R == 0 ? _start.R : (byte)_tweenFunction.EaseNone(time, _start.R, _end.R - _start.R, _duration));
                    _value.G = (_delta.G == 0 ? _start.G : (byte)_tweenFunction.EaseNone(time, _start.G, _end.G - _start.G, _duration));
                    _value.B = (_delta.B == 0 ? _start.B : (byte)_tweenFunction.EaseNone(time, _start.B, _end.B - _start.B, _duration));
                    _value.A = (_delta.A == 0 ? _start.A : (byte)_tweenFunction.EaseNone(time, _start.A, _end.A - _start.A, _duration));
                    break;
            }
        }

        /// <summary>
        /// Starts the tween.
        /// </summary>
        public override void Start()
        {
            // Reset runs before base.Start, so Value shows the start colour from the first frame.
            Reset();
            base.Start();
        }

        /// <summary>
        /// Resets the tween.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _value = _start;
        }
    }
}
