/*
 * Animates a single float between a start and an end value. Each Update lets the base advance time
 * and state, then recomputes Value from the chosen curve and ease direction. Delta is cached, and
 * the StartValue and EndValue setters keep it in step.
 */
namespace Blocks.Utils.Tweening
{
    public class TweenFloat : Tween
    {
        private float _start;
        private float _end;
        private float _delta;
        private float _value;

        public float Value
        {
            get { return _value; }
        }

        public float StartValue
        {
            get { return _start; }
            set
            {
                _start = value;
                _delta = _end - _start;
            }
        }

        public float EndValue
        {
            get { return _end; }
            set
            {
                _end = value;
                _delta = _end - _start;
            }
        }

        public TweenFloat(float start, float end, float duration, float delay, bool yoyo, TweenType type, EaseType ease)
            : base(duration, delay, yoyo, type, ease)
        {
            _start = start;
            _end = end;
            _delta = end - start;
            _value = start;
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gt)
        {
            base.Update(gt);

            float t = _time;
            // While delaying, _time counts elapsed delay rather than tween time, so the curve is
            // held at time 0 to show the start value.
            if (_state == TweenState.DELAY)
            {
                t = 0;
            }

            switch (_ease)
            {
                case EaseType.EASE_IN:
                    _value = _tweenFunction.EaseIn(t, _start, _delta, _duration);
                    break;
                case EaseType.EASE_OUT:
                    _value = _tweenFunction.EaseOut(t, _start, _delta, _duration);
                    break;
                case EaseType.EASE_IN_OUT:
                    _value = _tweenFunction.EaseInOut(t, _start, _delta, _duration);
                    break;
                default:
                    // Any ease value other than the three named ones uses the linear form.
                    _value = _tweenFunction.EaseNone(t, _start, _delta, _duration);
                    break;
            }
        }

        public override void Start()
        {
            // Reset runs first so Value snaps back to the start value before the base picks
            // TWEENING or DELAY.
            Reset();
            base.Start();
        }
        
        public override void StartBackwards()
        {
            // Value jumps to the end value at once, before the next Update evaluates the curve
            // counting down from duration.
            _value = _end;
            base.StartBackwards();
        }

        public override void Reset()
        {
            base.Reset();
            _value = _start;
        }
    }
}
