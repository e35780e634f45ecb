/*
 * Builds and returns an IUnitResultData for the implementing object.
 */
using System.Runtime.CompilerServices;

namespace PhoenixPoint.Common.Entities
{
	public interface IUnitResultHolder
	{
		IUnitResultData GenerateUnitResultData();
	}
}
