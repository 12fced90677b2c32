/*
 * Classifies a template size into a named resolution type by exact match against four reference
 * sizes, in either orientation. LegacySD is decided by the template's special type rather than by
 * size.
 */
using ZennoLix.Sign.Model;
using System.Drawing;

namespace ZenreVik.UI.Utility.Adapter
{
	internal static class TemplateResolutionType
	{
		public enum ResolutionType
		{
			Unknown,
			SD,
			HD,
			FullHD,
			UltraHD,
			LegacySD
		}

		private static readonly Size SD_RESOLUTION = new Size(800, 480);

		private static readonly Size HD_RESOLUTION = new Size(1280, 800);

		private static readonly Size FULL_HD_RESOLUTION = new Size(1920, 1080);

		private static readonly Size ULTRA_HD_RESOLUTION = new Size(3840, 2160);

		/// <summary>
		/// An empty size is Unknown even for a LegacySD template, because that check comes first.
		/// Otherwise the size is turned so the longer side is the width, then compared exactly.
		/// Example: 480x800 becomes 800x480 and gives SD; 1366x768 matches nothing and gives
		/// Unknown.
		/// </summary>
		public static TemplateResolutionType.ResolutionType TransToResolutionType(Size szSrc, TemplateSpecialType specialType = TemplateSpecialType.None)
		{
			if (szSrc.IsEmpty)
			{
				return TemplateResolutionType.ResolutionType.Unknown;
			}
			if (specialType == TemplateSpecialType.LegacySD)
			{
				return TemplateResolutionType.ResolutionType.LegacySD;
			}
			Size size = (szSrc.Width > szSrc.Height) ? new Size(szSrc.Width, szSrc.Height) : new Size(szSrc.Height, szSrc.Width);
			if (size == TemplateResolutionType.SD_RESOLUTION)
			{
				return TemplateResolutionType.ResolutionType.SD;
			}
			if (size == TemplateResolutionType.HD_RESOLUTION)
			{
				return TemplateResolutionType.ResolutionType.HD;
			}
			if (size == TemplateResolutionType.FULL_HD_RESOLUTION)
			{
				return TemplateResolutionType.ResolutionType.FullHD;
			}
			if (size == TemplateResolutionType.ULTRA_HD_RESOLUTION)
			{
				return TemplateResolutionType.ResolutionType.UltraHD;
			}
			return TemplateResolutionType.ResolutionType.Unknown;
		}
	}
}
