/*
 * Holds the template browser's filter selections as four private flag sets (resolution,
 * orientation, zone count, design type) behind bool properties that UI bindings can toggle. Each
 * Is... setter that changes a value raises PropertyChanged and then FilterConditionChanged, so
 * listeners can re-run IsFilterOut over their templates. SetAcceptLayout seeds the selection from
 * a target screen size. SetResolutionOptionVisibility gathers which resolution options to show
 * from the templates passed to it. The ShowOption flags only control visibility and take no part
 * in filtering, and ResetCondition clears the selections but leaves them as they are.
 */
using ZennoLix.Sign.Model;
using System;
using System.ComponentModel;
using System.Drawing;

namespace ZenreVik.UI.Utility.Adapter
{
	public class TemplateFilterCondition : INotifyPropertyChanged
	{
		/// <summary>
		/// Signature of FilterConditionChanged; the class passes itself as sender and a fresh empty
		/// EventArgs.
		/// </summary>
		public delegate void FilterConditionChangedEventHandler(object sender, EventArgs arg);

		/// <summary>
		/// Bit values let both orientations be selected at once; None (0) means orientation is not
		/// filtered.
		/// </summary>
		[Flags]
		private enum Orientation
		{
			None = 0,
			Landscape = 1,
			Portrait = 2
		}

		/// <summary>
		/// Each design type has its own bit so several can be selected together; None means design
		/// type does not restrict the list.
		/// </summary>
		[Flags]
		private enum DesignType
		{
			None = 0,
			Education = 0x1,
			Hospitality = 0x2,
			Retail = 0x4,
			QSR = 0x8
		}

		/// <summary>
		/// Powers of two, so any mix of resolutions can be held in _resolution; LegacySD is a
		/// separate bit, not a variant of SD.
		/// </summary>
		[Flags]
		private enum Resolution
		{
			None = 0,
			SD = 0x1,
			HD = 0x2,
			FullHD = 0x4,
			UltraHD_4K = 0x8,
			LegacySD = 0x10
		}

		/// <summary>
		/// Bit n-1 stands for exactly n zones, so counts 1 to 5 are selectable; a task with any
		/// other count matches none of them.
		/// </summary>
		[Flags]
		private enum ZoneCount
		{
			None = 0,
			Count_1 = 0x1,
			Count_2 = 0x2,
			Count_3 = 0x4,
			Count_4 = 0x8,
			Count_5 = 0x10
		}

		/// <summary>
		/// Selected resolutions as a bit set, written only through _set_resolution_flag by the IsSD
		/// to IsUltraHD setters; None means resolution is not filtered.
		/// </summary>
		private TemplateFilterCondition.Resolution _resolution;

		private TemplateFilterCondition.Orientation _orientation;

		private TemplateFilterCondition.ZoneCount _zonecount;

		private TemplateFilterCondition.DesignType _designtype;

		/// <summary>
		/// Backs SpecificOrientation; written only by SetAcceptLayout and ResetCondition through
		/// the private setter.
		/// </summary>
		private bool _is_specific_orientation;

		private bool _is_specific_resolution;

		/// <summary>
		/// Visibility of the SD option, separate from whether SD is selected; inside this class it
		/// is only ever switched on, by SetAcceptLayout and SetResolutionOptionVisibility.
		/// </summary>
		private bool _showOptionSD;

		private bool _showOptionLegacySD;

		private bool _showOptionHD;

		private bool _showOptionFullHD;

		private bool _showOptionUltraHD;

		/// <summary>
		/// Backs InitFinished; nothing in this class reads it.
		/// </summary>
		private bool _isInitFinished;

		public bool InitFinished
		{
			get
			{
				return this._isInitFinished;
			}
			// Unlike the other setters, this raises PropertyChanged even when the value is
			// unchanged.
			set
			{
				this._isInitFinished = value;
				this.OnPropertyChanged("InitFinished");
			}
		}

		public bool ShowOptionSD
		{
			get
			{
				return this._showOptionSD;
			}
			set
			{
				// The equality guard keeps a rebind of the same value from raising
				// PropertyChanged.
				if (this._showOptionSD != value)
				{
					this._showOptionSD = value;
					this.OnPropertyChanged("ShowOptionSD");
				}
			}
		}

