namespace Base.Core
{
  using Serialization.General;

  // Used for Deserialization, see Timing.SetInstanceValues
  // Since ChildTime isn't exposed to user interface we need a mechanism to recreate the minimally
  // required timing and its parents
  [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
  public class TimingInstanceData
  {
    /// <summary>
    /// Fields are public so they serialize as own members.
    /// </summary>
    public bool Paused;
    public float Scale;
    public TimeUnit StartTime;
    public TimeUnit StartFixedTime;
    public TimeUnit OwnNow;
    public TimeUnit OwnFixedNow;
  }
}
