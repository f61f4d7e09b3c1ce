/*
 * Attached bool behavior that, when set to true on a Control, focuses that control each time its
 * Loaded event fires. For a TextBox it also moves the selection start to the end of the text. The
 * change callback adds or removes the Loaded handler, and the handler reads the property again
 * before acting.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValteNor.Toolkit.Behaviors
{
    /// <summary>
    /// Dependency Property defines the control set focus when loaded
    /// </summary>
    public class FocusBehavior
    {
        public const string SetFocusWhenLoadedPropertyName = "SetFocusWhenLoaded";

        public static readonly DependencyProperty SetFocusWhenLoadedProperty =
            DependencyProperty.RegisterAttached(
                SetFocusWhenLoadedPropertyName,
                typeof(bool),
                typeof(FocusBehavior),
                new PropertyMetadata(OnSetFocusWhenLoadedChanged));

        public static bool GetSetFocusWhenLoaded(DependencyObject obj)
        {
            return (bool)obj.GetValue(SetFocusWhenLoadedProperty);
        }

        public static void SetSetFocusWhenLoaded(DependencyObject obj, bool value)
        {
            obj.SetValue(SetFocusWhenLoadedProperty, value);
        }

        private static void OnSetFocusWhenLoadedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not a Control are ignored, so the property can be set on any
            // element without effect.
            if (d is Control)
            {
                // The callback runs only when the value actually changes, so each switch from true
                // to false removes the single handler that the switch to true added.
                if ((bool)e.NewValue)
                {
                    ((Control)d).Loaded += Control_Loaded;
                }
                else
                {
                    ((Control)d).Loaded -= Control_Loaded;
                }
            }
        }

        static void Control_Loaded(object sender, RoutedEventArgs e)
        {
            var control = sender as Control;

            if (control != null && GetSetFocusWhenLoaded(control))
            {
                control.Focus();

                var textBox = control as TextBox;
                if (textBox != null)
                {
                    // A null Text counts as empty; for "abc" the selection starts at 3.
                    var text = textBox.Text ?? string.Empty;
                    textBox.SelectionStart = text.Length;
                    textBox.SelectionLength = text.Length;
                }
            }
        }
    }
}
