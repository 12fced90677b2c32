/*
 * Holds one widget preference read from configuration: its stored value, default, type, flags,
 * help texts and a map of allowed options. It raises PropertyChanged for each property that
 * actually changes, so bound views update. Only Value and DisplayValue are publicly settable; the
 * rest are set inside the assembly. Options maps stored values to the text shown for them, and
 * DisplayValue translates in both directions through that map. Clone builds an independent copy
 * that includes a fresh Options dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;


namespace ZennoLix.Sign.Model
{
    public class PreferenceInfo : ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// The key is the stored value and the value is the display text, e.g. "1" → "Red".
        /// </summary>
        private Dictionary<string, string> _options = new Dictionary<string,string>();
        private string _name;
        private string _value;
        private string _tooltip = string.Empty;
        private string _note;
        private PreferenceType _enumPreferenceType;
        private string _default;
        private bool _readonly;
        private bool _mandatory;
        private bool _preview_bgcolor;




        public string Name
        {
            get
            {
                return _name;
            }
            internal set
            {
                 if(_name != value)
                 {
                     _name = value;
                     this.OnPropertyChanged("Name");
                 }
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // A read-only preference ignores every write, so its value must be set before
                // ReadOnly is turned on; Clone and the widget config loader both follow this
                // order.
                if (this.ReadOnly)
                {
                    return;
                }
                // Null is ignored, so Value can't be cleared back to null once it is set.
                // DisplayValue is announced too because it is derived from Value.
                if (_value != value && value != null)
                {
                    _value = value;
                    this.OnPropertyChanged("Value");
                    this.OnPropertyChanged("DisplayValue");
                }
            }
        }

        public string Default
        {
            get
            {
                return _default;
            }
            internal set
            {
                if (_default != value)
                {
                    _default = value;
                    this.OnPropertyChanged("Default");
                }
            }
        }

        public PreferenceType PreferenceType
        {
            get
            {
                return _enumPreferenceType;
            }
            internal set
            {
                if(_enumPreferenceType != value)
                {
                    _enumPreferenceType = value;
                    this.OnPropertyChanged("PreferenceType");
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy; callers fill it directly, and changes made this
        /// way raise no PropertyChanged.
        /// </summary>
        public Dictionary<string, string> Options
        {
            get
            {
                return _options;
            }
        }

        public string DisplayValue
        {
            get
            {
                // A value without a matching option, such as free text, is shown as it is.
                if (Value != null && _options.ContainsKey(Value))
                {
                    return _options[Value];
                }
                return Value;
            }
            set
            {
                var displayvalue = value;
                try
                {
                    // Single throws InvalidOperationException when no option, or more than one
                    // option, shows this text; the text itself is then stored. E.g. with
                    // {"1":"Red"}, setting "Red" stores "1" and setting "Blue" stores "Blue".
                    var pair = _options.Single((x) => x.Value == value);
                    displayvalue = pair.Key;
                }
                catch (InvalidOperationException)
                {
                }


                // This goes through Value, so the ReadOnly and null rules still apply.
                Value = displayvalue;
            }
        }

        public bool ReadOnly
        {
            get
            {
                return _readonly;
            }
            internal set
            {
                if(_readonly!=value)
                {
                    _readonly = value;
                    this.OnPropertyChanged("ReadOnly");
                }
            }
        }

        public bool Mandatory
        {
            get
            {
                return _mandatory;
            }
            internal set
            {
                if(_mandatory != value)
                {
                    _mandatory= value;
                    this.OnPropertyChanged("Mandatory");
                }
            }
        }

        public string Tooltip
        {
            get
            {
                return _tooltip;
            }
            internal set
            {
                if (_tooltip != value)
                {
                    _tooltip = value;
                    this.OnPropertyChanged("Tooltip");
                }
            }
        }

        public string Note
        {
            get
            {
                return _note;
            }
            internal set
            {
                if (_note != value)
                {
                    _note = value;
                    this.OnPropertyChanged("Note");
                }
            }
        }

        public bool IsPreviewBgColor
        {
            get
            {
                return _preview_bgcolor;
            }
            internal set
            {
                if (_preview_bgcolor != value)
                {
                    _preview_bgcolor = value;
                    this.OnPropertyChanged("IsPreviewBgColor");
                }
            }
        }


        public object Clone()
        {
            var copy = new PreferenceInfo();
            copy.Name = this.Name;
            // Value is copied before ReadOnly; in the other order a read-only source would leave
            // the copy's Value null.
            copy.Value = this.Value;
            copy.Default = this.Default;
            copy.PreferenceType = this.PreferenceType;
            copy.ReadOnly = this.ReadOnly;
            copy.Mandatory = this.Mandatory;
            copy.Tooltip = this.Tooltip;
            copy.IsPreviewBgColor = this.IsPreviewBgColor;
            copy.Note = this.Note;
            // Options entries are added one by one, so the copy gets its own dictionary.
            foreach (var option in this.Options)
            {
                copy.Options.Add(option.Key, option.Value);
            }

            return copy;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber removed between the check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }
}