		public bool ShowOptionLegacySD
		{
			get
			{
				return this._showOptionLegacySD;
			}
			set
			{
				if (this._showOptionLegacySD != value)
				{
					this._showOptionLegacySD = value;
					this.OnPropertyChanged("ShowOptionLegacySD");
				}
			}
		}

		public bool ShowOptionHD
		{
			get
			{
				return this._showOptionHD;
			}
			set
			{
				if (this._showOptionHD != value)
				{
					this._showOptionHD = value;
					this.OnPropertyChanged("ShowOptionHD");
				}
			}
		}

		public bool ShowOptionFullHD
		{
			get
			{
				return this._showOptionFullHD;
			}
			set
			{
				if (this._showOptionFullHD != value)
				{
					this._showOptionFullHD = value;
					this.OnPropertyChanged("ShowOptionFullHD");
				}
			}
		}

		public bool ShowOptionUltraHD
		{
			get
			{
				return this._showOptionUltraHD;
			}
			set
			{
				if (this._showOptionUltraHD != value)
				{
					this._showOptionUltraHD = value;
					this.OnPropertyChanged("ShowOptionUltraHD");
				}
			}
		}

		public bool IsSD
		{
			get
			{
				return this._is_resolution_flag_on(TemplateFilterCondition.Resolution.SD);
			}
			// Comparing against the current flag means _set_resolution_flag is only asked to clear
			// a flag that is on, which its XOR clear depends on. PropertyChanged is raised before
			// FilterConditionChanged, after the flag has been stored.
			set
			{
				if (this.IsSD != value)
				{
					this._set_resolution_flag(TemplateFilterCondition.Resolution.SD, value);
					this.OnPropertyChanged("IsSD");
					this.OnFilterConditionChanged();
				}
			}
		}

		public bool IsLegacySD
		{
			get
			{
				return this._is_resolution_flag_on(TemplateFilterCondition.Resolution.LegacySD);
			}
			set
			{
				if (this.IsLegacySD != value)
				{
					this._set_resolution_flag(TemplateFilterCondition.Resolution.LegacySD, value);
					this.OnPropertyChanged("IsLegacySD");
					this.OnFilterConditionChanged();
				}
			}
		}

		public bool IsHD
		{
			get
			{
				return this._is_resolution_flag_on(TemplateFilterCondition.Resolution.HD);
			}
			set
			{
				if (this.IsHD != value)
				{
					this._set_resolution_flag(TemplateFilterCondition.Resolution.HD, value);
					this.OnPropertyChanged("IsHD");
					this.OnFilterConditionChanged();
				}
			}
		}

		public bool IsFullHD
		{
			get
			{
				return this._is_resolution_flag_on(TemplateFilterCondition.Resolution.FullHD);
			}
			set
			{
				if (this.IsFullHD != value)
				{
					this._set_resolution_flag(TemplateFilterCondition.Resolution.FullHD, value);
					this.OnPropertyChanged("IsFullHD");
					this.OnFilterConditionChanged();
				}
			}
		}

		public bool IsUltraHD
		{
			get
			{
				return this._is_resolution_flag_on(TemplateFilterCondition.Resolution.UltraHD_4K);
			}
			set
			{
				if (this.IsUltraHD != value)
				{
					this._set_resolution_flag(TemplateFilterCondition.Resolution.UltraHD_4K, value);
					this.OnPropertyChanged("IsUltraHD");
					this.OnFilterConditionChanged();
				}
			}
		}

		public bool IsLandscape
		{
			get
			{
				return this._is_orientation_flag_on(TemplateFilterCondition.Orientation.Landscape);
			}
			set
			{
				if (this.IsLandscape != value)
				{
					this._set_orientation_flag(TemplateFilterCondition.Orientation.Landscape, value);
					this.OnPropertyChanged("IsLandscape");
					this.OnFilterConditionChanged();
				}
			}
		}

		public bool IsPortrait
		{
			get
			{
				return this._is_orientation_flag_on(TemplateFilterCondition.Orientation.Portrait);
			}
			set
			{
				if (this.IsPortrait != value)
				{
					this._set_orientation_flag(TemplateFilterCondition.Orientation.Portrait, value);
					this.OnPropertyChanged("IsPortrait");
					this.OnFilterConditionChanged();
				}
			}
		}

