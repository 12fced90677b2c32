/*
 * A user control around a RichTextBox, formatTextbox, that mirrors its content into the Text
 * dependency property. In multi-format mode it draws the SplitText separator in its own color
 * between segments. Typing is intercepted in rtb_PreviewTextInput, which inserts the characters
 * itself and then writes Text. Before that write it raises the static _updateTextInside flag, so
 * OnTextChanged skips rebuilding the box. When Text is set from outside, OnTextChanged clears the
 * document and rebuilds it by splitting the new value on SplitText.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace ZennoLix.Sign.UI.Controls
{
    /// <summary>
    /// Interaction logic for CustomWatermarkTextBox.xaml
    /// </summary>
    public partial class CustomWatermarkTextBox : UserControl
    {
        /// <summary>
        /// Static, so one flag is shared by every instance. It is raised before an internal write
        /// to Text and lowered by the next OnTextChanged callback.
        /// </summary>
        protected static bool _updateTextInside = false;
        public CustomWatermarkTextBox()
        {
            InitializeComponent();

            // Defaults: the separator is "-", drawn gray, and normal text is black.
            SplitText = "-";
            SplitTextColor = Brushes.Gray;
            NormalTextColor = Brushes.Black;
        }

        [Bindable(true)]
        public string ValidationRule
        {
            get { return (string)GetValue(ValidationRuleProperty); }
            set { SetValue(ValidationRuleProperty, value); }
        }

        [Bindable(true)]
        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        [Bindable(true)]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        #region Dependency Property
        public static readonly DependencyProperty ValidationRuleProperty
            = DependencyProperty.Register(
                "ValidationRule",
                typeof(string),
                typeof(CustomWatermarkTextBox),
                new PropertyMetadata(""));

        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText", typeof(string), typeof(CustomWatermarkTextBox),
            new PropertyMetadata("This is a watermark textbox"));

        /// <summary>
        /// OnTextChanged runs whenever the value of Text changes, whether a binding or the typing
        /// handler sets it.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(CustomWatermarkTextBox),
            new PropertyMetadata("", OnTextChanged));

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs arg)
        {
            CustomWatermarkTextBox control = d as CustomWatermarkTextBox;
            if (control == null)
            {
                _updateTextInside = false;
                return;
            }

            // The change came from typing. Lowering the flag and returning keeps the text the user
            // just typed from being wiped and rebuilt.
            if (_updateTextInside)
            {
                _updateTextInside = false;
                return;
            }

            var str = arg.NewValue as string;
            // delete all text
            TextRange rangeOfText = null;
            // Clears the whole document before the rebuild. When UseMultiFormatText is false, or
            // the new value is null or empty, the box is left empty.
            control.formatTextbox.CaretPosition = control.formatTextbox.CaretPosition.GetPositionAtOffset(0, LogicalDirection.Forward);
            rangeOfText = new TextRange(control.formatTextbox.Document.ContentStart, control.formatTextbox.Document.ContentEnd);
            rangeOfText.Text = "";

            if (control.UseMultiFormatText && !string.IsNullOrEmpty(str))
            {
                // Split treats each character of SplitText as a separator. For "ab-cd" with "-",
                // the loop inserts "ab", "-", "cd", "-" at the caret.
                string[] tmp = str.Split(control.SplitText.ToCharArray());
                foreach (string st in tmp)
                {
                    control._apply_normal_text(ref control.formatTextbox, st);
                    control._apply_split_text(ref control.formatTextbox);
                }
                // Removes one character of the run before the caret after the loop.
                control.formatTextbox.CaretPosition.DeleteTextInRun(-1);
            }
        }

        [Bindable(true)]
        public bool IsInputValid
        {
            get { return (bool)GetValue(IsInputValidProperty); }
            set { SetValue(IsInputValidProperty, value); }
        }
        public static readonly DependencyProperty IsInputValidProperty =
            DependencyProperty.Register("IsInputValid", typeof(bool), typeof(CustomWatermarkTextBox),
            new PropertyMetadata(false));


        [Bindable(true)]
        public bool UseMultiFormatText
        {
            get { return (bool)GetValue(UseMultiFormatTextProperty); }
            set { SetValue(UseMultiFormatTextProperty, value); }
        }
        public static readonly DependencyProperty UseMultiFormatTextProperty =
            DependencyProperty.Register("UseMultiFormatText", typeof(bool), typeof(CustomWatermarkTextBox),
            new PropertyMetadata(false, OnUseMultiFormatTextChanged));
        private static void OnUseMultiFormatTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs arg)
        {
            if (arg.NewValue != arg.OldValue)
            {
                bool newVal = (bool)arg.NewValue;
            }
        }

        /// <summary>
        /// Plain CLR properties, not dependency properties, so they cannot be bound or styled.
        /// </summary>
        public string SplitText
        {
            get;
            set;
        }
        public SolidColorBrush SplitTextColor
        {
            get;
            set;
        }
        public SolidColorBrush NormalTextColor
        {
            get;
            set;
        }

        private void rtb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The flag is raised first, so the Text assignment at the end of this method does not
            // make OnTextChanged rebuild the box.
            _updateTextInside = true;
            RichTextBox rtb = sender as RichTextBox;
            if (rtb == null)
                return;

            #region Analyze control char
            int lengthOfTextInRun_Backward = 0;
            int lengthOfTextInRun_Forward = 0;
            string textInRun_Backward = string.Empty;
            string textInRun_Forward = string.Empty;
            bool isSplitTextHide = false;

            // Inspects the text runs on each side of the caret. The color changes applied below
            // split the content into separate runs. A forward run of length 1 or 2 sets
            // isSplitTextHide.
            var temp = rtb.CaretPosition.GetInsertionPosition(LogicalDirection.Backward);
            lengthOfTextInRun_Backward = temp.GetTextRunLength(LogicalDirection.Backward);
            textInRun_Backward = temp.GetTextInRun(LogicalDirection.Backward);
            lengthOfTextInRun_Forward = temp.GetTextRunLength(LogicalDirection.Forward);
            textInRun_Forward = temp.GetTextInRun(LogicalDirection.Forward);
            if (lengthOfTextInRun_Forward == 1 || lengthOfTextInRun_Forward == 2)
                isSplitTextHide = true;
            #endregion

            // update caret
            rtb.CaretPosition = rtb.CaretPosition.GetPositionAtOffset(0, LogicalDirection.Forward);
            TextRange textRangeTypeIn = new TextRange(rtb.CaretPosition, rtb.CaretPosition);

            // With no separator in the run before the caret, the method takes one of two paths. If
            // that run has length 2, it inserts a separator and then the typed text. Otherwise it
            // inserts the typed text, followed by a separator when isSplitTextHide is set. When
            // the run before the caret already holds the separator, only the typed text is
            // inserted.
            if (textInRun_Backward.IndexOf(SplitText) < 0)
            {
                if (lengthOfTextInRun_Backward == 2)
                {
                    _apply_split_text(ref rtb);
                    _apply_normal_text(ref rtb, e.Text);
                }
                else
                {
                    _apply_normal_text(ref rtb, e.Text);
                    if (isSplitTextHide)
                        _apply_split_text(ref rtb);
                }
            }
            else
            {
                _apply_normal_text(ref rtb, e.Text);
            }

            // Marks the input handled so the RichTextBox does not insert the same characters a
            // second time.
            e.Handled = true;
            var rangeOfText = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
            // TextRange.Text ends each paragraph with "\r\n". Removing those line breaks leaves
            // Text as the bare characters and separators.
            Text = rangeOfText.Text.Replace("\r\n", "");
        }

        private void _apply_normal_text(ref RichTextBox rtb, string s)
        {
            // Inserts at the caret and colors only the inserted range with NormalTextColor.
            TextRange textRangeTypeIn = new TextRange(rtb.CaretPosition, rtb.CaretPosition) { Text = s };
            textRangeTypeIn.ApplyPropertyValue(TextElement.ForegroundProperty, NormalTextColor);
        }

        private void _apply_split_text(ref RichTextBox rtb)
        {
            // Inserts SplitText at the caret in SplitTextColor, so the separator looks different
            // from the normal text.
            TextRange textRangeTypeIn = new TextRange(rtb.CaretPosition, rtb.CaretPosition) { Text = SplitText };
            textRangeTypeIn.ApplyPropertyValue(TextElement.ForegroundProperty, SplitTextColor);
        }

        #endregion
    }
}
