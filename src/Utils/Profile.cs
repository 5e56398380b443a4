/*
 * Times repeated runs of a section of code: each Start and Stop pair measures one interval. That
 * interval updates the running minimum, maximum and average, and joins a fixed 200-entry history
 * used for graphing. Reset clears all of it, and an optional auto reset does the same after a set
 * number of samples.
 */
using System.Collections.Generic;
using System.Diagnostics;


namespace Blocks.Utils
{
    /// <summary>
    /// Records timing samples for a named section of code.
    /// </summary>
    public class Profile
    {
        private const int MAX_TIMES_COUNT = 200;
        private const int DEFAULT_AUTO_RESET_FRAMES = 500;

        #region Member Variables
        private string _name;

        private Stopwatch _stopwatch;

        private double _totalMS;
        private double _minMS;
        private double _maxMS;
        private double _avgMS;
        private List<double> _timeList;
        private long _totalUpdates;

        private int _autoResetFrames;
        private bool _autoReset;
        #endregion


        #region Properties
        public bool AutoReset { get { return _autoReset; } set { _autoReset = value; } }
        public int AutoResetFrames { get { return _autoResetFrames; } set { _autoResetFrames = value; } }
        public string Name { get { return _name; } }

        public double MinimumMS { get { return _minMS; } }
        public double MaximumMS { get { return _maxMS; } }

        public double AverageMS { get { return _avgMS; } }

        public List<double> TimeList { get { return _timeList; } }
        #endregion


        public Profile(string name)
        {
            _name = name;

            _stopwatch = new Stopwatch();
            _timeList = new List<double>(MAX_TIMES_COUNT);

            _autoReset = false;
            _autoResetFrames = DEFAULT_AUTO_RESET_FRAMES;

            Reset();
        }

        public void Reset()
        {
            _stopwatch.Reset();
            _timeList.Clear();
            // The history is prefilled with zeros so it always holds exactly 200 entries, with the
            // newest last.
            for (int i = 0; i < MAX_TIMES_COUNT; i++)
                _timeList.Add(0.0);

            _totalMS = 0.0;
            _maxMS = 0.0;
            // Starts high so that the first sample always becomes the minimum.
            _minMS = float.MaxValue;
            _avgMS = 0.0;
            _totalUpdates = 0L;
        }


        public void Start()
        {
            _stopwatch.Start();
        }

        public void Stop()
        {
            _stopwatch.Stop();

            double elapsed = _stopwatch.Elapsed.TotalMilliseconds;

            _totalMS += elapsed;
            if(elapsed < _minMS) _minMS = elapsed;
            if(elapsed > _maxMS) _maxMS = elapsed;

            //Keep the time list at a fixed size
            if (_timeList.Count >= MAX_TIMES_COUNT)
                _timeList.RemoveAt(0);
            _timeList.Add(elapsed);
                
            // The average covers every sample since the last reset, not just the 200 kept in the
            // history.
            _totalUpdates++;
            if (_totalUpdates <= 0)
                _avgMS = 0.0;
            else
                _avgMS = _totalMS / _totalUpdates;

            // Resetting the stopwatch makes the next Start time a fresh interval instead of adding
            // to this one.
            _stopwatch.Reset();


            // With the default 500 frames, the 501st Stop triggers the reset, which also zeroes
            // the history.
            if (_autoReset && _totalUpdates > _autoResetFrames) Reset();
        }
    }
}
