/*
 * Control that shows text and switches to an in-place text box, found in its template as
 * PART_EditableTextBox, for editing. Double-clicking sets IsEditable and enables the box, and
 * losing focus clears IsEditable. Enter or Escape disables the box. While IsTrimEnable is true, a
 * space typed at the start is swallowed, and trailing whitespace is removed when the box is about
 * to lose keyboard focus. Text binds two-way by default, so edits flow back to the bound source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValteNor.Toolkit.Controls
{
    [TemplatePart(Name = "PART_EditableTextBox", Type = typeof(TextBox))]
    public class EditableTextBlock : Control
    {
        public static readonly ResourceKey EditableTextBoxStyleKey = new ComponentResourceKey(typeof(EditableTextBlock), "EditableTextBlockEditableTextBoxStyleKey");
        public static readonly ResourceKey TextBlockStyleKey = new ComponentResourceKey(typeof(EditableTextBlock), "EditableTextBlockTextBlockStyleKey");

        static EditableTextBlock()
        {
            // Makes WPF look up the default style under this type's key instead of Control's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditableTextBlock), new FrameworkPropertyMetadata(typeof(EditableTextBlock)));
        }

        /// <summary>
        /// Gets or sets a value indicating whether Is Editable.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return (bool)GetValue(IsEditableProperty);
            }
            set
            {
                SetValue(IsEditableProperty, value);
            }
        }

        /// <summary>
        /// Is Editable Property.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock), new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets the Text.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Text Property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private TextBox _editableTextBox;

        /// <summary>
        /// On Apply Template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The part is optional: with no matching named element the cast yields null, and every
            // later use checks for that.
            this._editableTextBox = this.Template.FindName("PART_EditableTextBox", this) as TextBox;

            if (this._editableTextBox != null)
            {
                // Focus and select-all happen here only when the template is applied while already
                // in edit mode; a later double-click does not repeat them.
                if (this.IsEditable)
                {
                    this._editableTextBox.Focus();
                    this._editableTextBox.SelectAll();
                }

                this._editableTextBox.PreviewMouseDoubleClick += (s, e) =>
                {
                    // Does not handle double click from the textbox
                    e.Handled = true;
                };

                // The right-button release is marked handled inside the box, so handlers further
                // along the bubble route that skip handled events do not see it.
                this._editableTextBox.MouseRightButtonUp += (s, e) =>
                {
                    e.Handled = true;
                };

                this._editableTextBox.LostFocus += (s, e) =>
                {
                    // Leaving the box always ends edit mode, however focus left.
                    this.IsEditable = false;
                };

                this._editableTextBox.PreviewLostKeyboardFocus += EditableTextBox_PreviewLostKeyboardFocus;
                this._editableTextBox.PreviewKeyDown += EditableTextBox_PreviewKeyDown;
            }

            base.OnApplyTemplate();
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Only a double-click outside edit mode changes state; the box is re-enabled because
            // Enter or Escape may have disabled it.
            if (!this.IsEditable)
            {
                if (this._editableTextBox != null)
                {
                    this._editableTextBox.IsEnabled = true;
                }

                this.IsEditable = true;
            }

            base.OnMouseDoubleClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter or Escape disables the box but does not itself clear IsEditable.
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                if (this._editableTextBox != null)
                {
                    this._editableTextBox.IsEnabled = false;
                }
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Gets or sets a value indicating whether Is Trim Enable.
        /// </summary>
        public bool IsTrimEnable
        {
            get { return this._isTrimEnable; }
            set { this._isTrimEnable = value; }
        }
        /// <summary>
        /// Plain field rather than a dependency property, so it cannot be bound or styled; trimming
        /// is on by default.
        /// </summary>
        private bool _isTrimEnable = true;

        /// <summary>
        /// Handle EditableTextBox’s PreviewLostKeyboardFocus event.
        /// </summary>
        /// <param name="sender">
        /// object.
        /// </param>
        /// <param name="e">
        /// KeyboardFocusChangedEventArgs.
        /// </param>
        private void EditableTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this._isTrimEnable)
            {
                var textbox = (TextBox)sender;
                // Only text that ends in a space is rewritten, and TrimEnd then strips all
                // trailing whitespace: "ab" followed by a space, a tab and a space becomes "ab".
                if (textbox.Text.EndsWith(" "))
                {
                    // Trim the space
                    textbox.Text = textbox.Text.TrimEnd();
                }
            }
        }

        /// <summary>
        /// Handle EditableTextBox’s PreviewKeyDown event.
        /// </summary>
        /// <param name="sender">
        /// object.
        /// </param>
        /// <param name="e">
        /// KeyEventArgs.
        /// </param>
        private void EditableTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                var textbox = (TextBox)sender;
                // A space typed with the caret at index 0 is swallowed, so typing cannot begin the
                // text with a space.
                if (this._isTrimEnable && textbox.CaretIndex == 0)
                {
                    e.Handled = true;
                }
            }
        }
    }
}
