/*
 * Shader quality levels. High is an alias of Standard, and both equal 0.
 */
namespace Base.ShaderControls
{
    public enum ShaderQuality
    {
        Standard=0,
        Low=1,
        High=Standard
    }
}
