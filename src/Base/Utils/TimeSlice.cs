/*
 * Reports whether a fixed time budget has passed since construction or the last Restart.
 */
using System;
using System.Diagnostics;

namespace Base.Utils {
    public class TimeSlice {
        private TimeSpan _timeSlice;
        private Stopwatch _stopwatch = Stopwatch.StartNew();

        public TimeSlice(float sliceSeconds) {
            // TimeSpan ticks are 100 ns, so one second is 10e6 (1e7) ticks; e.g. 0.5 s gives
            // 5,000,000 ticks.
            _timeSlice = new TimeSpan((long) (sliceSeconds * 10e6));
        }
        
        public bool IsElapsed => _stopwatch.Elapsed > _timeSlice; 

        public void Restart() {
            _stopwatch.Restart();
        }
    }
}
