/*
 * Drives a time value through a small state machine and supplies easing curves that map that time
 * to an interpolated value. The constructor picks one curve family from TweenType, and a subclass
 * reads _time, _tweenFunction and _ease after Update to compute its value. Update advances _time
 * by the frame's elapsed seconds in the running states and moves from a delay into tweening. At
 * either end it reverses (yoyo) or stops, then fires and clears the registered callbacks. Start,
 * StartBackwards, Finish, Reset, Pause and Resume set the state and time directly.
 */
using System;
using System.Collections.Generic;

namespace Blocks.Utils.Tweening
{
    public abstract class Tween
    {
        #region Easing Function Classes
        /// <summary>
        /// Curves take elapsed time, start value, total change and duration. They return about
        /// startValue at time 0 and startValue + delta at time duration; between those, the shape
        /// depends on the family and the ease direction.
        /// </summary>
        protected abstract class TweenFunction
        {
            public abstract float EaseIn(float currentTime, float startValue, float delta, float duration);

            public abstract float EaseOut(float currentTime, float startValue, float delta, float duration);

            public abstract float EaseInOut(float currentTime, float startValue, float delta, float duration);

            public virtual float EaseNone(float currentTime, float startValue, float delta, float duration)
            {
                // Plain linear interpolation: time 1.5 of 3, with start 10 and delta 20, gives 20
                // * 1.5 / 3 + 10 = 20.
                return delta * currentTime / duration + startValue;
            }
        }

        private class TweenBack : TweenFunction
        {
            /// <summary>
            /// S sets how far the back curves pull past their end points. It is public, static and
            /// writable, so a change affects every back curve; each method copies it into S0 so the
            /// in-out scaling does not alter the shared value.
            /// </summary>
            public static float S = 1.70158f;

            public override float EaseIn(float currentTime, float startValue, float delta, float duration)
            {
                float S0 = S;
                // The compound assignments inside these expressions first turn currentTime into a
                // fraction of the duration; the float parameter is a local copy, so the caller's
                // time is unaffected.
                return delta * (currentTime /= duration) * currentTime * ((S0 + 1) * currentTime - S0) + startValue;
            }

            public override float EaseOut(float currentTime, float startValue, float delta, float duration)
            {
                float S0 = S;
                return delta * ((currentTime = currentTime / duration - 1) * currentTime * ((S0 + 1) * currentTime + S0) + 1) + startValue;
            }

            public override float EaseInOut(float currentTime, float startValue, float delta, float duration)
            {
                float S0 = S;
                // The in-out form measures time in half-durations: below 1 it computes the first
                // half, otherwise it subtracts 2 so the second half is computed relative to the
                // end.
                if ((currentTime /= duration / 2) < 1) return delta / 2f * (currentTime * currentTime * (((S0 *= (1.525f)) + 1) * currentTime - S0)) + startValue;
                return delta / 2f * ((currentTime -= 2) * currentTime * (((S0 *= (1.525f)) + 1) * currentTime + S0) + 2) + startValue;
            }
        }


        private class TweenBounce : TweenFunction
        {
            public override float EaseIn(float currentTime, float startValue, float delta, float duration)
            {
                // EaseIn is the bounce-out curve run backwards in time and flipped: at time 0 it
                // evaluates EaseOut at the full duration, giving delta - delta + startValue =
                // startValue.
                return delta - EaseOut(duration - currentTime, 0f, delta, duration) + startValue;
            }

            public override float EaseOut(float currentTime, float startValue, float delta, float duration)
            {
                // The normalized time is split into four segments, each a parabola scaled by
                // 7.5625; at time 0.2 of 1 the first branch gives 7.5625 * 0.04 = 0.3025 of delta.
                if ((currentTime /= duration) < (1 / 2.75f))
                {
                    return delta * (7.5625f * currentTime * currentTime) + startValue;
                }
                else if (currentTime < (2 / 2.75))
                {
                    return delta * (7.5625f * (currentTime -= (1.5f / 2.75f)) * currentTime + .75f) + startValue;
                }
                else if (currentTime < (2.5 / 2.75))
                {
                    return delta * (7.5625f * (currentTime -= (2.25f / 2.75f)) * currentTime + .9375f) + startValue;
                }
                else
                {
                    return delta * (7.5625f * (currentTime -= (2.625f / 2.75f)) * currentTime + .984375f) + startValue;
                }
            }

