/*
 * Array field drawing options; PreviewOnly is 0xC, which is FixedSize and NoClearButton together
 * (4 | 8 = 12).
 */
namespace SETUtil
{
	public enum ArrayFieldOption
	{
		Default = 0,
		ShowAsLabels = 1,
		FixedSize = 4,
		NoClearButton = 8,
		PreviewOnly = 0xC,
		NoIndex = 0x10,
		NoBoundries = 0x20
	}
}
