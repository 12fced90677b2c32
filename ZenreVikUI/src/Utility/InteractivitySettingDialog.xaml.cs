namespace ZenreVik.UI.Utility
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.ComponentModel;
  using ZenreVik.UI.Utility.Adapter;
  using ZennoLix.Sign.Model;
  using ZennoLix.Sign.Translator;
  using ZennoLix.Sign.Utility;
  using ZennoLix.Sign.Manager.Utility;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Interaction logic for InteractivitySettingDialog.xaml
  /// </summary>
  public partial class InteractivitySettingDialog : Window, INotifyPropertyChanged
  {
    /// <summary>
    /// _infoOriginal is the caller's object and is written only on OK, through UpdateSetting.
    /// _infoModified is the copy the controls edit.
    /// </summary>
    private WrapInteractivityInfo _infoOriginal;
    private WrapInteractivityInfo _infoModified;
    private bool _isNewInteractivitySetting;

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string name) {
      if (this.PropertyChanged != null) {
        this.PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }

    /// <summary>
    /// Contructor
    /// </summary>
    /// <param name="info"></param>
    public InteractivitySettingDialog(WrapInteractivityInfo info)
    {
      _infoOriginal= info;
      // Edits go to a clone, so Cancel leaves the caller's info unchanged.
      _infoModified = _infoOriginal.Clone();

      // A UUID that is not yet in the slide's interactivity list marks this as a new setting.
      if (_infoOriginal.SlideInfo.Interactivity.FirstOrDefault(a => a.UUID == _infoOriginal.UUID) == null) {
        _isNewInteractivitySetting = true;
        //
        // If we are adding new interactivity, and menu index is used by others.
        //
        var indexes = ManagerService.EditInfoManager.InteractivityIndexInUse(_infoOriginal.SlideInfo);
        // A new setting must not reuse a trigger number that another entry on the slide holds. It
        // drops to InteractivityIndexNone, and for simple triggers _adjust_info then picks a free
        // number.
        if (indexes.Contains(_infoModified.InteractivityIndex)) {
          _infoModified.InteractivityIndex = WrapInteractivityInfo.InteractivityIndexNone;
        }

        //
        // Reset triggering mode if there is "return to default settings".
        //
        if (_infoModified.InteractivityMode == InteractivityMode.AUDIENCE) {
          // A slide keeps at most one return-to-default entry, so a second new one falls back to a
          // simple trigger.
          var existedReturnToDefault = _infoOriginal.SlideInfo.Interactivity.
            FirstOrDefault(x=>x.Mode == InteractivityMode.AUDIENCE);
          if (existedReturnToDefault  != null) {
            _infoModified.InteractivityMode = InteractivityMode.GPIO_BUTTON;
          }
        }
      }

      // Adjusting runs before DataContext and InitializeComponent, so the bindings first see
      // values that are already consistent.
      this._adjust_info();
      this.DataContext = _infoModified;

      this.InitializeComponent();
    }

    /// <summary>
    /// Event handler of _infoModified
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void _infoModified_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "InteractivityMode" || e.PropertyName == "InteractivityIndex" ||
        e.PropertyName == "Interruptable") 
      {
        _adjust_info();
      }
    }

    /// <summary>
    /// Interactivity types that can be shown in type selector.
    /// </summary>
    public List<string> ValidTriggerTypes
    {
      get
      {
        var types =  new List<string>();
        try {
          var slideInfo = _infoModified.SlideInfo;
          if (slideInfo != null) {
            types.Add(ManagerService.LangManager.Text("Header.Trigger.Type.SimpleTrigger"));

            bool hasReturnToDefaultTriggering = false;
            var uuid = _infoModified.UUID;
            foreach (var info in slideInfo.Interactivity) {
              // The entry's own UUID is skipped, so editing the existing return-to-default entry
              // still offers its own type.
              if (info.Mode == InteractivityMode.AUDIENCE && info.UUID != uuid) {
                hasReturnToDefaultTriggering = true;
                break;
              }
            }
            // The second type is offered only while no other entry on the slide uses
            // ReturnToDefaultTrigger.
            if (!hasReturnToDefaultTriggering) {
              types.Add(ManagerService.LangManager.Text("Header.Trigger.Type.MotionSensor"));
            }
          }
        }
        catch {
          // Any failure yields an empty list rather than an exception thrown from a binding
          // getter.
          types.Clear();
        }
        return types;
      }
    }

    /// <summary>
    /// Options of trigger number in setting dialog
    /// </summary>
    public List<int> TriggerNumberOptions
    {
      get
      {
        // Capped again at GPIO_MAX_COUNT, so the combo never lists a number above it, even when
        // Settings.MaxGPIOCount is larger.
        return ValidTriggerNumbers.FindAll((num) => { return num <= PlaylistTranslatorConstant.GPIO_MAX_COUNT; });
      }
    }

    /// <summary>
    /// Triggered number.
    /// </summary>
    private List<int> ValidTriggerNumbers
    {
      get
      {
        var indexes = new List<int>();
        try {
          //
          // Find all occupied trigger numbers.
          //
          var occupied = ManagerService.EditInfoManager.InteractivityIndexInUse(_infoModified.SlideInfo);
          // Trigger numbers run from 1 to MaxGPIOCount. For example, max 4 with 2 occupied gives
          // 1, 3, 4.
          for (int i=1; i<=ManagerService.Settings.MaxGPIOCount; i++) {
            // When an existing entry is edited, its own original number stays selectable even
            // though it is in use.
            if (!occupied.Contains(i) ||
              (i == _infoOriginal.InteractivityIndex && _isNewInteractivitySetting == false))  // When you are trying to update interactivity setting.
            {
              indexes.Add(i);
            }
          }
        }
        catch {
          indexes.Clear();
        }
        return indexes;
      }
    }

    /// <summary>
    /// OK clicked handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OKCancel_OkClick(object sender, RoutedEventArgs e)
    {
      // _update_original_info always returns true, so OK always closes with DialogResult true.
      this.DialogResult = _update_original_info();
      this.Close();
    }

    /// <summary>
    /// Cancel clicked handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OKCancel_CancelClick(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

    /// <summary>
    /// Update settings.
    /// </summary>
    /// <returns></returns>
    private bool _update_original_info()
    {
      _infoOriginal.UpdateSetting(_infoModified);
      return true;
    }

    /// <summary>
    /// Adjust setting infomation
    /// </summary>
    private void _adjust_info()
    {
      // Keeps _infoModified consistent after the constructor and after each change to mode, index
      // or Interruptable.
      switch (_infoModified.InteractivityMode) {
        case InteractivityMode.GPIO_BUTTON: {
            //
            // Assure the validity of trigger number;
            //
            if (!this.ValidTriggerNumbers.Contains(_infoModified.InteractivityIndex)) {
              //
              // Try to recover old setting
              //
              if (ValidTriggerNumbers.Contains(_infoOriginal.InteractivityIndex)) {
                _infoModified.InteractivityIndex = _infoOriginal.InteractivityIndex; 
              }
              //
              // If invalid, choose any valid options.
              //
              else if (ValidTriggerNumbers.Count > 0) {
                _infoModified.InteractivityIndex = ValidTriggerNumbers[0];
              }
            }
            //
            // Wheather to return to default setting after it plays.
            //
            if (!_infoModified.Interruptable) {
              // A simple trigger that cannot be interrupted always returns to default after it
              // plays.
              _infoModified.LoopBackToDefault = true;
            }
            break;
          }
        case InteractivityMode.AUDIENCE: {
            //
            // You must return to default after it plays.
            //
            _infoModified.LoopBackToDefault = true;
            //
            // This interactivity is always interruptable.
            //
            _infoModified.Interruptable = true;
            //
            // Set trigger number to 0.
            //
            _infoModified.InteractivityIndex = WrapInteractivityInfo.InteractivityIndexNone;

            break;
          }
       }
    }

    /// <summary>
    /// Loaded event handler of this
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void This_Loaded(object sender, RoutedEventArgs e)
    {
      // The handler is attached only while the window is loaded, so the adjustments made in the
      // constructor do not run through it.
      _infoModified.PropertyChanged += this._infoModified_PropertyChanged;
    }

    /// <summary>
    /// Unloaded event handler of this
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void This_Unloaded(object sender, RoutedEventArgs e)
    {
      _infoModified.PropertyChanged -= this._infoModified_PropertyChanged;
    }

    
  }
}