            public override float EaseInOut(float currentTime, float startValue, float delta, float duration)
            {
                // Each half runs the in or out curve at double speed, scaled by one half, with the
                // second half raised by delta / 2.
                if (currentTime < duration / 2f) return EaseIn(currentTime * 2f, 0f, delta, duration) * .5f + startValue;
                return EaseOut(currentTime * 2 - duration, 0f, delta, duration) * .5f + delta * .5f + startValue;
            }
        }

        private class TweenCircular : TweenFunction
        {
            public override float EaseIn(float currentTime, float startValue, float delta, float duration)
            {
                // Expects currentTime between 0 and duration, where the square root's argument, 1
                // minus the squared normalized time, stays non-negative.
                return -delta * ((float)(Math.Sqrt(1 - (currentTime /= duration) * currentTime)) - 1) + startValue;
            }

            public override float EaseOut(float currentTime, float startValue, float delta, float duration)
            {
                return delta * (float)(Math.Sqrt(1 - (currentTime = currentTime / duration - 1) * currentTime)) + startValue;
            }

            public override float EaseInOut(float currentTime, float startValue, float delta, float duration)
            {
                if ((currentTime /= duration / 2f) < 1) return -delta / 2f * ((float)(Math.Sqrt(1 - currentTime * currentTime)) - 1) + startValue;
                return delta / 2f * ((float)(Math.Sqrt(1 - (currentTime -= 2) * currentTime)) + 1) + startValue;
            }
        }

        private class TweenCubic : TweenFunction
        {
            public override float EaseIn(float currentTime, float startValue, float delta, float duration)
            {
                return delta * (currentTime /= duration) * currentTime * currentTime + startValue;
            }

            public override float EaseOut(float currentTime, float startValue, float delta, float duration)
            {
                return delta * ((currentTime = currentTime / duration - 1) * currentTime * currentTime + 1) + startValue;
            }

            public override float EaseInOut(float currentTime, float startValue, float delta, float duration)
            {
                if ((currentTime /= duration / 2f) < 1) return delta / 2f * currentTime * currentTime * currentTime + startValue;
                return delta / 2f * ((currentTime -= 2) * currentTime * currentTime + 2) + startValue;
            }
        }

        private class TweenElastic : TweenFunction
        {
            public override float EaseIn(float currentTime, float startValue, float delta, float duration)
            {
                // The end points are returned directly so they are exact; otherwise the decaying
                // sine would leave a small residue there.
                if (currentTime == 0) return startValue;
                if ((currentTime /= duration) == 1) return startValue + delta;
                // The period p and shift s are derived from the duration rather than the
                // normalized time, which is why the sine argument multiplies currentTime by
                // duration again.
                float p = duration * .3f;
                float s = p / 4f;
                return -(delta * (float)(Math.Pow(2, 10 * (currentTime -= 1)) * Math.Sin((currentTime * duration - s) * (2 * Math.PI) / p))) + startValue;
            }

            public override float EaseOut(float currentTime, float startValue, float delta, float duration)
            {
                if (currentTime == 0) return startValue;
                if ((currentTime /= duration) == 1) return startValue + delta;
                float p = duration * .3f;
                float s = p / 4f;
                return delta * (float)(Math.Pow(2, -10 * currentTime) * Math.Sin((currentTime * duration - s) * (2 * Math.PI) / p)) + delta + startValue;
            }

            public override float EaseInOut(float currentTime, float startValue, float delta, float duration)
            {
                if (currentTime == 0) return startValue;
                if ((currentTime /= duration / 2f) == 2) return startValue + delta;
                float p = duration * .45f;
                float s = p / 4f;
                if (currentTime < 1) return -.5f * (delta * (float)(Math.Pow(2, 10 * (currentTime -= 1)) * Math.Sin((currentTime * duration - s) * (2 * Math.PI) / p))) + startValue;
                return delta * (float)(Math.Pow(2, -10 * (currentTime -= 1)) * Math.Sin((currentTime * duration - s) * (2 * Math.PI) / p)) * .5f + delta + startValue;
            }
        }

