/*
 * Provides a small text-editing window that binds to its own dependency properties, raises
 * TextChanged on each change of TextContent, and closes on Enter unless Shift+Enter is allowed to
 * insert a newline.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// Interaction logic for TextEditDialog.xaml
    /// </summary>
    public partial class TextEditDialog : Window
    {
        public TextEditDialog()
        {
            InitializeComponent();
            // The window is its own DataContext, so markup bindings target TextContent and
            // AcceptNewLine directly.
            this.DataContext = this;
        }

        #region Bind Properties
        public string TextContent
        {
            get { return (string)GetValue(TextContentProperty); }
            set { SetValue(TextContentProperty, value); }
        }
        

        /// <summary>
        /// Property-changed callback registered below; it forwards each value change of TextContent
        /// to that instance's TextChanged event.
        /// </summary>
        private static void IsTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TextEditDialog dialog = obj as TextEditDialog;
            if (dialog != null)
            {
                if (dialog.TextChanged != null)
                {
                    dialog.TextChanged(dialog, new EventArgs());
                }
            }
        }
        public static readonly DependencyProperty TextContentProperty =
            DependencyProperty.Register("TextContent", typeof(string), typeof(TextEditDialog),
                new UIPropertyMetadata("", IsTextChanged));

        public bool AcceptNewLine
        {
            get { return (bool)GetValue(AcceptNewLineProperty); }
            set { SetValue(AcceptNewLineProperty, value); }
        }
        /// <summary>
        /// Defaults to false, so Enter closes the window unless this is turned on.
        /// </summary>
        public static readonly DependencyProperty AcceptNewLineProperty =
            DependencyProperty.Register("AcceptNewLine", typeof(bool), typeof(TextEditDialog),
                new UIPropertyMetadata(false));
        #endregion

        #region Events
        public event EventHandler TextChanged;
        #endregion

        #region Event Handlers
        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter closes the window unless Shift is held and AcceptNewLine is true.
                if ((Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && AcceptNewLine) == false)
                {
                    Close();
                    return;
                }
                
                // Insert new line and update caret position.
                var caretPos = _textBox.CaretIndex;
                // The newline is inserted at the caret here; with "ab" and caret 1 the text
                // becomes "a" + NewLine + "b" and the caret moves to 1 plus the NewLine length,
                // just after the break.
                var newText = _textBox.Text.Insert(caretPos, System.Environment.NewLine);
                _textBox.Text = newText;
                _textBox.CaretIndex = caretPos + Environment.NewLine.Length;
            }
        }
        private void _Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting everything before focusing lets the first keystroke replace the whole
            // existing text.
            _textBox.SelectAll();
            _textBox.Focus();
        }
        #endregion
    }
}
