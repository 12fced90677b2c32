/*
 * Wraps one WPF font family for a font picker and derives from it a sortable display name, a
 * family to draw that name with, and flags for hidden, symbol and composite fonts. Every property
 * reads the wrapped family again on each access, so the registry and typeface lookups run each
 * time they are read. The constructor is the only place the family is set, and it rejects null, so
 * the getters never see a null family.
 */
namespace ZenreVik.UI.Utility.Adapter
{
    using System;
    using System.Linq;
    using Microsoft.Win32;
    using System.Windows.Media;
    using System.ComponentModel;

    public class FontInfoModel
    {
        /// <summary>
        /// Set once by the constructor and never reassigned.
        /// </summary>
        private FontFamily _fontFamily = null;

        public FontInfoModel(FontFamily fontFamily)
        {
            if (fontFamily == null)
                throw new ArgumentNullException("fontFamily");

            this._fontFamily = fontFamily;
        }

        /// <summary>
        /// Builds the name shown for the font. It returns an empty string when the family has
        /// neither a name for the current culture nor an en-us name.
        /// </summary>
        public string FontDisplayName
        {
            get
            {
                var family_names = this._fontFamily.FamilyNames;
                string font_display_name = string.Empty;

                // IETF Lang-string Tag 較新增加的名稱
                if(family_names.ContainsKey(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)))
                {
                    // When the family has a name for the current UI culture, Source is used
                    // unchanged.
                    font_display_name = this._fontFamily.Source;
                }
                else
                {
                    // 每個字型至少有微軟英文版"en-us"的系統字型名稱.
                    string font_english_name = string.Empty;
                    // Otherwise an en-us name is required; without one the result stays empty.
                    if (family_names.TryGetValue(System.Windows.Markup.XmlLanguage.GetLanguage("en-us"), out font_english_name))
                    {
                        // Takes the first localized name whose text occurs anywhere in Source,
                        // ignoring case. If none occurs, the result stays empty.
                        foreach (var name in family_names)
                        {
                            // 嘗試以 "系統字型名稱" 比對 FontFamily的Source屬性, 以找到符合當地語系的嵌入名稱.
                            if (this._fontFamily.Source.IndexOf(name.Value, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
                            {
                                // 符合英文版字型名稱則應以URI Pack Source亦為字型之名稱.
                                if( name.Key.IetfLanguageTag.Equals("en-us", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    font_display_name = this._fontFamily.Source;
                                    break;
                                }

                                // 其餘語系字型名稱的顯示方式為：英文字型名稱 - 顯示字型名稱.
                                string display_name = this._fontFamily.Source.Substring(name.Value.Length);
                                font_display_name = font_english_name + display_name;
                                break;
                            }
                        }
                    }
                }                

                return font_display_name;
            }
        }

        public FontFamily FontDisplayFamily
        {
            get 
            {
                // Symbol fonts get an empty-named family, so their name is not drawn with the
                // symbol font itself.
                if (this.IsSymbol)
                    return new FontFamily(string.Empty);

                return this._fontFamily;
            }
        }

        /// <summary>
        /// Returns the wrapped family unchanged, including for symbol fonts.
        /// </summary>
        public FontFamily FontContentFamily
        {
            get { return this._fontFamily; }
        }

        public bool IsHide
        {
            get
            {
                // Opens the current user's Font Management key read-only. A missing key means the
                // font counts as shown.
                RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Font Management", false);
                if (rkey != null)
                {
                    // Reads the Inactive Fonts value as a string array. The key is closed straight
                    // away because only the array is needed after this.
                    var font_family = (string[])rkey.GetValue("Inactive Fonts");
                    
                    rkey.Close();
                    rkey = null;

                    if (font_family == null)
                        return false;

                    // Source must equal an entry exactly, with case-sensitive matching.
                    return font_family.Contains(this._fontFamily.Source);
                }

                return false;
            }
        }

        // Microsoft Basic Symbol Fonts
        public bool IsSymbol
        {
            get
            {
                // Only the first typeface is checked, and its glyph data decides the flag for the
                // whole family.
                var typeface = this._fontFamily.GetTypefaces().First();
                GlyphTypeface gt = null;
                typeface.TryGetGlyphTypeface(out gt);
                // A typeface without glyph data counts as not a symbol font.
                if (gt == null)
                    return false;
                else
                    return gt.Symbol;
            }
        }

        public bool IsComposite
        {
            // True when Source begins with "Global". The check uses culture-sensitive comparison
            // because no StringComparison is given.
            get { return this._fontFamily.Source.StartsWith("Global"); }
        }

        #region Observer Pattern
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave it null.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