        private class TweenExponential : TweenFunction
        {
            public override float EaseIn(float currentTime, float startValue, float delta, float duration)
            {
                // Without this guard, 2 to the power -10 at time 0 would give about 0.001 of delta
                // rather than exactly startValue; EaseOut guards its end for the same reason.
                if (currentTime == 0) return startValue;
                else return delta * (float)(Math.Pow(2, 10 * ((currentTime / duration) - 1))) + startValue;
            }

            public override float EaseOut(float currentTime, float startValue, float delta, float duration)
            {
                if (currentTime == duration) return startValue + delta;
                else return delta * (float)(-Math.Pow(2, -10 * currentTime / duration) + 1) + startValue;
            }

            public override float EaseInOut(float currentTime, float startValue, float delta, float duration)
            {
                if (currentTime == 0) return startValue;
                if (currentTime == duration) return startValue + delta;
                if ((currentTime /= duration / 2f) < 1) return delta / 2f * (float)(Math.Pow(2, 10 * (currentTime - 1))) + startValue;
                return delta / 2f * (float)(-Math.Pow(2, -10 * (currentTime -= 1)) + 2) + startValue;
            }
        }

        private class TweenLinear : TweenFunction
        {
            public override float EaseIn(float currentTime, float startValue, float delta, float duration)
            {
                // Linear ignores the ease direction: all three forms give the same straight line.
                return this.EaseNone(currentTime, startValue, delta, duration);
            }

            public override float EaseOut(float currentTime, float startValue, float delta, float duration)
            {
                return this.EaseNone(currentTime, startValue, delta, duration);
            }

            public override float EaseInOut(float currentTime, float startValue, float delta, float duration)
            {
                return this.EaseNone(currentTime, startValue, delta, duration);
            }
        }

        private class TweenQuadratic : TweenFunction
        {
            public override float EaseIn(float currentTime, float startValue, float delta, float duration)
            {
                // With time 1 of 2, start 0 and delta 10, the normalized time 0.5 gives 10 * 0.25
                // = 2.5 here, while EaseOut gives -10 * 0.5 * (0.5 - 2) = 7.5.
                return delta * (currentTime /= duration) * currentTime + startValue;
            }

            public override float EaseOut(float currentTime, float startValue, float delta, float duration)
            {
                return -delta * (currentTime /= duration) * (currentTime - 2) + startValue;
            }

            public override float EaseInOut(float currentTime, float startValue, float delta, float duration)
            {
                if ((currentTime /= duration / 2f) < 1) return delta / 2f * currentTime * currentTime + startValue;
                // The pre-decrement moves the half-duration count from the range 1 to 2 down to 0
                // to 1 before the mirrored parabola is applied.
                return -delta / 2f * (((--currentTime) * (currentTime - 2)) - 1) + startValue;
            }
        }

        private class TweenQuartic : TweenFunction
        {
            public override float EaseIn(float currentTime, float startValue, float delta, float duration)
            {
                return delta * (currentTime /= duration) * currentTime * currentTime * currentTime + startValue;
            }

            public override float EaseOut(float currentTime, float startValue, float delta, float duration)
            {
                return -delta * ((currentTime = currentTime / duration - 1) * currentTime * currentTime * currentTime - 1) + startValue;
            }

            public override float EaseInOut(float currentTime, float startValue, float delta, float duration)
            {
                if ((currentTime /= duration / 2f) < 1) return delta / 2f * currentTime * currentTime * currentTime * currentTime + startValue;
                return -delta / 2f * ((currentTime -= 2) * currentTime * currentTime * currentTime - 2) + startValue;
            }
        }

        private class TweenQuintic : TweenFunction
        {
            public override float EaseIn(float currentTime, float startValue, float delta, float duration)
            {
                return delta * (currentTime /= duration) * currentTime * currentTime * currentTime * currentTime + startValue;
            }

