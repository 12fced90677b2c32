/*
 * Holds bulk settings, a duration and a fill mode each with a check flag, for one playitem type,
 * and reports changes to data binding. The constructor uses the item type to choose which settings
 * are offered: video hides duration, widget hides fill mode, and image adds a crop option.
 * FillMode converts between the stored enum and localized header text in both directions, asking
 * the language manager on every get and set. Count only drives IsShown, which turns true once two
 * or more items are counted.
 */
namespace ZenreVik.UI.Utility
{
  using System;
  using System.ComponentModel;

  using ZennoLix.Sign.Model;
  using ZennoLix.Sign.Model.Playloops;
  using ZennoLix.Sign.Manager.Utility;
  using ZennoLix.Sign.Utility;
  using ZenreVik.UI.Utility.Adapter;

  public class GlobalPlayitemSetting : INotifyPropertyChanged
  {
    /// <summary>
    /// Defaults of 7 and stretch fill apply until the bound view sets other values.
    /// </summary>
    private int _duration = 7;
    private FillOption _fillOption = FillOption.Strech;
    private int _count = 0;
    private bool _isCheckDuration;
    private bool _isCheckFillMode;
    private Type _type;

    #region Properties

    public bool IsShown
    {
      get 
      {
        // A count of 0 or 1 gives false and 2 or more gives true.
        if (_count <= 1) {
          return false;
        }
        return true;
      }
    }

    public bool ShowDurationSetting { get; set; }
    public bool IsCheckDuration
    {
      get { return _isCheckDuration; }
      set { _isCheckDuration = value; OnPropertyChanged("IsCheckDuration"); }
    }

    public int Duration
    {
      get { return _duration; }
      set
      {
        // Raises a change only when the value differs, while the check flags raise on every set.
        if (_duration != value) {
          _duration = value;
          OnPropertyChanged("Duration");
        }
      }
    }

    public bool ShowFillModeSetting { get; set; }
    public bool IsCheckFillMode
    {
      get { return _isCheckFillMode; }
      set { _isCheckFillMode = value; OnPropertyChanged("IsCheckFillMode"); }
    }

    public string FillMode
    {
      get 
      {
        switch (_fillOption) {
          case FillOption.Fit:
            return ManagerService.LangManager.Text("Header.Fit"); 
          case FillOption.Strech:
            return ManagerService.LangManager.Text("Header.Stretch"); 
          case FillOption.Crop:
            return ManagerService.LangManager.Text("Header.Crop");
          default:
            return string.Empty;
        }
      }
      // Text that matches none of the three localized headers leaves _fillOption unchanged but
      // still raises FillMode, so the view reads back the current option text.
      set {
        if (value == ManagerService.LangManager.Text("Header.Fit")) {
          _fillOption = FillOption.Fit;
        }
        else if (value == ManagerService.LangManager.Text("Header.Stretch")) {
          _fillOption = FillOption.Strech;
        } 
        else if (value == ManagerService.LangManager.Text("Header.Crop")) {
          _fillOption = FillOption.Crop;
        }
        OnPropertyChanged("FillMode"); 
      }
    }
    public bool ShowCropOption { get; set; }

    public int Count
    {
      get { return _count; }
      // Raises IsShown rather than Count, because IsShown is derived from _count.
      set { _count = value; OnPropertyChanged("IsShown"); }
    }

    public string Name
    {
      get
      {
        return WrapPlayitem.GetTypeName(_type);
      }
    }

    public string DurationText { get {

      // PowerPoint items get a slide-specific duration label, and every other type gets the
      // general one.
      if (_type == typeof(PowerPointPlayitem)) {
        return ManagerService.LangManager.Text("Header.UnspecifiedSlide.Duration");
      }
      else {
        return ManagerService.LangManager.Text("Header.Duration");
      }
      } }
    #endregion

    #region Contructors

    public GlobalPlayitemSetting(Type itemType)
    {
      _type = itemType;
      // Both settings start visible and at most one is turned off per type; ShowCropOption stays
      // false for every type except images.
      this.ShowDurationSetting = this.ShowFillModeSetting =  true;
     
      if (itemType == typeof(VideoPlayitem)) {
        this.ShowDurationSetting = false;
      }
      else if (itemType == typeof(WidgetPlayitem)) {
        this.ShowFillModeSetting = false;
      }
      else if (itemType == typeof(ImagePlayitem)){
        this.ShowCropOption = true;
      }
    }

    #endregion

    #region Property changes
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Does nothing when no handler is subscribed.
    /// </summary>
    protected void OnPropertyChanged(string name)
		{
			if (this.PropertyChanged != null) {
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
    }
    #endregion
  }
}
