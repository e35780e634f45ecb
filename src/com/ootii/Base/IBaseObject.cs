/*
 * An object with settable GUID and Name strings and a method that generates a GUID string.
 */
namespace com.ootii.Base
{
	public interface IBaseObject
	{
		string GUID { get; set; }

		string Name { get; set; }

		string GenerateGUID();
	}
}
