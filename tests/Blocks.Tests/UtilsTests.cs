/*
 * Tweens are advanced with GameTime steps of a chosen length. The tests check that a delay's
 * surplus carries into the tween, that callbacks fire once and are then removed, that colours
 * interpolate channel by channel, that yoyo and pause behave, and that every easing curve hits its
 * endpoints. Utility tests then check RandomDeck's repeat order, the fixed-width time format and
 * Round5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Blocks.Utils;
using Blocks.Utils.Tweening;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Blocks.Tests
{
    public class TweenTests
    {
        static GameTime Step(double seconds)
        {
            // Only the elapsed time matters here; total time stays zero.
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }

        [Fact]
        public void DelayCarriesOverIntoTheTweenAndEndsAtTheEndValue()
        {
            // The tween runs from 10 to 30 over 1 s after a 0.5 s delay.
            TweenFloat t = new TweenFloat(10, 30, 1.0f, 0.5f, false, TweenType.LINEAR, EaseType.NONE);
            t.Start();
            Assert.Equal(TweenState.DELAY, t.State);
            t.Update(Step(0.6));
            Assert.Equal(TweenState.TWEENING, t.State);
            // Of the 0.6 s step, 0.5 s covers the delay and 0.1 s carries over: 10 + 20 × 0.1 =
            // 12.
            Assert.Equal(12, t.Value, 3);
            t.Update(Step(0.4));
            // Elapsed time is now 0.5 s: 10 + 20 × 0.5 = 20.
            Assert.Equal(20, t.Value, 3);
            t.Update(Step(0.7));
            // The 0.7 s step overshoots the end, and the value clamps to 30.
            Assert.Equal(TweenState.ENDED, t.State);
            Assert.Equal(30, t.Value, 3);
        }

        [Fact]
        public void CallbacksFireOnceAtTheEndAndAreCleared()
        {
            TweenFloat t = new TweenFloat(0, 1, 0.5f, 0, false, TweenType.QUADRATIC, EaseType.EASE_IN_OUT);
            int calls = 0;
            t.AddCallback(delegate { calls++; });
            t.Start();
            t.Update(Step(0.3));
            Assert.Equal(0, calls);
            t.Update(Step(0.3));
            t.Start();
            t.Update(Step(0.6));
            // Two runs have completed, yet calls is 1: the callback was removed after its first
            // firing.
            Assert.Equal(1, calls);

            // A callback may add the callback for the next run.
            t.AddCallback(delegate { calls++; t.AddCallback(delegate { calls += 10; }); });
            t.Start();
            t.Update(Step(0.6));
            // The first firing adds a +10 callback, which fires on the next run: 2 + 10 = 12.
            Assert.Equal(2, calls);
            t.Start();
            t.Update(Step(0.6));
            Assert.Equal(12, calls);
        }

        [Fact]
        public void AColourFallsToALowerEndChannel()
        {
            TweenColor t = new TweenColor(new Color(200, 100, 0, 255), new Color(100, 100, 250, 0), 1.0f);
            t.Start();
            t.Update(Step(0.5));
            // At the halfway point red goes 200 to 150 and blue 0 to 125, while alpha's 127.5
            // lands on 127.
            Assert.Equal(new Color(150, 100, 125, 127), t.Value);
            t.Update(Step(0.6));
            Assert.Equal(new Color(100, 100, 250, 0), t.Value);
        }

        [Fact]
        public void YoyoRunsBackAndPauseHoldsTime()
        {
            TweenFloat t = new TweenFloat(0, 10, 1.0f, 0, true, TweenType.LINEAR, EaseType.NONE);
            t.Start();
            // 1.1 s passes the 1 s forward leg, so the yoyo turns back.
            t.Update(Step(1.1));
            Assert.Equal(TweenState.TWEENING_BACK, t.State);
            t.Update(Step(0.25));
            // 10 − 10 × 0.25 = 7.5, so the return leg counts only the 0.25 s step, not the 0.1 s
            // overshoot.
            Assert.Equal(7.5f, t.Value, 3);
            t.Pause();
            // The paused 0.5 s step is ignored.
            t.Update(Step(0.5));
            Assert.Equal(7.5f, t.Value, 3);
            t.Resume();
            t.Update(Step(0.25));
            // Total return time is now 0.5 s, giving 5.
            Assert.Equal(5f, t.Value, 3);
        }

        [Theory]
        [InlineData(TweenType.BACK)]
        [InlineData(TweenType.BOUNCE)]
        [InlineData(TweenType.CIRCULAR)]
        [InlineData(TweenType.CUBIC)]
        [InlineData(TweenType.ELASTIC)]
        [InlineData(TweenType.EXPONENTIAL)]
        [InlineData(TweenType.QUARTIC)]
        [InlineData(TweenType.QUINTIC)]
        [InlineData(TweenType.SINUSOIDAL)]
        public void EveryEasingStartsAtTheStartAndEndsAtTheEnd(TweenType type)
        {
            foreach (EaseType ease in new[] { EaseType.EASE_IN, EaseType.EASE_OUT, EaseType.EASE_IN_OUT })
            {
                TweenFloat t = new TweenFloat(2, 6, 1.0f, 0, false, type, ease);
                t.Start();
                // A zero-length step evaluates the curve at its start.
                t.Update(Step(0));
                Assert.Equal(2, t.Value, 2);
                t.Update(Step(1.0));
                Assert.Equal(6, t.Value, 2);
            }
        }
    }

    public class UtilitiesTests
    {
        [Fact]
        public void RandomDeckDealsEveryValueOnceThenRepeatsTheSameOrder()
        {
            // Bounds of 1 to 5 with seed 42 give five values per deck. The first five draws are a
            // permutation of those values, and the next five repeat it.
            RandomDeck deck = new RandomDeck(5, 1, 42);
            List<int> first = Enumerable.Range(0, 5).Select(i => deck.Next()).ToList();
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, first.OrderBy(i => i));
            Assert.Equal(first, Enumerable.Range(0, 5).Select(i => deck.Next()));
            // The same bounds passed in reverse order, with the same seed, give the same sequence.
            RandomDeck same = new RandomDeck(1, 5, 42);
            Assert.Equal(first, Enumerable.Range(0, 5).Select(i => same.Next()));
        }

        [Fact]
        public void SecondsAreWrittenAsTruncatedMinutesSecondsCentiseconds()
        {
            // 75.678 s is 1 min 15.678 s, and the centiseconds are truncated to 67. 6000 s is
            // expected as 99:00:00. A builder that is not in the 00:00:00 form comes back
            // unchanged.
            Assert.Equal("01:15:67", Utilities.SecondsToString(new StringBuilder("00:00:00"), 75.678f).ToString());
            Assert.Equal("99:00:00", Utilities.SecondsToString(new StringBuilder("00:00:00"), 6000.0f).ToString());
            Assert.Equal("short", Utilities.SecondsToString(new StringBuilder("short"), 5.0f).ToString());
        }

        [Fact]
        public void Round5UsesBankersRounding()
        {
            // 12.5 / 5 = 2.5 rounds to the even 2, giving 10; 17.5 / 5 = 3.5 rounds to 4, giving
            // 20; −14 / 5 = −2.8 rounds to −3, giving −15.
            Assert.Equal(10f, Utilities.Round5(12.5f));
            Assert.Equal(20f, Utilities.Round5(17.5f));
            Assert.Equal(-15f, Utilities.Round5(-14f));
        }
    }
}
