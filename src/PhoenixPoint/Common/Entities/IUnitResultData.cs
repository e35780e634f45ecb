namespace PhoenixPoint.Common.Entities
{
	/// <summary>
	/// What a unit leaves behind in a mission result; each kind of unit has its own data type.
	/// </summary>
	public interface IUnitResultData
	{
	}
}
