/*
 * TextBox that adds a Watermark property of any object type, defaulting to an empty string, and
 * registers its own default style key so a theme can supply a template that shows it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValteNor.Toolkit.Controls
{
    public class WatermarkedTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            "Watermark", typeof(object), typeof(WatermarkedTextBox), new FrameworkPropertyMetadata(string.Empty));

        static WatermarkedTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(WatermarkedTextBox), new FrameworkPropertyMetadata(typeof(WatermarkedTextBox)));
        }

        public object Watermark
        {
            get
            {
                return GetValue(WatermarkProperty);
            }
            set
            {
                SetValue(WatermarkProperty, value);
            }
        }
    }
}
