/*
 * Asset def that holds the numbers for haven offense deployments: a starting amount, a per-day
 * increase, and reinforcement share and turn ranges.
 */
using Base.Defs;
using Base.Utils;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
  [CreateAssetMenu(fileName = "HavenOffenseDataDef ",
    menuName = "Defs/Levels/Missions/HavenOffenseDataDef")]
  public class HavenOffenseDataDef : BaseDef
  {
    [Tooltip("Starting deployment")]
    public int BaseDeployment = 1000;
    [Tooltip("Increase deployment for each day passed")]
    public int DayMultiplierDeployment = 2;
    [Tooltip("How much will be used for reinforcements")]
    public RangeData ReinforcementsDeploymentPart = new RangeData(0.5f, 0.7f);
    [Tooltip("Over how many turns will reinfocements be added")]
    public RangeDataInt ReinforcementsTurns = new RangeDataInt(6, 10);
  }
}
