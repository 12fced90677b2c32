/*
 * Wraps an InteractivitySetting as a view object. Every getter returns a fixed default when no
 * setting is held, and every setter writes straight to the setting without a null check, so a
 * setting must be present before assigning. The defaults are GPIO_BUTTON mode, no index,
 * interruptable, play once, blink effect, the default blink interval and apply-to-all.
 * ParamToBeAdded pairs an add mode with an untyped parameter.
 */
using ZennoLix.Sign.Model;
using System;
using System.Drawing;

namespace ZennoLix.Sign.Manager.Utility
{
    public class InteractivityInfo
    {
        InteractivitySetting _setting;

        public static int InteractivityIndexNone { get { return InteractivitySetting.InteractivityIndex_None; } }
        public static double DefaultBlinkInterval { get { return InteractivitySetting.DefaultBlinkInterval; } }
        /// <summary>
        /// Keeps the given setting by reference, so writes through this wrapper change the caller's
        /// object. SlideInfo passes decorators from its own cloned content, so edits land in that
        /// slide's content tree.
        /// </summary>
        public InteractivityInfo(InteractivitySetting setting)
        {
            _setting = setting;
        }
        /// <summary>
        /// Builds a new setting for the given id rather than wrapping an existing one.
        /// </summary>
        public InteractivityInfo(Guid id)
        {
            _setting = new InteractivitySetting(id);
        }

        public Guid UUID
        {
            get
            {
                // An absent setting reads as Guid.Empty, matching the other wrappers.
                return _setting == null ? Guid.Empty : _setting.UUID;
            }
        }

        public string Name
        {
            get
            {
                if (_setting == null)
                    return string.Empty;

                return _setting.Name;
            }
            set
            {
                _setting.Name = value;
            }
        }

        public InteractivityMode Mode
        {
            get
            {
                if (_setting == null)
                    return InteractivityMode.GPIO_BUTTON;

                return _setting.Mode;
            }
            set
            {
                _setting.Mode = value;
            }
        }

        public int InteractivityIndex
        {
            get
            {
                if (_setting == null)
                    return InteractivitySetting.InteractivityIndex_None;

                return _setting.InteractivityIndex;
            }
            set
            {
                _setting.InteractivityIndex = value;
            }
        }

        public bool Interruptable
        {
            get
            {
                if (_setting == null)
                    return true;

                return _setting.Interruptable;
            }
            set
            {
                _setting.Interruptable = value;
            }
        }

        public PlaybackBehavior Behavior
        {
            get
            {
                if (_setting == null)
                    return PlaybackBehavior.Once;

                return _setting.Behavior;
            }
            set
            {
                _setting.Behavior = value;
            }
        }

        public ButtonEffect ButtonEffect
        {
            get
            {
                if (_setting == null)
                    return ButtonEffect.Blink;

                return _setting.ButtonEffect;
            }
            set
            {
                _setting.ButtonEffect = value;
            }
        }

        public double ButtonEffectBlinkInterval
        {
            get
            {
                if (_setting == null)
                    return InteractivitySetting.DefaultBlinkInterval;

                return _setting.ButtonEffectBlinkInterval;
            }
            set
            {
                _setting.ButtonEffectBlinkInterval = value;
            }
        }

        public bool ButtonEffectApplyToAll
        {
            get
            {
                if (_setting == null)
                    return true;

                return _setting.ButtonEffectApplyToAll;
            }
            set
            {
                _setting.ButtonEffectApplyToAll = value;
            }
        }

        /// <summary>
        /// The image taken from the setting is disposed when the using block ends, so the caller
        /// receives a clone that it owns and must dispose. The result is null when there is no
        /// setting or no image.
        /// </summary>
        public Image Thumbnail
        {
            get
            {
                if (_setting != null)
                    using (Image img = _setting.Thumbnail)
                        if (img != null)
                            return img.Clone() as Image;

                return null;
            }
        }

        /// <summary>
        /// Clone wraps the setting's Clone result cast to InteractivitySetting, and Duplicate wraps
        /// the setting's Duplicate result. Both need a non-null setting.
        /// </summary>
        public InteractivityInfo Clone()
        {
            InteractivityInfo actInfo = new InteractivityInfo((InteractivitySetting)_setting.Clone());
            return actInfo;
        }

        public InteractivityInfo Duplicate()
        {
            InteractivityInfo actInfo = new InteractivityInfo(_setting.Duplicate());
            return actInfo;
        }
    }

    /// <summary>
    /// Immutable pair: the mode and the parameter are set only in the constructor and exposed
    /// read-only.
    /// </summary>
    class ParamToBeAdded
    {
        EnumAddMode _mode;
        object _param;

        public ParamToBeAdded(EnumAddMode addmode, object param)
        {
            _mode = addmode;
            _param = param;
        }

        public EnumAddMode Mode { get { return _mode; } }

        public object Param { get { return _param; } }
    }
}
