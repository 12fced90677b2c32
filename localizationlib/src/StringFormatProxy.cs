using System;
using System.Globalization;
using System.Windows.Controls;

namespace ZennoLix.Localization
{
    /// <summary>
    /// A text formed from the language string Key, used as a format with Arguments.
    /// </summary>
    public class StringFormatProxy : TextBlock
    {
        string _key;
        object[] _arguments = new object[0];

        public StringFormatProxy()
        {
            // formed again each time it is shown, so a culture change picked meanwhile is followed
            Loaded += (s, e) => _update();
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; _update(); }
        }

        public object[] Arguments
        {
            get { return _arguments; }
            set { _arguments = value ?? new object[0]; _update(); }
        }

        void _update()
        {
            Text = string.IsNullOrEmpty(_key) ? string.Empty
                : string.Format(CultureInfo.CurrentCulture, LangManager.GetInstance().Text(_key), _arguments);
        }
    }
}
