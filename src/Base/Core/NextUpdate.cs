/*
 * Describes when a scheduled coroutine resumes: at an absolute or relative time, at a frame point,
 * never, after a monitored updateable, or as a stop or continue signal. Timed kinds carry a valid
 * NextTime and a Relative flag; every other kind holds TimeUnit.Invalid, and the private
 * UpdateType tells the kinds apart. ConvertToTiming rescales timed values between two Timing
 * clocks, and a paused clock turns any value into the private Max, which CompareTo sorts last.
 */
namespace Base.Core
{
  using Serialization.General;

  [SerializeType(Embedded = true)]
  public struct NextUpdate : System.IComparable<NextUpdate>, System.IEquatable<NextUpdate>
  {
    /// <summary>
    /// Time is zero, so the constructors that take no kind leave a value as Time; the negative
    /// kinds are fixed markers, and Max is private to pause handling.
    /// </summary>
    private enum UpdateType
    {
      Time = 0,
      TimeOrNextFrame = 1,
      NextFrame = -1,
      NextFixed = -2,
      Now = -3,
      Never = -4,
      StopScheduler = -5,
      ThisFrame = -6,
      Continue = -7,

      Max = 2
    }

    [SerializeMember]
    public readonly TimeUnit NextTime;

    [SerializeMember]
    public readonly bool Relative;

    public readonly IUpdateableMonitor Monitor;
    public readonly object Result;

    [SerializeMember]
    private readonly UpdateType _updateType;

    public bool IsTime
    {
      get { return NextTime.IsValid; }
    }

    public bool IsTimeOrNextFrame
    {
      get { return _updateType == UpdateType.TimeOrNextFrame; }
    }

    /// <summary>
    /// The given time is kept only for TimeOrNextFrame; Max gets TimeUnit.Max and every other kind
    /// gets TimeUnit.Invalid, so a time passed with another kind has no effect.
    /// </summary>
    private NextUpdate(UpdateType updateType, TimeUnit nextTime = default, bool relative = false, object result = null) : this()
    {
      NextTime = updateType == UpdateType.TimeOrNextFrame
        ? nextTime
        : (updateType == UpdateType.Max ? TimeUnit.Max : TimeUnit.Invalid);
      _updateType = updateType;
      Relative = relative;
      Result = result;
    }

    // Absolute Time
    private NextUpdate(TimeUnit nextTime) : this()
    {
      NextTime = nextTime;
      Relative = false;
    }

    // Relative Time
    private NextUpdate(TimeUnit nextTime, bool relative) : this()
    {
      NextTime = nextTime;
      Relative = relative;
    }

    /// <summary>
    /// Leaves the kind at Time but the time invalid, so IsTime is false and ToString falls through
    /// to Monitor.
    /// </summary>
    public NextUpdate(IUpdateableMonitor monitor) : this()
    {
      NextTime = TimeUnit.Invalid;
      Monitor = monitor;
    }

    public static NextUpdate TimeOrNextFrame(TimeUnit nextTime, bool relative = true)
    {
      return new NextUpdate(UpdateType.TimeOrNextFrame, nextTime, relative);
    }

    // Scheduled (absolute)
    public static NextUpdate Absolute(TimeUnit time)
    {
      return new NextUpdate(time);
    }

    public static NextUpdate After(TimeUnit time)
    {
      return new NextUpdate(time, true);
    }

    public static NextUpdate Seconds(float seconds)
    {
      return new NextUpdate(TimeUnit.FromSeconds(seconds), true);
    }

    public static NextUpdate Minutes(int minutes)
    {
      return new NextUpdate(TimeUnit.FromMinutes(minutes), true);
    }

    public static NextUpdate Days(int days)
    {
      return new NextUpdate(TimeUnit.FromDays(days), true);
    }

    public static readonly NextUpdate NextFrame = new NextUpdate(UpdateType.NextFrame);

    public static readonly NextUpdate NextFixed = new NextUpdate(UpdateType.NextFixed);

    public static readonly NextUpdate Now = new NextUpdate(UpdateType.Now);

    public static readonly NextUpdate Never = new NextUpdate(UpdateType.Never);

    public static readonly NextUpdate StopScheduler = new NextUpdate(UpdateType.StopScheduler);

    public static readonly NextUpdate ThisFrame = new NextUpdate(UpdateType.ThisFrame);

    public static readonly NextUpdate Continue = new NextUpdate(UpdateType.Continue);

    private static readonly NextUpdate Max = new NextUpdate(UpdateType.Max);

