/*
 * Wraps a TaskFileInfo for display in a template list, and each property falls back to an empty
 * value when the wrapped task is null. Display strings are looked up through
 * ManagerService.LangManager, and thumbnails are loaded from the task's ThumbnailPath. CompareTo
 * defines the sort order of the list. The wrapped task is set once in the constructor and not
 * replaced afterwards.
 */
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Utility.ValueConverter;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Imaging;

namespace ZenreVik.UI.Utility.Adapter
{
	public class TemplateInfo : IDynamicImage, IComparable
	{
		/// <summary>
		/// Preferred resolution order for CompareTo; LegacySD and Unknown are absent and so sort
		/// after any of these four.
		/// </summary>
		private static readonly IEnumerable<TemplateResolutionType.ResolutionType> SEQ_RESOLUTION = new List<TemplateResolutionType.ResolutionType>
		{
			TemplateResolutionType.ResolutionType.FullHD,
			TemplateResolutionType.ResolutionType.UltraHD,
			TemplateResolutionType.ResolutionType.SD,
			TemplateResolutionType.ResolutionType.HD
		};

		private TaskFileInfo _taskfileInfo;

		public TaskFileInfo TaskFileInfo
		{
			get
			{
				return this._taskfileInfo;
			}
			private set
			{
				this._taskfileInfo = value;
			}
		}

		/// <summary>
		/// Builds a new Uri from ThumbnailPath and calls CommonAPIs.GetImage on every read.
		/// </summary>
		public Image Thumbnail
		{
			get
			{
				return (this._taskfileInfo == null) ? null : CommonAPIs.GetImage(new Uri(this._taskfileInfo.ThumbnailPath));
			}
		}

		public Guid UUID
		{
			get
			{
				return (this._taskfileInfo == null) ? Guid.Empty : this._taskfileInfo.UUID;
			}
		}

		public string Name
		{
			get
			{
				return (this._taskfileInfo == null) ? string.Empty : this._taskfileInfo.Name;
			}
		}

		public TemplateSpecialType TemplateSpecialType
		{
			get
			{
				return (this._taskfileInfo == null) ? TemplateSpecialType.None : this._taskfileInfo.TemplateSpecialType;
			}
		}

		public string ResolutionString
		{
			get
			{
				if (this._taskfileInfo == null)
				{
					return string.Empty;
				}
				switch (TemplateResolutionType.TransToResolutionType(this.TaskFileInfo.Resolution, this._taskfileInfo.TemplateSpecialType))
				{
				case TemplateResolutionType.ResolutionType.SD:
					return ManagerService.LangManager.Text("Text.Template.Resolution.SD");
				case TemplateResolutionType.ResolutionType.HD:
					return ManagerService.LangManager.Text("Text.Template.Resolution.HD");
				case TemplateResolutionType.ResolutionType.FullHD:
					return ManagerService.LangManager.Text("Text.Template.Resolution.FullHD");
				case TemplateResolutionType.ResolutionType.UltraHD:
					return ManagerService.LangManager.Text("Text.Template.Resolution.UltraHD");
				case TemplateResolutionType.ResolutionType.LegacySD:
					return ManagerService.LangManager.Text("Text.Template.Resolution.LegacySD");
				default:
					return string.Empty;
				}
			}
		}

		public bool IsShowDesignType
		{
			get
			{
				return !this.IsEmptyLayout;
			}
		}

		/// <summary>
		/// Joins the localized names of the task's design types with ", " in the fixed order
		/// Hospitality, Retail, Education, QSR, dropping the types it lacks. With none, or a null
		/// task, the result is an empty string. Example: a task with Retail and QSR gives the
		/// Retail text, a comma and space, then the QSR text.
		/// </summary>
		public string DesignType
		{
			get
			{
				return string.Join(", ", new string[]
				{
					this.HasDesignTypeHospitality ? ManagerService.LangManager.Text("Text.Template.DesignType.Hospitality") : null,
					this.HasDesignTypeRetail ? ManagerService.LangManager.Text("Text.Template.DesignType.Retail") : null,
					this.HasDesignTypeEducation ? ManagerService.LangManager.Text("Text.Template.DesignType.Education") : null,
					this.HasDesignTypeQSR ? ManagerService.LangManager.Text("Text.Template.DesignType.QSR") : null
				}.Where((string s) => s != null));
			}
		}

		private Size Resolution
		{
			get
			{
				return (this._taskfileInfo == null) ? Size.Empty : this._taskfileInfo.Resolution;
			}
		}

		/// <summary>
		/// True only when the size is strictly wider than tall; square and empty sizes count as not
		/// landscape, which puts them in the second group in CompareTo.
		/// </summary>
		private bool IsLandscape
		{
			get
			{
				Size resolution = this.Resolution;
				return !resolution.IsEmpty && resolution.Width > this.Resolution.Height;
			}
		}

		private bool IsEmptyLayout
		{
			get
			{
				return this._taskfileInfo != null && this._taskfileInfo.IsEmptyLayout;
			}
		}

		private int ZoneCount
		{
			get
			{
				return (this._taskfileInfo == null) ? 0 : this._taskfileInfo.ZoneCount;
			}
		}

