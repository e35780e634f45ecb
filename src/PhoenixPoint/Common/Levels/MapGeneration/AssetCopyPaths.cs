/*
 * Plain data pair holding a source path and a target path for an asset copy.
 */
namespace PhoenixPoint.Common.Levels.MapGeneration
{
    public class AssetCopyPaths
    {
        public string SourcePath;

        public string TargetPath;
    }
}
