/*
 * Wraps a TimeSpan as the game's time value, with arithmetic, scaling, comparisons and implicit
 * conversion to and from float seconds. TimeSpan.MinValue marks Invalid and TimeSpan.MaxValue
 * marks Max, so Invalid compares below every other value; default(TimeUnit) is Zero. Scaling works
 * on the tick count through double and truncates back to whole ticks.
 */
using UnityEngine;

namespace Base.Core
{
  using Serialization.General;

  [SerializeType(Embedded = true)]
  public struct TimeUnit : System.IComparable<TimeUnit>, System.IEquatable<TimeUnit>
  {
    [SerializeMember]
    private readonly System.TimeSpan _time;

    public static TimeUnit Invalid = new TimeUnit(System.TimeSpan.MinValue);

    public static TimeUnit Max = new TimeUnit(System.TimeSpan.MaxValue);

    public static TimeUnit Zero;

    /// <summary>
    /// Only the exact MinValue counts as invalid; any other span, negative ones included, is valid.
    /// </summary>
    public bool IsValid => _time != TimeUnit.Invalid._time;

    /// <summary>
    /// Adds the span to default(DateTime), so Zero maps to DateTime.MinValue.
    /// </summary>
    public System.DateTime DateTime => ((System.DateTime) default) + _time;

    public System.TimeSpan TimeSpan => _time;

    private TimeUnit(System.TimeSpan time)
    {
      _time = time;
    }

    public static TimeUnit FromSeconds(float seconds)
    {
      return new TimeUnit(System.TimeSpan.FromSeconds(seconds));
    }

    public static TimeUnit FromSeconds(long seconds)
    {
      return new TimeUnit(System.TimeSpan.FromSeconds(seconds));
    }
    
    public static TimeUnit FromMinutes(float minutes)
    {
      return new TimeUnit(System.TimeSpan.FromMinutes(minutes));
    }

    public static TimeUnit FromHours(float hours)
    {
      return new TimeUnit(System.TimeSpan.FromHours(hours));
    }

    public static TimeUnit FromDays(float days)
    {
      return new TimeUnit(System.TimeSpan.FromDays(days));
    }

    public static TimeUnit operator +(TimeUnit tu1, TimeUnit tu2)
    {
      return new TimeUnit(tu1._time + tu2._time);
    }

    public static TimeUnit operator -(TimeUnit tu1, TimeUnit tu2)
    {
      return new TimeUnit(tu1._time - tu2._time);
    }

    public static TimeUnit operator *(TimeUnit tu1, float scale)
    {
      return new TimeUnit(new System.TimeSpan((long)(tu1._time.Ticks * (double)scale)));
    }

    public static TimeUnit operator /(TimeUnit tu1, float scale)
    {
      // The long cast drops fractional ticks; one second (10,000,000 ticks) divided by 3 gives
      // 3,333,333 ticks.
      return new TimeUnit(new System.TimeSpan((long)(tu1._time.Ticks / (double)scale)));
    }

    public static bool operator >(TimeUnit tu1, TimeUnit tu2)
    {
      return tu1._time > tu2._time;
    }

    public static bool operator >=(TimeUnit tu1, TimeUnit tu2)
    {
      return tu1._time >= tu2._time;
    }

    public static bool operator <(TimeUnit tu1, TimeUnit tu2)
    {
      return tu1._time < tu2._time;
    }

    public static bool operator <=(TimeUnit tu1, TimeUnit tu2)
    {
      return tu1._time <= tu2._time;
    }

    /// <summary>
    /// Both implicit conversions go through float seconds, so long spans lose sub-second precision,
    /// and they let TimeUnit mix with float arithmetic without casts.
    /// </summary>
    public static implicit operator float(TimeUnit tu)
    {
      return (float)tu._time.TotalSeconds;
    }

    public static implicit operator TimeUnit(float seconds)
    {
      return new TimeUnit(System.TimeSpan.FromSeconds(seconds));
    }

    // Returns a value between 0 and 1; where 0 is the start of the current "time" and One is the end of the current "time".  Think of it like a Progress Bar / Timer
    public float Ratio01(TimeUnit startTime, TimeUnit now)
    {
      // Elapsed time since startTime as a fraction of this duration, clamped to 0..1; duration 10
      // s, start 5 s, now 8 s gives 3/10 = 0.3.
      return Mathf.Clamp01((float)((now - startTime)._time.Ticks / (double)_time.Ticks));
    }

    public int CompareTo(TimeUnit other)
    {
      // Plain ordering of the spans, which puts Invalid first and Max last.
      return _time.CompareTo(other._time);
    }

    public bool Equals(TimeUnit other)
    {
      return _time.Equals(other._time);
    }

    public override bool Equals(object obj)
    {
      if(ReferenceEquals(null, obj)) return false;
      return obj is TimeUnit && Equals((TimeUnit)obj);
    }

    public static bool operator !=(TimeUnit tu1, TimeUnit tu2)
    {
      return !tu1._time.Equals(tu2._time);
    }

    public static bool operator ==(TimeUnit tu1, TimeUnit tu2)
    {
      return tu1._time.Equals(tu2._time);
    }

    public override int GetHashCode()
    {
      return _time.GetHashCode();
    }

    public override string ToString()
    {
      return _time.ToString();
    }
  }
}