		/// <summary>
		/// Zone count flags only decide the fate of empty-layout templates; see _filter_zone_count.
		/// </summary>
		public bool IsZoneCount1
		{
			get
			{
				return this._is_zone_count_on(TemplateFilterCondition.ZoneCount.Count_1);
			}
			set
			{
				if (this.IsZoneCount1 != value)
				{
					this._set_zone_count_flag(TemplateFilterCondition.ZoneCount.Count_1, value);
					this.OnPropertyChanged("IsZoneCount1");
					this.OnFilterConditionChanged();
				}
			}
		}

		public bool IsZoneCount2
		{
			get
			{
				return this._is_zone_count_on(TemplateFilterCondition.ZoneCount.Count_2);
			}
			set
			{
				if (this.IsZoneCount2 != value)
				{
					this._set_zone_count_flag(TemplateFilterCondition.ZoneCount.Count_2, value);
					this.OnPropertyChanged("IsZoneCount2");
					this.OnFilterConditionChanged();
				}
			}
		}

		public bool IsZoneCount3
		{
			get
			{
				return this._is_zone_count_on(TemplateFilterCondition.ZoneCount.Count_3);
			}
			set
			{
				if (this.IsZoneCount3 != value)
				{
					this._set_zone_count_flag(TemplateFilterCondition.ZoneCount.Count_3, value);
					this.OnPropertyChanged("IsZoneCount3");
					this.OnFilterConditionChanged();
				}
			}
		}

		public bool IsZoneCount4
		{
			get
			{
				return this._is_zone_count_on(TemplateFilterCondition.ZoneCount.Count_4);
			}
			set
			{
				if (this.IsZoneCount4 != value)
				{
					this._set_zone_count_flag(TemplateFilterCondition.ZoneCount.Count_4, value);
					this.OnPropertyChanged("IsZoneCount4");
					this.OnFilterConditionChanged();
				}
			}
		}

		public bool IsZoneCount5
		{
			get
			{
				return this._is_zone_count_on(TemplateFilterCondition.ZoneCount.Count_5);
			}
			set
			{
				if (this.IsZoneCount5 != value)
				{
					this._set_zone_count_flag(TemplateFilterCondition.ZoneCount.Count_5, value);
					this.OnPropertyChanged("IsZoneCount5");
					this.OnFilterConditionChanged();
				}
			}
		}

		/// <summary>
		/// Design type flags only decide the fate of templates whose layout is not empty; see
		/// _filter_design_type.
		/// </summary>
		public bool IsEducation
		{
			get
			{
				return this._is_design_type_on(TemplateFilterCondition.DesignType.Education);
			}
			set
			{
				if (this.IsEducation != value)
				{
					this._set_design_type_flag(TemplateFilterCondition.DesignType.Education, value);
					this.OnPropertyChanged("IsEducation");
					this.OnFilterConditionChanged();
				}
			}
		}

		public bool IsHospitality
		{
			get
			{
				return this._is_design_type_on(TemplateFilterCondition.DesignType.Hospitality);
			}
			set
			{
				if (this.IsHospitality != value)
				{
					this._set_design_type_flag(TemplateFilterCondition.DesignType.Hospitality, value);
					this.OnPropertyChanged("IsHospitality");
					this.OnFilterConditionChanged();
				}
			}
		}

		public bool IsRetail
		{
			get
			{
				return this._is_design_type_on(TemplateFilterCondition.DesignType.Retail);
			}
			set
			{
				if (this.IsRetail != value)
				{
					this._set_design_type_flag(TemplateFilterCondition.DesignType.Retail, value);
					this.OnPropertyChanged("IsRetail");
					this.OnFilterConditionChanged();
				}
			}
		}

		public bool IsQSR
		{
			get
			{
				return this._is_design_type_on(TemplateFilterCondition.DesignType.QSR);
			}
			set
			{
				if (this.IsQSR != value)
				{
					this._set_design_type_flag(TemplateFilterCondition.DesignType.QSR, value);
					this.OnPropertyChanged("IsQSR");
					this.OnFilterConditionChanged();
				}
			}
		}

