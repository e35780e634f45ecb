/*
 * Plain value holding endurance, willpower and speed as floats, all set together by the
 * constructor.
 */
namespace PhoenixPoint.Common.Entities
{
	public struct BaseCharacterStats
	{
		public float Endurance;

		public float Willpower;

		public float Speed;

		public BaseCharacterStats(float endurance, float willpower, float speed)
		{
			Endurance = endurance;
			Willpower = willpower;
			Speed = speed;
		}
	}
}