		private bool HasDesignTypeHospitality
		{
			get
			{
				return this._taskfileInfo != null && this._taskfileInfo.HasDesignType(TaskFileInfo.DesignType.Hospitality);
			}
		}

		private bool HasDesignTypeRetail
		{
			get
			{
				return this._taskfileInfo != null && this._taskfileInfo.HasDesignType(TaskFileInfo.DesignType.Retail);
			}
		}

		private bool HasDesignTypeEducation
		{
			get
			{
				return this._taskfileInfo != null && this._taskfileInfo.HasDesignType(TaskFileInfo.DesignType.Education);
			}
		}

		private bool HasDesignTypeQSR
		{
			get
			{
				return this._taskfileInfo != null && this._taskfileInfo.HasDesignType(TaskFileInfo.DesignType.QSR);
			}
		}

		public TemplateInfo(TaskFileInfo task)
		{
			this.TaskFileInfo = task;
		}

		/// <summary>
		/// Falls back to an empty BitmapImage when no task is wrapped.
		/// </summary>
		public BitmapSource CreateImage(int width)
		{
			return (this.TaskFileInfo != null) ? CommonAPIs.GetBitmapImage(new Uri(this.TaskFileInfo.ThumbnailPath), width) : new BitmapImage();
		}

		/// <summary>
		/// A negative result means this instance sorts first. The keys are: landscape first, then
		/// empty layouts before designs, then resolution by SEQ_RESOLUTION. Next, empty layouts put
		/// fewer zones first, and designs put those with Hospitality, then Retail, Education and
		/// QSR first. Last come Name in descending order and UUID descending as the tie-break.
		/// </summary>
		public int CompareTo(object obj)
		{
			TemplateInfo templateInfo = obj as TemplateInfo;
			if (templateInfo == null)
			{
				// Any object that is not a TemplateInfo, including null, sorts after this one.
				return -1;
			}
			// Reference equality only; two wrappers of the same task still go on to compare their
			// keys.
			if (this == templateInfo)
			{
				return 0;
			}
			if (this.IsLandscape != templateInfo.IsLandscape)
			{
				return (!this.IsLandscape) ? 1 : -1;
			}
			if (this.IsEmptyLayout != templateInfo.IsEmptyLayout)
			{
				return (!this.IsEmptyLayout) ? 1 : -1;
			}
			TemplateResolutionType.ResolutionType thisResolutionType = TemplateResolutionType.TransToResolutionType(this.Resolution, this.TemplateSpecialType);
			TemplateResolutionType.ResolutionType cmpResolutionType = TemplateResolutionType.TransToResolutionType(templateInfo.Resolution, templateInfo.TemplateSpecialType);
			if (thisResolutionType != cmpResolutionType)
			{
				// If either type is listed, whichever is listed earlier sorts first. Example: this
				// is SD and the other FullHD; First finds FullHD, which is not SD, so this returns
				// 1 and FullHD comes first. An unlisted LegacySD against HD likewise returns 1.
				if (TemplateInfo.SEQ_RESOLUTION.Any((TemplateResolutionType.ResolutionType p) => thisResolutionType == p || cmpResolutionType == p))
				{
					if (thisResolutionType != TemplateInfo.SEQ_RESOLUTION.First((TemplateResolutionType.ResolutionType p) => thisResolutionType == p || cmpResolutionType == p))
					{
						return 1;
					}
					return -1;
				}
				else
				{
					// Neither type is listed, so both are Unknown or LegacySD; the larger enum
					// value sorts first, putting LegacySD before Unknown. The types differ here,
					// so <= acts as <.
					if (thisResolutionType <= cmpResolutionType)
					{
						return 1;
					}
					return -1;
				}
			}
			else
			{
				// Empty layouts with equal zone counts, and designs with the same design types,
				// fall through to the name comparison below.
				if (this.IsEmptyLayout)
				{
					if (this.ZoneCount != templateInfo.ZoneCount)
					{
						if (this.ZoneCount >= templateInfo.ZoneCount)
						{
							return 1;
						}
						return -1;
					}
				}
				else
				{
					if (this.HasDesignTypeHospitality != templateInfo.HasDesignTypeHospitality)
					{
						return (!this.HasDesignTypeHospitality) ? 1 : -1;
					}
					if (this.HasDesignTypeRetail != templateInfo.HasDesignTypeRetail)
					{
						return (!this.HasDesignTypeRetail) ? 1 : -1;
					}
					if (this.HasDesignTypeEducation != templateInfo.HasDesignTypeEducation)
					{
						return (!this.HasDesignTypeEducation) ? 1 : -1;
					}
					if (this.HasDesignTypeQSR != templateInfo.HasDesignTypeQSR)
					{
						return (!this.HasDesignTypeQSR) ? 1 : -1;
					}
				}
				// Negating reverses string order, so names sort descending: "B" against "A" gives
				// -1 and comes first.
				int nameOrder = this.Name.CompareTo(templateInfo.Name) * -1;
				if (nameOrder == 0)
				{
					return this.UUID.CompareTo(templateInfo.UUID) * -1;
				}
				return (nameOrder < 0) ? -1 : 1;
			}
		}
	}
}