		/// <summary>
		/// True when no resolution, orientation, zone count or design type flag is set and
		/// SpecificOrientation is off; SpecificResolution is not considered.
		/// </summary>
		public bool IsNoCondition
		{
			get
			{
				return this._resolution == TemplateFilterCondition.Resolution.None && this._orientation == TemplateFilterCondition.Orientation.None && this._zonecount == TemplateFilterCondition.ZoneCount.None && this._designtype == TemplateFilterCondition.DesignType.None && !this.SpecificOrientation;
			}
		}

		public bool SpecificOrientation
		{
			get
			{
				return this._is_specific_orientation;
			}
			// Only SetAcceptLayout and ResetCondition change it, and unlike SpecificResolution a
			// change also raises FilterConditionChanged.
			private set
			{
				if (this._is_specific_orientation != value)
				{
					this._is_specific_orientation = value;
					this.OnPropertyChanged("SpecificOrientation");
					this.OnFilterConditionChanged();
				}
			}
		}

		public bool SpecificResolution
		{
			get
			{
				return this._is_specific_resolution;
			}
			// A change raises only PropertyChanged; FilterConditionChanged is not raised here.
			private set
			{
				if (this._is_specific_resolution != value)
				{
					this._is_specific_resolution = value;
					this.OnPropertyChanged("SpecificResolution");
				}
			}
		}

		public event TemplateFilterCondition.FilterConditionChangedEventHandler FilterConditionChanged;

