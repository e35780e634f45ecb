// Stand-in of the Unity engine's BatteryStatus: the charging state of the device's battery.
namespace UnityEngine
{
    public enum BatteryStatus
    {
        Unknown,
        Charging,
        Discharging,
        NotCharging,
        Full,
    }
}