            public override float EaseOut(float currentTime, float startValue, float delta, float duration)
            {
                return delta * ((currentTime = currentTime / duration - 1) * currentTime * currentTime * currentTime * currentTime + 1) + startValue;
            }

            public override float EaseInOut(float currentTime, float startValue, float delta, float duration)
            {
                if ((currentTime /= duration / 2f) < 1) return delta / 2f * currentTime * currentTime * currentTime * currentTime * currentTime + startValue;
                return delta / 2f * ((currentTime -= 2) * currentTime * currentTime * currentTime * currentTime + 2) + startValue;
            }
        }

        private class TweenSinusoidal : TweenFunction
        {
            public override float EaseIn(float currentTime, float startValue, float delta, float duration)
            {
                // Cosine starts at 1, so subtracting delta times it and adding delta back gives
                // startValue at time 0 and startValue + delta at a quarter turn.
                return -delta * (float)Math.Cos(currentTime / duration * (Math.PI / 2d)) + delta + startValue;
            }

            public override float EaseOut(float currentTime, float startValue, float delta, float duration)
            {
                return delta * (float)Math.Sin(currentTime / duration * (Math.PI / 2)) + startValue;
            }

            public override float EaseInOut(float currentTime, float startValue, float delta, float duration)
            {
                // Half a cosine period spans the whole duration, so the value speeds up and then
                // slows down symmetrically.
                return -delta / 2f * ((float)Math.Cos(Math.PI * currentTime / duration) - 1) + startValue;
            }
        }
        #endregion

        /// <summary>
        /// Callbacks fire once at the next end transition and are then dropped, so they must be
        /// added again to fire on a later one.
        /// </summary>
        protected List<TransitionCallback> _callbacks;
        /// <summary>
        /// Seconds. In DELAY this counts the delay elapsed so far; in the other states it is the
        /// position within 0 to duration.
        /// </summary>
        protected float _time;
        protected float _duration;
        protected float _delay;
        protected bool _yoyo;
        protected TweenType _type;
        protected EaseType _ease;
        protected TweenState _state;
        protected TweenFunction _tweenFunction;

        public TweenState State
        {
            get
            {
                return _state;
            }
        }

        public float Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public float Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }

        public Tween(float duration, float delay, bool yoyo, TweenType type, EaseType ease)
        {
            _callbacks = new List<TransitionCallback>(10);
            _time = 0;
            _duration = duration;
            _delay = delay;
            _state = TweenState.PRE_START;
            _yoyo = yoyo;

            _type = type;
            _ease = ease;

            // An unrecognised TweenType falls back to the linear curve, as LINEAR itself does.
            switch (type)
            {
                case TweenType.BACK:
                    _tweenFunction = new TweenBack();
                    break;
                case TweenType.BOUNCE:
                    _tweenFunction = new TweenBounce();
                    break;
                case TweenType.CIRCULAR:
                    _tweenFunction = new TweenCircular();
                    break;
                case TweenType.CUBIC:
                    _tweenFunction = new TweenCubic();
                    break;
                case TweenType.ELASTIC:
                    _tweenFunction = new TweenElastic();
                    break;
                case TweenType.EXPONENTIAL:
                    _tweenFunction = new TweenExponential();
                    break;
                case TweenType.LINEAR:
                    _tweenFunction = new TweenLinear();
                    break;
                case TweenType.QUADRATIC:
                    _tweenFunction = new TweenQuadratic();
                    break;
                case TweenType.QUARTIC:
                    _tweenFunction = new TweenQuartic();
                    break;
                case TweenType.QUINTIC:
                    _tweenFunction = new TweenQuintic();
                    break;
                case TweenType.SINUSOIDAL:
                    _tweenFunction = new TweenSinusoidal();
                    break;
                default:
                    _tweenFunction = new TweenLinear();
                    break;
            }
        }

