/*
 * Adapts an InteractivityInfo trigger that belongs to a SlideInfo into a bindable object: each
 * setter writes through to the wrapped content and raises PropertyChanged for the property and for
 * any display text derived from it. Getters fall back to fixed defaults when no content is
 * wrapped, but setters write to the content directly, so a content object is needed before any
 * value is set. Localized labels for the trigger mode and the button effect come from the language
 * manager, and CultureChange re-raises them after a language switch. Clone and UpdateSetting
 * support editing a copy and then copying its values back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media.Imaging;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;

namespace ZenreVik.UI.Utility.Adapter
{
    public class WrapInteractivityInfo : INotifyPropertyChanged, ZennoLix.Sign.Utility.ValueConverter.IDynamicImage
    {
        #region 實作 INotifyPropertyChanged 之必須元件
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        /// <summary>
        /// The slide this trigger belongs to; it is passed on unchanged to clones.
        /// </summary>
        private SlideInfo _slideinfo = null;
        private InteractivityInfo _content = null;

        /// <summary>
        /// Re-exposed from InteractivityInfo so code holding only this wrapper can reach the marker
        /// and the default.
        /// </summary>
        public static int InteractivityIndexNone { get { return InteractivityInfo.InteractivityIndexNone; } }
        public static double DefaultBlinkInterval { get { return InteractivityInfo.DefaultBlinkInterval; } }
        
        #region 建構子

        /// <summary>
        /// Converts the content's thumbnail into a WPF BitmapSource of the given width. The
        /// thumbnail is read through an as-cast, so a thumbnail that is not a Bitmap reaches the
        /// converter as null.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource CreateImage(int width)
        {
            using (Bitmap image = Thumbnail as Bitmap)
            {
                return CommonAPIs.BitmapToBitmapSource(image, width);
            }
        }

        /// <summary>
        /// 新增模式
        /// </summary>
        public WrapInteractivityInfo(SlideInfo s)
        {
            _slideinfo = s;
            // Creates a new trigger with a freshly generated identity.
            _content = new InteractivityInfo(Guid.NewGuid());
        }

        /// <summary>
        /// 編輯模式
        /// </summary>
        public WrapInteractivityInfo(SlideInfo s, InteractivityInfo info)
        {
            _slideinfo = s;
            _content = info;
        }
        #endregion

        /// <summary>
        /// Raises only the properties whose text comes from the language manager, so bindings read
        /// them again in the new language.
        /// </summary>
        public void CultureChange()
        {
            OnPropertyChanged("DisplayName");
            OnPropertyChanged("InteractivityType");
            OnPropertyChanged("ButtonEffectType");
        }

        /// <summary>
        /// Guid.Empty stands for "no content wrapped".
        /// </summary>
        public Guid UUID { get { return _content == null ? Guid.Empty : _content.UUID; } }
        public SlideInfo SlideInfo { get { return _slideinfo; } }
        public InteractivityInfo Content { get { return _content; } }
        
        #region Setting 所有欄位

        public string Name
        {
            get { return _content == null ? string.Empty : _content.Name; }
            set
            {
                // Raises nothing when the value is unchanged. DisplayName is raised too, because
                // it is derived from Name.
                if (Name == value) return;
                _content.Name = value;
                OnPropertyChanged("Name");
                OnPropertyChanged("DisplayName");
            }
        }

        public string DisplayName
        {
            get
            {
                string name = Name;
                // An empty or null name shows a localized placeholder instead.
                return string.IsNullOrEmpty(name) ? ManagerService.LangManager.Text("Header.EmptyTriggerName") : name;
            }
        }

        public Image Thumbnail { get { return Content == null ? null : Content.Thumbnail; } }
        
        public bool Interruptable
        {
            // Without content this reads as true; the same holds for ButtonEffectApplyToAll.
            get { return _content == null ? true : _content.Interruptable; }
            set
            {
                if (Interruptable == value) return;
                _content.Interruptable = value;
                OnPropertyChanged("Interruptable");
            }
        }

        /// <summary>
        /// Maps the bool onto Behavior: true is Once (back to default after one pass) and false is Loop. Any other
        /// Behavior value reads as false.
        /// </summary>
        public bool LoopBackToDefault
        {
            get { return _content == null ? true : _content.Behavior == PlaybackBehavior.Once; }
            set
            {
                if (LoopBackToDefault == value) return;
                _content.Behavior = value ? PlaybackBehavior.Once : PlaybackBehavior.Loop;
                OnPropertyChanged("LoopBackToDefault");
            }
        }

        public string InteractivityType
        {
            get
            {
                // Any exception from the language lookup gives an empty label, and so does a mode
                // with no case below.
                try
                {
                    switch (InteractivityMode)
                    {
                        case InteractivityMode.GPIO_BUTTON: return ManagerService.LangManager.Text("Header.Trigger.Type.SimpleTrigger");
                        case InteractivityMode.AUDIENCE: return ManagerService.LangManager.Text("Header.Trigger.Type.MotionSensor");
                    }                    
                }
                catch
                {
                    return string.Empty;
                }

                return string.Empty;
            }
            set
            {
                // The value is matched against the labels in the current language. A label from
                // another culture, or any other text, matches nothing and leaves the mode
                // unchanged.
                if (value == ManagerService.LangManager.Text("Header.Trigger.Type.SimpleTrigger"))
                    InteractivityMode = InteractivityMode.GPIO_BUTTON;
                else if (value == ManagerService.LangManager.Text("Header.Trigger.Type.MotionSensor"))
                    InteractivityMode = InteractivityMode.AUDIENCE;
            }
        }
        
        public string InteractivityImagePath
        {
            get
            {
                switch (InteractivityMode)
                {
                    // Pack URIs that point to image resources inside the application.
                    case InteractivityMode.GPIO_BUTTON: return "pack://application:,,,/AppData/images/icon_gpio.png";
                    case InteractivityMode.AUDIENCE: return "pack://application:,,,/AppData/images/icon_motion_sensor.png";
                }
                return string.Empty;
            }
        }

        public InteractivityMode InteractivityMode
        {
            get
            {
                // Without content the mode reads as GPIO_BUTTON.
                return _content == null ? InteractivityMode.GPIO_BUTTON : _content.Mode;
            }
            set
            {
                if (InteractivityMode == value) return;
                _content.Mode = value;
                OnPropertyChanged("InteractivityMode");
                // The icon path and the localized type label both depend on the mode, so they are
                // raised along with it.
                OnPropertyChanged("InteractivityImagePath");
                OnPropertyChanged("InteractivityType");
            }
        }

        public int InteractivityIndex
        {
            get
            {
                return _content == null ? InteractivityInfo.InteractivityIndexNone : _content.InteractivityIndex;
            }
            set
            {
                if (InteractivityIndex == value) return;
                _content.InteractivityIndex = value;
                OnPropertyChanged("InteractivityIndex");
            }
        }
        
        public string ButtonEffectType
        {
            get
            {
                try
                {
                    switch (ButtonEffect)
                    {
                        case ButtonEffect.Blink: return ManagerService.LangManager.Text("Header.Trigger.ButtunEffect.Blink");
                        case ButtonEffect.AlwaysOn: return ManagerService.LangManager.Text("Header.Trigger.ButtunEffect.AlwaysOn");
                        case ButtonEffect.AlwaysOff: return ManagerService.LangManager.Text("Header.Trigger.ButtunEffect.AlwaysOff");
                    }
                }
                catch
                {
                    return string.Empty;
                }

                return string.Empty;
            }
            set
            {
                // The effect can only be changed through its label while the trigger is in
                // GPIO_BUTTON mode. Other modes ignore the value.
                if (InteractivityMode != InteractivityMode.GPIO_BUTTON)
                    return;

                if (value == ManagerService.LangManager.Text("Header.Trigger.ButtunEffect.Blink"))
                    ButtonEffect = ButtonEffect.Blink;
                else if (value == ManagerService.LangManager.Text("Header.Trigger.ButtunEffect.AlwaysOn"))
                    ButtonEffect = ButtonEffect.AlwaysOn;
                else if (value == ManagerService.LangManager.Text("Header.Trigger.ButtunEffect.AlwaysOff"))
                    ButtonEffect = ButtonEffect.AlwaysOff;
            }
        }

        public ButtonEffect ButtonEffect
        {
            // Without content the effect reads as Blink.
            get { return _content == null ? ButtonEffect.Blink : _content.ButtonEffect; }
            set
            {
                // Unlike the other setters there is no equality check, so both notifications are
                // raised even when the value is the same.
                _content.ButtonEffect = value;
                OnPropertyChanged("ButtonEffect");
                OnPropertyChanged("ButtonEffectType");
            }
        }

        public double ButtonEffectBlinkInterval
        {
            get { return _content == null ? InteractivityInfo.DefaultBlinkInterval : _content.ButtonEffectBlinkInterval; }
            set
            {
                if (value == ButtonEffectBlinkInterval) return;
                _content.ButtonEffectBlinkInterval = value;
                OnPropertyChanged("ButtonEffectBlinkInterval");
            }
        }

        public bool ButtonEffectApplyToAll
        {
            get { return _content == null ? true : _content.ButtonEffectApplyToAll; }
            set
            {
                if (value == ButtonEffectApplyToAll) return;
                _content.ButtonEffectApplyToAll = value;
                OnPropertyChanged("ButtonEffectApplyToAll");
            }
        }
        #endregion

        public WrapInteractivityInfo Clone()
        {
            // Clones the content and wraps the copy with the same slide, so edits to the clone
            // leave this instance alone until UpdateSetting copies them back.
            InteractivityInfo info = _content.Clone();
            WrapInteractivityInfo instance = new WrapInteractivityInfo(_slideinfo, info);
            return instance;
        }

        /// <summary>
        /// Copies the values through the public setters, so notifications fire only for values that
        /// changed, except ButtonEffect, which always fires. ButtonEffect is assigned directly
        /// rather than through ButtonEffectType, so the GPIO_BUTTON check does not apply here.
        /// </summary>
        public void UpdateSetting(WrapInteractivityInfo setting)
        {
            Name = setting.Name;
            InteractivityMode = setting.InteractivityMode;
            InteractivityIndex = setting.InteractivityIndex;
            Interruptable = setting.Interruptable;
            LoopBackToDefault = setting.LoopBackToDefault;
            ButtonEffect = setting.ButtonEffect;
            ButtonEffectBlinkInterval = setting.ButtonEffectBlinkInterval;
            ButtonEffectApplyToAll = setting.ButtonEffectApplyToAll;
        }
	}
}
