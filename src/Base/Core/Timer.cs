/*
 * Measures a span on a Timing's clock. The start comes from Timing.Now when the timer is built or
 * restarted, and only the end is stored, so Duration is derived from both.
 */
namespace Base.Core
{
    public class Timer
    {
        public Timing Timing { get; private set; }
        public TimeUnit StartTime { get; private set; }
        public TimeUnit EndTime { get; set; }
        public TimeUnit Duration
        {
            get => EndTime - StartTime;
            set => EndTime = StartTime + value;
        }

        /// <summary>
        /// A zero duration counts as complete (1). Otherwise Ratio01 places Timing.Now relative to
        /// StartTime and the end of Duration.
        /// </summary>
        public float Ratio => Duration == TimeUnit.Zero ? 1 : Duration.Ratio01(StartTime, Timing.Now);

        public bool IsElapsed => Timing.Now >= EndTime;

        public void Restart()
        {
            // Duration is read before StartTime moves because it is computed from EndTime. The
            // window then shifts to now and keeps its length.
            var duration = Duration;
            StartTime = Timing.Now;
            Duration = duration;
        }

        public Timer(Timing timing, TimeUnit duration)
        {
            Timing = timing;
            StartTime = Timing.Now;
            Duration = duration;
        }
    }
}