        public virtual void Update(Microsoft.Xna.Framework.GameTime gt)
        {
            switch (_state)
            {
                // Before Start the time is held at 0, and once ended it is held at duration, so a
                // subclass keeps showing the start or end value.
                case TweenState.PRE_START:
                    _time = 0;
                    break;
                case TweenState.PAUSED:
                    return;
                case TweenState.ENDED:
                    _time = _duration;
                    break;
                case TweenState.PAUSED_BACK:
                    return;
                case TweenState.TWEENING:
                    _time += (float)gt.ElapsedGameTime.TotalSeconds;
                    break;
                case TweenState.TWEENING_BACK:
                    _time -= (float)gt.ElapsedGameTime.TotalSeconds;
                    break;
                case TweenState.PAUSED_DELAY:
                    return;
                // Delay time carries over: with delay 0.5 and 0.52 accumulated, tweening starts at
                // time 0.02. The method returns here, so no end check happens on that frame.
                case TweenState.DELAY:
                    _time += (float)gt.ElapsedGameTime.TotalSeconds;
                    if (_time >= _delay)
                    {
                        _state = TweenState.TWEENING;
                        _time -= _delay;
                    }
                    return;
                default:
                    _time = 0;
                    break;
            }

            // Overshoot past duration is discarded: at time 1.03 of 1, yoyo restarts backwards
            // from exactly 1, otherwise Finish pins the time at 1. The ended state pins time at
            // duration, so it never passes this test again and its callbacks are not repeated.
            if (_time > _duration)
            {
                if (_yoyo)
                {
                    StartBackwards();
                }
                else
                {
                    Finish();
                }

                // The list is copied and cleared first, so a callback may add a callback for the
                // next run.
                TransitionCallback[] callbacks = _callbacks.ToArray();
                _callbacks.Clear();
                foreach (TransitionCallback cb in callbacks)
                {
                    cb();
                }
            }
            else if (_time < 0)
            {
                // Running back past 0 either starts the forward run again, including the delay
                // when one is set, or returns to the pre-start state.
                if (_yoyo)
                {
                   Start();
                }
                else
                {
                    Reset();
                }

                TransitionCallback[] callbacks = _callbacks.ToArray();
                _callbacks.Clear();
                foreach (TransitionCallback cb in callbacks)
                {
                    cb();
                }
            }
        }

        public void AddCallback(TransitionCallback callback)
        {
            _callbacks.Add(callback);
        }

        public void RemoveCallback(TransitionCallback callback)
        {
            // Only the first matching delegate is removed, so a callback added twice stays
            // registered once.
            if (_callbacks.Contains(callback))
            {
                _callbacks.Remove(callback);
            }
        }

        public void ClearCallbacks()
        {
            _callbacks.Clear();
        }

        public virtual void Start()
        {
            _time = 0;
            // A zero or negative delay skips the delay state entirely.
            if (_delay > 0)
            {
                _state = TweenState.DELAY;
            }
            else
            {
                _state = TweenState.TWEENING;
            }
        }

        public virtual void StartBackwards()
        {
            // A backwards run starts at duration and counts down towards 0.
            _time = _duration;
            _state = TweenState.TWEENING_BACK;
        }

        public virtual void Finish()
        {
            _state = TweenState.ENDED;
            _time = _duration;
        }

        public virtual void Reset()
        {
            _state = TweenState.PRE_START;
            _time = 0;
        }

        public void Pause()
        {
            // Only tweening, tweening-back and delaying states can pause; others are left
            // unchanged, and Resume returns each paused state to the one it came from.
            if (_state == TweenState.TWEENING)
            {
                _state = TweenState.PAUSED;
            }
            else if (_state == TweenState.TWEENING_BACK)
            {
                _state = TweenState.PAUSED_BACK;
            }
            else if (_state == TweenState.DELAY)
            {
                _state = TweenState.PAUSED_DELAY;
            }
        }

        public void Resume()
        {
            if (_state == TweenState.PAUSED)
            {
                _state = TweenState.TWEENING;
            }
            else if (_state == TweenState.PAUSED_BACK)
            {
                _state = TweenState.TWEENING_BACK;
            }
            else if (_state == TweenState.PAUSED_DELAY)
            {
                _state = TweenState.DELAY;
            }
        }
    }
}
