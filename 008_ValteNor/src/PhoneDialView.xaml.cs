/*
 * Code-behind of the dial pad: key buttons insert their Tag text at the caret, replacing any
 * selection, and releasing Enter clicks the call button when it is enabled.
 */
using System.Windows.Controls;
using ValteNor.Toolkit;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace ValteNor
{
    /// <summary>
    /// PhoneDialView.xaml 的交互逻辑
    /// </summary>
    public partial class PhoneDialView : UserControl
    {      
        public PhoneDialView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Inserts only while the text is shorter than MaxLength, checked before the insertion.
        /// Example: text "123", caret at 1, selection length 1, key "9": "1" + "9" + "3" gives
        /// "193", and the caret moves to 2.
        /// </summary>
        private void KeyButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            if (this.inputBox.Text.Length < this.inputBox.MaxLength)
            {
                string text = this.inputBox.Text;
                string key = b.Tag.ToString();
                int begin = this.inputBox.SelectionStart;
                int end = begin + this.inputBox.SelectionLength;
                text = string.Join("", text.Substring(0, begin), key, text.Substring(end));
                this.inputBox.Text = text;
                this.inputBox.SelectionStart = begin + key.Length;                
            }
        }

        protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.Return && this.callButton.IsEnabled)
            {
                this.callButton.PerformClick();
            }
        }
    }
}
