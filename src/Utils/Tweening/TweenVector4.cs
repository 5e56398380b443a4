using Microsoft.Xna.Framework;

namespace Blocks.Utils.Tweening
{
    /// <summary>
    ///     TweenVector4
    ///     Tweening a Vector4 from START to END over time
    /// </summary>
    public class TweenVector4 : Tween
    {
        /// <summary>
        ///     The current tweened value
        /// </summary>
        private Vector4 _value;

        /// <summary>
        ///     The change in value over time
        /// </summary>
        private Vector4 _delta, _start, _end;

        #region Accessor Methods

        /// <summary>
        ///     The current tweened value
        /// </summary>
        public Vector4 Value
        {
            get { return _value; }
        }

        /// <summary>
        ///     The starting value
        /// </summary>
        public Vector4 StartValue
        {
            get { return _start; }
            set
            {
                _start = value;
                // Recomputed on every set so Update always eases from the current start across the
                // full span to the end; setting start alone keeps the old end.
                _delta = _end - _start;
            }
        }

        /// <summary>
        ///     The ending value
        /// </summary>        
        public Vector4 EndValue
        {
            get { return _end; }
            set
            {
                _end = value;
                // Same rule as StartValue: changing the end re-derives the delta from the current
                // start, e.g. start 0 and end 10 give delta 10.
                _delta = _end - _start;
            }
        }

        #endregion

        /// <summary>
        ///     Creates a new tween from START to END over DURATION seconds, with TYPE and an easing function
        /// </summary>
        public TweenVector4(Vector4 start, Vector4 end, float duration, float delay, bool yoyo, TweenType type, EaseType ease) :
            base(duration, delay, yoyo, type, ease)
        {
            // Value begins at start, so reading Value before the first Update returns the start
            // rather than a zero vector.
            _start = start;
            _end = end;
            _delta = end - start;
            _value = start;
        }

        /// <summary>
        ///     Updates the tween
        /// </summary>
        public override void Update(GameTime gt)
        {
            base.Update(gt);

            // _time and _state come from base.Update, so the base call must run first or the value
            // would lag one frame.
            float t = _time;
            // While still in the delay phase the value is held at the start (t = 0) instead of
            // easing with elapsed delay time.
            if (_state == TweenState.DELAY)
                t = 0;

            // Each of the four components is eased on its own with the same t and duration, so for
            // a linear ease with t halfway through, start (0,0,0,0) and end (2,4,6,8) give
            // (1,2,3,4).
            switch (_ease)
            {
                case EaseType.EASE_IN: 
                    _value.X = _tweenFunction.EaseIn(t, _start.X, _delta.X, _duration); 
                    _value.Y = _tweenFunction.EaseIn(t, _start.Y, _delta.Y, _duration); 
                    _value.Z = _tweenFunction.EaseIn(t, _start.Z, _delta.Z, _duration); 
                    _value.W = _tweenFunction.EaseIn(t, _start.W, _delta.W, _duration); 
                break;
                case EaseType.EASE_OUT: 
                    _value.X = _tweenFunction.EaseOut(t, _start.X, _delta.X, _duration);
                    _value.Y = _tweenFunction.EaseOut(t, _start.Y, _delta.Y, _duration);
                    _value.Z = _tweenFunction.EaseOut(t, _start.Z, _delta.Z, _duration);
                    _value.W = _tweenFunction.EaseOut(t, _start.W, _delta.W, _duration);
                break;
                case EaseType.EASE_IN_OUT:                          
                    _value.X = _tweenFunction.EaseInOut(t, _start.X, _delta.X, _duration); 
                    _value.Y = _tweenFunction.EaseInOut(t, _start.Y, _delta.Y, _duration);
                    _value.Z = _tweenFunction.EaseInOut(t, _start.Z, _delta.Z, _duration);
                    _value.W = _tweenFunction.EaseInOut(t, _start.W, _delta.W, _duration);
                break;
                default: 
                    // Any ease type other than the three named ones falls back to EaseNone.
                    _value.X = _tweenFunction.EaseNone(t, _start.X, _delta.X, _duration); 
                    _value.Y = _tweenFunction.EaseNone(t, _start.Y, _delta.Y, _duration);
                    _value.Z = _tweenFunction.EaseNone(t, _start.Z, _delta.Z, _duration);
                    _value.W = _tweenFunction.EaseNone(t, _start.W, _delta.W, _duration);
                break;
            }
        }

        /// <summary>
        ///     Starts or Resets the tween
        /// </summary>
        public override void Start()
        {
            // Reset runs before base.Start so Value already shows the start when the tween begins.
            Reset();
            base.Start();
        }

        /// <summary>
        ///      Resets the tween
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // Only the current value is rewound; start, end and delta are kept.
            _value = _start;
        }
    }
}
