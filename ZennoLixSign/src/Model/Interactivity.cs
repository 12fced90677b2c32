/*
 * Stores the interactivity settings of one item, reads and writes them as an
 * "interactivitysetting" XML element, and calls Notify from each property setter when a value
 * actually changes. Load and Save use the same element names and the same rule: index, button
 * effect, blink interval and apply-to-all exist only in GPIO_BUTTON mode. Clone copies every
 * setting including the UUID, and Duplicate builds on it with a fresh UUID and no Content. The
 * rest of the file holds small model types: a serializable Logo wrapper, an abstract Observer, and
 * immutable or plain argument holders.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Xml.Serialization;
using ZennoLix.Sign.Model.Playloops;

using Newtonsoft.Json;

namespace ZennoLix.Sign.Model
{
    public class InteractivitySetting : Decorator, ICloneable
    {
        /// <summary>
        /// The default for _index, so a setting that never loaded or set an index reports -1.
        /// </summary>
        public static int InteractivityIndex_None = -1;
        public static double DefaultBlinkInterval = 0.5;

        private InteractivityMode _mode;
		private PlaybackBehavior _behavior;
		private ButtonEffect _buttoneffect;
        private string _name = string.Empty;
        private int _index = InteractivityIndex_None;
        private bool _interruptable = true;
        private double _buttoneffect_blink_interval = DefaultBlinkInterval;
        private bool _buttoneffect_apply_to_all = true;

        #region Public Method

        public InteractivitySetting() { }
        public InteractivitySetting(Guid id) { UUID = id; }

		public override bool Load(XmlNode root, CultureInfo culture, string version)
		{
			XmlNode node = null;
			XmlNode child = null;

			// Load returns false when the id, mode or behavior element is missing or cannot be
			// parsed. UUID and Mode may already have been assigned by then, so a false return can
			// leave the object partly changed.
			node = root.SelectSingleNode("interactivitysetting");
			if (node == null) return false;

			child = node.SelectSingleNode("id");
			if (child == null) return false;

			try
			{
				UUID = new Guid(child.InnerText);
			}
			catch
			{
				return false;
			}

			child = node.SelectSingleNode("mode");
			if (child == null) return false;

			InteractivityMode mode;
			// Enum.TryParse also accepts a numeric string such as "2" and maps it to that
			// underlying value.
			if (!Enum.TryParse(child.InnerText, out mode)) return false;

			Mode = mode;

			// 2014-03-02
			// Only the interactivity setting of mode GPIO_BUTTON will have buttom effect.
			ButtonEffect effect;
			// Index, button effect, blink interval and apply-to-all are only read for
			// GPIO_BUTTON; in any other mode they keep their current values, which Save likewise
			// never writes for that mode.
			if (Mode == InteractivityMode.GPIO_BUTTON) {
				// Unlike the id, a malformed index, interval or boolean here throws from Convert
				// and is not turned into a false return.
				child = node.SelectSingleNode("interactivityindex");
				if (child != null)
					InteractivityIndex = Convert.ToInt32(child.InnerText);

				child = node.SelectSingleNode("buttoneffect");
				if (child != null && Enum.TryParse(child.InnerText, out effect))
					ButtonEffect = effect;

				// This tests the effect just loaded, or the earlier value when the buttoneffect
				// element was absent or unparsable. An interval is read only for Blink, matching
				// Save, which writes blinkinterval only in that case.
				if (ButtonEffect == ButtonEffect.Blink)
				{
					child = node.SelectSingleNode("blinkinterval");
					if (child != null)
						ButtonEffectBlinkInterval = Convert.ToDouble(child.InnerText);
				}

				// Either element spelling is accepted; Save always writes the first one.
				child = node.SelectSingleNode("buttoneffecToAll") ?? node.SelectSingleNode("buttonEffecToAll");
				if (child != null)
					ButtonEffectApplyToAll = Convert.ToBoolean(child.InnerText);
			}

			// Interruptable is optional. When it is absent, the current value stays, which is true
			// by default.
			child = node.SelectSingleNode("interruptable");
			if (child != null) Interruptable = Convert.ToBoolean(child.InnerText);

			child = node.SelectSingleNode("behavior");
			if (child == null) return false;

			PlaybackBehavior behavior;
			if (!Enum.TryParse(child.InnerText, out behavior)) return false;

			Behavior = behavior;

			return true;
		}
		/// <summary>
		/// Name is neither written here nor read by Load, so it survives only through Clone. Save
		/// always appends a new element to root and does not replace an existing one.
		/// </summary>
		public override void Save(XmlDocument xmldoc, XmlNode root, CultureInfo culture)
		{
			XmlNode node = xmldoc.CreateElement("interactivitysetting");
			XmlNode child = null;

			child = xmldoc.CreateElement("id");
			child.InnerText = UUID.ToString();
			node.AppendChild(child);

			child = xmldoc.CreateElement("mode");
			child.InnerText = Mode.ToString();
			node.AppendChild(child);

			if (Mode == InteractivityMode.GPIO_BUTTON) // 2014-03-02 
			{
				child = xmldoc.CreateElement("interactivityindex");
				child.InnerText = InteractivityIndex.ToString();
				node.AppendChild(child);

				child = xmldoc.CreateElement("buttoneffect");
				child.InnerText = ButtonEffect.ToString();
				node.AppendChild(child);

				if (ButtonEffect == ButtonEffect.Blink)
				{
					child = xmldoc.CreateElement("blinkinterval");
					child.InnerText = ButtonEffectBlinkInterval.ToString();
					node.AppendChild(child);
				}

				child = xmldoc.CreateElement("buttoneffecToAll");
				child.InnerText = ButtonEffectApplyToAll.ToString();
				node.AppendChild(child);
			}

			child = xmldoc.CreateElement("interruptable");
			child.InnerText = Interruptable.ToString();
			node.AppendChild(child);

			child = xmldoc.CreateElement("behavior");
			child.InnerText = Behavior.ToString();
			node.AppendChild(child);

            root.AppendChild(node);
		}

        /// <summary>
        /// The copy keeps the same UUID and references the same Content. Setting properties in the
        /// initializer triggers Notify on the new object for each value that differs from its
        /// defaults.
        /// </summary>
        public object Clone()
        {
            return new InteractivitySetting(this.UUID)
            {
                Name = this.Name,
                Mode = this.Mode,
                InteractivityIndex = this.InteractivityIndex,
                Interruptable = this.Interruptable,
				Behavior = this.Behavior,
				ButtonEffect = this.ButtonEffect,
				ButtonEffectBlinkInterval = this.ButtonEffectBlinkInterval,
                ButtonEffectApplyToAll = this.ButtonEffectApplyToAll, 
                Content = this.Content
            };
        }

        /// <summary>
        /// A copy under a new identity with Content cleared, for adding alongside the source rather
        /// than replacing it.
        /// </summary>
        public InteractivitySetting Duplicate()
        {
            InteractivitySetting result = (InteractivitySetting)this.Clone();
            result.UUID = Guid.NewGuid();
            result.Content = null;

            return result;
        }

        #endregion

        #region Public Property

        public string Name
        {
            get { return _name; }

            set
            {
                // This guard makes assigning an unchanged value a no-op, so Notify fires only on a
                // real change; every setter below follows the same pattern.
                if (value == _name) return;
                _name = value;
                Notify(null);
            }
        }

        public InteractivityMode Mode
		{
			get { return _mode; }

			set
			{
				if (value == _mode) return;
				_mode = value;
				Notify(null);
			}
		}

		public int InteractivityIndex
		{
			get { return _index; }

			set
			{
				if (value == _index) return;
				_index = value;
				Notify(null);
			}
		}

		public bool Interruptable
		{
			get { return _interruptable; }

			set
            {
                if (value == _interruptable) return;
                _interruptable = value;
                Notify(null);
            }
        }

		public PlaybackBehavior Behavior
		{
			get { return _behavior; }

			set
			{
				if (value == _behavior) return;
				_behavior = value;
				Notify(null);
			}
		}

        public ButtonEffect ButtonEffect
        {
            get { return _buttoneffect; }

            set
            {
                if (value == _buttoneffect) return;
                _buttoneffect = value;
                Notify(null);
            }
        }

        public double ButtonEffectBlinkInterval
        {
            get { return _buttoneffect_blink_interval; }
            set
            {
                // The comparison is exact floating-point equality, so any difference, however
                // small, counts as a change.
                if (value == _buttoneffect_blink_interval) return;
                _buttoneffect_blink_interval = value;
                Notify(null);
            }
        }

        public bool ButtonEffectApplyToAll
        {
            get { return _buttoneffect_apply_to_all; }

            set
            {
                if (value == _buttoneffect_apply_to_all)
                    return;

                _buttoneffect_apply_to_all = value;
                Notify(null);
            }
        }

        #endregion
	}

    #region Logo Playit 2015-05-25

    /// <summary>
    /// Under XmlSerializer, Item is written as an "ImagePlayitem" element.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(Logo))]
    public class Logo
    {
        public Logo()
        {
            // set the default value.
            this.Item = null;
        }

        [XmlElement("ImagePlayitem", typeof(Playloops.ImagePlayitem))]
        public Playloops.ImagePlayitem Item { get; set; }

        #region Serialization/De-serialization

        /// <summary>
        /// The copy is made by serializing this instance with GenericSerializer and deserializing
        /// the text into a new Logo, so anything in Item that does not survive that round trip is
        /// lost.
        /// </summary>
        public Logo Clone()
        {
            string serialized_item = GenericSerializer.Serialize(this);
            Logo item = GenericSerializer.Deserialize<Logo>(serialized_item);
            return item;
        }

        #endregion
    }

    #endregion

    #region Observer 2014-05-29

    /// <summary>
    /// Subclasses receive the Subject that changed and an extra argument whose meaning is up to the
    /// caller.
    /// </summary>
    public abstract class Observer
    {
        public abstract void Update(Subject theChangedSubject, object param);
    }

    #endregion

    #region PlaylistCreationParameter Class 2014-08-06

    /// <summary>
    /// Both values are fixed at construction because the setters are private.
    /// </summary>
    public class PlaylistCreationParameter
    {
        public string Name { get; private set; }
        public PlaylistFuncFilter FuncFilter { get; private set; }

        public PlaylistCreationParameter(string name, PlaylistFuncFilter funcFilter)
        {
            Name = name;
            FuncFilter = funcFilter;
        }
    }

    #endregion


    #region PlaylistBackupEventArgs Class 2014-08-07

    /// <summary>
    /// Carries a backup status and message, both fixed at construction.
    /// </summary>
    public class PlaylistBackupEventArgs : EventArgs
    {
        public Manager.Backup.BackupStatus BackupStatus { get; private set; }
        public string Message { get; private set; }

        public PlaylistBackupEventArgs(Manager.Backup.BackupStatus status, string msg)
        {
            BackupStatus = status;
            Message = msg;
        }
    }

    #endregion

    #region LEDSettingUpdateEventArgs Class 2015-04-29

    /// <summary>
    /// Unlike the other argument classes, both properties have public setters, so a handler can
    /// change them after construction. The constructor takes the enabled flag before the mode.
    /// </summary>
    public class LEDSettingUpdateEventArgs : EventArgs
    {
        public LEDMode CurrentLEDMode { get; set; }
        public bool IsEnabled { get; set; }

        public LEDSettingUpdateEventArgs(bool isEnable, LEDMode currentMode)
        {
            IsEnabled = isEnable;
            CurrentLEDMode = currentMode;
        }
    }

    #endregion
}
