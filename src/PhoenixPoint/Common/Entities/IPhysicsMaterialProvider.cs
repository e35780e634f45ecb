/*
 * Returns a SurfaceTypeInfo for the implementing object on request.
 */
namespace PhoenixPoint.Common.Entities
{
    public interface IPhysicsMaterialProvider
    {
        SurfaceTypeInfo GetSurfaceType();
    }
}