		/// <summary>
		/// Raises the event only when a handler is attached; otherwise it does nothing.
		/// </summary>
		private void OnFilterConditionChanged()
		{
			if (this.FilterConditionChanged != null)
			{
				this.FilterConditionChanged(this, new EventArgs());
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string name)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Goes through the property setters, so each flag that was on raises its own
		/// PropertyChanged and FilterConditionChanged. Clearing three selected flags therefore
		/// raises three filter events. The ShowOption visibility flags are kept.
		/// </summary>
		public void ResetCondition()
		{
			this.IsSD = false;
			this.IsLegacySD = false;
			this.IsHD = false;
			this.IsFullHD = false;
			this.IsUltraHD = false;
			this.IsLandscape = false;
			this.IsPortrait = false;
			this.IsZoneCount1 = false;
			this.IsZoneCount2 = false;
			this.IsZoneCount3 = false;
			this.IsZoneCount4 = false;
			this.IsZoneCount5 = false;
			this.IsEducation = false;
			this.IsHospitality = false;
			this.IsRetail = false;
			this.IsQSR = false;
			this.SpecificOrientation = false;
			this.SpecificResolution = false;
		}

		/// <summary>
		/// Seeds the filter from a target layout. Example: 1080x1920 without allowAllOrientation
		/// makes IsLandscape false and IsPortrait true. TransToResolutionType turns it to
		/// 1920x1080, so IsFullHD and ShowOptionFullHD go on, and SpecificOrientation becomes true.
		/// Only the matched resolution flag is set: flags already on stay on, and an Unknown
		/// resolution sets none.
		/// </summary>
		public void SetAcceptLayout(Size layout, TemplateSpecialType specialType = TemplateSpecialType.None, bool allowAllOrientation = false, bool alwaysShowResolutionOptions = false)
		{
			if (allowAllOrientation)
			{
				// Clears both orientation flags so orientation is not filtered;
				// SpecificOrientation then ends up false because the two flags are equal.
				this.IsLandscape = (this.IsPortrait = false);
			}
			else
			{
				// A square layout counts as landscape here. IsLandscape is assigned before
				// IsPortrait reads it, so the two are always opposite in this branch.
				this.IsLandscape = (layout.Width >= layout.Height);
				this.IsPortrait = !this.IsLandscape;
			}
			switch (TemplateResolutionType.TransToResolutionType(layout, specialType))
			{
			case TemplateResolutionType.ResolutionType.SD:
				this.IsSD = true;
				this.ShowOptionSD = true;
				break;
			case TemplateResolutionType.ResolutionType.HD:
				this.IsHD = true;
				this.ShowOptionHD = true;
				break;
			case TemplateResolutionType.ResolutionType.FullHD:
				this.IsFullHD = true;
				this.ShowOptionFullHD = true;
				break;
			case TemplateResolutionType.ResolutionType.UltraHD:
				this.IsUltraHD = true;
				this.ShowOptionUltraHD = true;
				break;
			case TemplateResolutionType.ResolutionType.LegacySD:
				this.IsLegacySD = true;
				this.ShowOptionLegacySD = true;
				break;
			}
			// True only when exactly one orientation is on, which happens only in the branch
			// without allowAllOrientation.
			this.SpecificOrientation = (this.IsLandscape != this.IsPortrait);
			// This method only ever sets SpecificResolution to true; only ResetCondition sets it
			// back to false.
			if (!alwaysShowResolutionOptions)
			{
				this.SpecificResolution = true;
			}
		}

		/// <summary>
		/// Returns true when the task should be hidden. A null task always is; otherwise the four
		/// checks run left to right and the first one that rejects the task ends the evaluation.
		/// </summary>
		public bool IsFilterOut(TaskFileInfo task)
		{
			return task == null || this._filter_resolution(task) || this._filter_orientation(task) || this._filter_zone_count(task) || this._filter_design_type(task);
		}

		/// <summary>
		/// taskInfo is read before any check, so it must not be null. Options are only switched on,
		/// so calling this once per template gathers the resolutions present. It returns true once
		/// all five options are visible. With restrictedSpecialType LegacySD it shows LegacySD only
		/// and returns true at once, ignoring the task's own type.
		/// </summary>
		public bool SetResolutionOptionVisibility(TaskFileInfo taskInfo, TemplateSpecialType restrictedSpecialType = TemplateSpecialType.None)
		{
			TemplateResolutionType.ResolutionType resolutionType = TemplateResolutionType.TransToResolutionType(taskInfo.Resolution, taskInfo.TemplateSpecialType);
			if (restrictedSpecialType == TemplateSpecialType.LegacySD)
			{
				this.ShowOptionLegacySD = true;
				return true;
			}
			switch (resolutionType)
			{
			case TemplateResolutionType.ResolutionType.SD:
				this.ShowOptionSD = true;
				break;
			case TemplateResolutionType.ResolutionType.HD:
				this.ShowOptionHD = true;
				break;
			case TemplateResolutionType.ResolutionType.FullHD:
				this.ShowOptionFullHD = true;
				break;
			case TemplateResolutionType.ResolutionType.UltraHD:
				this.ShowOptionUltraHD = true;
				break;
			case TemplateResolutionType.ResolutionType.LegacySD:
				this.ShowOptionLegacySD = true;
				break;
			}
			return this._showOptionSD && this._showOptionHD && this._showOptionFullHD && this._showOptionUltraHD && this._showOptionLegacySD;
		}

		/// <summary>
		/// Returns true (hide) when at least one resolution is selected and the task's type equals
		/// none of the selected ones. Example: with IsHD and IsFullHD on, a 1080x1920 task maps to
		/// FullHD, so its clause is false and the task is kept; a 1366x768 task maps to Unknown and
		/// is hidden.
		/// </summary>
		private bool _filter_resolution(TaskFileInfo task)
		{
			return this._resolution != TemplateFilterCondition.Resolution.None && (!this.IsSD || TemplateResolutionType.TransToResolutionType(task.Resolution, task.TemplateSpecialType) != TemplateResolutionType.ResolutionType.SD) && (!this.IsLegacySD || TemplateResolutionType.TransToResolutionType(task.Resolution, task.TemplateSpecialType) != TemplateResolutionType.ResolutionType.LegacySD) && (!this.IsHD || TemplateResolutionType.TransToResolutionType(task.Resolution, task.TemplateSpecialType) != TemplateResolutionType.ResolutionType.HD) && (!this.IsFullHD || TemplateResolutionType.TransToResolutionType(task.Resolution, task.TemplateSpecialType) != TemplateResolutionType.ResolutionType.FullHD) && (!this.IsUltraHD || TemplateResolutionType.TransToResolutionType(task.Resolution, task.TemplateSpecialType) != TemplateResolutionType.ResolutionType.UltraHD);
		}

		/// <summary>
		/// Applies only when some zone count is selected. An empty-layout task is hidden if its
		/// ZoneCount matches none of the selected counts; a count of 0 or above 5 never matches. A
		/// task whose layout is not empty is hidden only when no design type is selected. Selecting
		/// only zone counts therefore limits the list to empty layouts, while selecting both lets
		/// each kind be judged by its own flags.
		/// </summary>
		private bool _filter_zone_count(TaskFileInfo task)
		{
			return this._zonecount != TemplateFilterCondition.ZoneCount.None && ((task.IsEmptyLayout && (!this.IsZoneCount1 || task.ZoneCount != 1) && (!this.IsZoneCount2 || task.ZoneCount != 2) && (!this.IsZoneCount3 || task.ZoneCount != 3) && (!this.IsZoneCount4 || task.ZoneCount != 4) && (!this.IsZoneCount5 || task.ZoneCount != 5)) || (!task.IsEmptyLayout && this._designtype == TemplateFilterCondition.DesignType.None));
		}

		/// <summary>
		/// Mirror of _filter_zone_count. When a design type is selected, a task whose layout is not
		/// empty is hidden unless it has one of the selected types, and an empty-layout task is
		/// hidden only when no zone count is selected. Example: with only IsRetail on, every empty
		/// layout and every design lacking Retail is hidden.
		/// </summary>
		private bool _filter_design_type(TaskFileInfo task)
		{
			return this._designtype != TemplateFilterCondition.DesignType.None && ((!task.IsEmptyLayout && (!this.IsEducation || !task.HasDesignType(TaskFileInfo.DesignType.Education)) && (!this.IsHospitality || !task.HasDesignType(TaskFileInfo.DesignType.Hospitality)) && (!this.IsRetail || !task.HasDesignType(TaskFileInfo.DesignType.Retail)) && (!this.IsQSR || !task.HasDesignType(TaskFileInfo.DesignType.QSR))) || (task.IsEmptyLayout && this._zonecount == TemplateFilterCondition.ZoneCount.None));
		}

		/// <summary>
		/// With no orientation flag set, nothing is hidden here.
		/// </summary>
		private bool _filter_orientation(TaskFileInfo task)
		{
			if (this._orientation == TemplateFilterCondition.Orientation.None)
			{
				return false;
			}
			Size resolution = task.Resolution;
			// Landscape alone hides tasks with Width <= Height and portrait alone hides Width >=
			// Height, so a square size fails either one. With both on, only an exactly square size
			// is hidden.
			return (!this.IsLandscape || resolution.Width <= resolution.Height) && (!this.IsPortrait || resolution.Width >= resolution.Height);
		}

		/// <summary>
		/// (x &amp; f) == f tests that every bit of f is set; callers pass single bits, never None.
		/// </summary>
		private bool _is_resolution_flag_on(TemplateFilterCondition.Resolution testFlag)
		{
			return (this._resolution & testFlag) == testFlag;
		}

		/// <summary>
		/// Sets with OR and clears with XOR. XOR only clears when the flag is on, so this must be
		/// called with select false only for a flag that is set; the Is... setters ensure this
		/// through their change guard.
		/// </summary>
		private void _set_resolution_flag(TemplateFilterCondition.Resolution flag, bool select)
		{
			if (select)
			{
				this._resolution |= flag;
				return;
			}
			this._resolution ^= flag;
		}

		private bool _is_orientation_flag_on(TemplateFilterCondition.Orientation testFlag)
		{
			return (this._orientation & testFlag) == testFlag;
		}

		/// <summary>
		/// Same OR/XOR scheme and precondition as _set_resolution_flag.
		/// </summary>
		private void _set_orientation_flag(TemplateFilterCondition.Orientation flag, bool select)
		{
			if (select)
			{
				this._orientation |= flag;
				return;
			}
			this._orientation ^= flag;
		}

		private bool _is_zone_count_on(TemplateFilterCondition.ZoneCount testFlag)
		{
			return (this._zonecount & testFlag) == testFlag;
		}

		/// <summary>
		/// Same OR/XOR scheme and precondition as _set_resolution_flag.
		/// </summary>
		private void _set_zone_count_flag(TemplateFilterCondition.ZoneCount flag, bool select)
		{
			if (select)
			{
				this._zonecount |= flag;
				return;
			}
			this._zonecount ^= flag;
		}

		private bool _is_design_type_on(TemplateFilterCondition.DesignType testFlag)
		{
			return (this._designtype & testFlag) == testFlag;
		}

		/// <summary>
		/// Same OR/XOR scheme and precondition as _set_resolution_flag.
		/// </summary>
		private void _set_design_type_flag(TemplateFilterCondition.DesignType flag, bool select)
		{
			if (select)
			{
				this._designtype |= flag;
				return;
			}
			this._designtype ^= flag;
		}
	}
}