    public static NextUpdate WaitFor(IUpdateable updateable)
    {
      if (updateable.Stopped)
        return Continue;
      else
        return new NextUpdate(updateable.Monitor);
    }

    public static NextUpdate FinishWithResult(object result)
    {
      return new NextUpdate(UpdateType.Never, default, false, result);
    }

    public int CompareTo(NextUpdate other)
    {
      // Max sorts after any other value; all other kinds fall back to NextTime, and since marker
      // kinds hold Invalid (TimeSpan.MinValue) they sort before any real time, and two of them
      // compare as 0.
      if (_updateType != other._updateType)
      {
        if (_updateType == UpdateType.Max)
          return 1;
        else if (other._updateType == UpdateType.Max)
          return -1;
      }

      return NextTime.CompareTo(other.NextTime);
    }

    public NextUpdate ConvertToAbsolute(TimeUnit startTime)
    {
      // The result is always a plain absolute Time value, so a TimeOrNextFrame kind is not kept;
      // startTime 100 s plus NextTime 5 s gives absolute 105 s.
      return new NextUpdate(startTime + NextTime);
    }

    public bool Equals(NextUpdate other)
    {
      // Marker kinds are equal when their kinds match; Time and TimeOrNextFrame must also agree on
      // time and Relative, so any two monitor waits, both holding Invalid, are equal.
      return _updateType == other._updateType && (
               (_updateType != UpdateType.Time && _updateType != UpdateType.TimeOrNextFrame) 
             || NextTime == other.NextTime && Relative == other.Relative
             );
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      return obj is NextUpdate && Equals((NextUpdate) obj);
    }

    public override int GetHashCode()
    {
      int h = _updateType.GetHashCode();
      if(_updateType == UpdateType.Time || _updateType == UpdateType.TimeOrNextFrame)
      {
        h = Global.CombineHashCodes(h, NextTime.GetHashCode());
        h = Global.CombineHashCodes(h, Relative.GetHashCode());
      }

      return h;
    }

    public static TimeUnit ConvertToTime(TimeUnit time, Timing sourceTime, Timing targetTime)
    {
      // Rebases an absolute time: the offset from the source clock's now is divided by the scale
      // and added to the target's now, e.g. time 16, source now 10, target now 4, scale 2 gives 4
      // + 6/2 = 7.
      TimeUnit deltaTime = time - sourceTime.Now;
      float scale = sourceTime.GetScaleTowards(targetTime);
      TimeUnit unscaledDeltaTime = deltaTime / scale;
      return targetTime.Now + unscaledDeltaTime;
    }

    public NextUpdate ConvertToTiming(Timing sourceTime, Timing targetTime)
    {
      // A paused side yields Max, which sorts after every other value, before the same-timing
      // shortcut is checked.
      if (sourceTime.Paused || targetTime.Paused)
        return Max;
      if (ReferenceEquals(sourceTime, targetTime))
        return this;

      if (!IsTime)
        throw new System.InvalidOperationException("This NextUpdate instance does not represent time: " + this);

      if (IsTimeOrNextFrame)
        return TimeOrNextFrame(Relative ? NextTime / sourceTime.GetScaleTowards(targetTime) : ConvertToTime(NextTime, sourceTime, targetTime), Relative);

      // Relative durations only need rescaling, e.g. 6 s at scale 2 becomes 3 s; absolute times
      // also move between the two clocks through ConvertToTime.
      if (Relative)
        return new NextUpdate(NextTime / sourceTime.GetScaleTowards(targetTime), true);
      else
        return new NextUpdate(ConvertToTime(NextTime, sourceTime, targetTime), false);
    }


    /// <summary>
    /// Unlike Equals, the operators compare only the kind, so two Time values with different times
    /// are == here; ToString relies on this to recognize the static markers.
    /// </summary>
    public static bool operator !=(NextUpdate nu1, NextUpdate nu2)
    {
      return !nu1._updateType.Equals(nu2._updateType);
    }

    public static bool operator ==(NextUpdate nu1, NextUpdate nu2)
    {
      return nu1._updateType.Equals(nu2._updateType);
    }

    public override string ToString()
    {
      if(IsTime)
        return Relative ? $"RelTime {NextTime}" : $"Time {NextTime}"; 
      else if (this == NextFrame)
        return "NextFrame";
      else if (this == NextFixed)
        return "NextFixed";
      else if (this == Now)
        return "Now";
      else if (this == Never)
        return "Never";
      else if (this == ThisFrame)
        return "ThisFrame";
      else if (this == StopScheduler)
        return "StopScheduler";
      else if (Monitor != null)
        return "Monitor";
      else
        return base.ToString();
  }
  }
}
