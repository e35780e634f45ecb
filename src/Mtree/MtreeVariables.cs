/*
 * Keeps the version tag as a compile-time string constant.
 */
namespace Mtree
{
    public static class MtreeVariables{
        public const string MtreeVersion = "2_0";
    }
}
