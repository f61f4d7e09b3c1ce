/*
 * Wraps a Windows Forms tray icon in a DependencyObject so that Icon, Text, ContextMenu and
 * IsVisible can be bound from WPF. Each property-changed callback pushes the new value to the
 * wrapped icon. A right click brings a hidden zero-size HwndSource window to the foreground and
 * opens the WPF ContextMenu at the mouse, and every click is raised again as a WPF MouseClick
 * event. Dispose releases the current icon, the tray icon and the hidden window; the finalizer
 * path does not touch them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using ValteNor.Toolkit.Interop.Win32;

namespace ValteNor.Toolkit
{
    public class NotifyIcon : DependencyObject, IDisposable
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(NotifyIcon), new PropertyMetadata(null, OnIconChanged));

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(NotifyIcon), new PropertyMetadata(null, OnTextChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.Register("ContextMenu", typeof(ContextMenu), typeof(NotifyIcon), new PropertyMetadata(null, OnContextMenuChanged));

        public ContextMenu ContextMenu
        {
            get { return (ContextMenu)GetValue(ContextMenuProperty); }
            set { SetValue(ContextMenuProperty, value); }
        }

        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(NotifyIcon), new PropertyMetadata(false, OnVisibleChanged));

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        private System.Windows.Forms.NotifyIcon _notifyIcon;
        private HwndSource _hwndSource;

        public NotifyIcon()
        {
            this.Initialize();
        }

        ~NotifyIcon()
        {
            this.Dispose(false);
        }

        private void Initialize()
        {
            // Zero size and no parent: this window exists only to supply a handle for
            // SetForegroundWindow.
            this._hwndSource = new HwndSource(0, 0, 0, 0, 0, null, IntPtr.Zero);
            this._notifyIcon = new System.Windows.Forms.NotifyIcon();
            // The handler is attached once here and stays for the life of the wrapped icon.
            this._notifyIcon.MouseClick += this.NotifyIcon_MouseClick;
        }

        private void NotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                if (this.ContextMenu != null)
                {
                    // The hidden window is made foreground before the menu opens, and MousePoint
                    // placement puts the menu at the cursor.
                    SafeNativeMethods.SetForegroundWindow(new System.Runtime.InteropServices.HandleRef(this._hwndSource, this._hwndSource.Handle));
                    ContextMenuService.SetPlacement(this.ContextMenu, System.Windows.Controls.Primitives.PlacementMode.MousePoint);
                    this.ContextMenu.IsOpen = true;
                }
            }

            // Raised for every button, after any menu has opened; the WPF arguments carry
            // timestamp 0 and the translated button.
            if (this.MouseClick != null)
            {
                this.MouseClick(this, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, GetMouseButton(e.Button)));
            }
        }

        public event MouseButtonEventHandler MouseClick;

        private static void OnIconChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var notifyIcon = o as NotifyIcon;
            notifyIcon.OnIconChanged(e);
        }

        private void OnIconChanged(DependencyPropertyChangedEventArgs e)
        {
            // The new icon is installed before the old one is disposed, so the tray never holds a
            // disposed icon.
            Icon old = this._notifyIcon.Icon;
            this._notifyIcon.Icon = GetDrawingIcon((ImageSource)e.NewValue);
            if (old != null)
            {
                old.Dispose();
            }
        }

        private static void OnTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var notifyIcon = o as NotifyIcon;
            notifyIcon.OnTextChanged(e);
        }

        private void OnTextChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Any exception from assigning the text is caught and discarded, so setting Text
                // never throws from here.
                this._notifyIcon.Text = (string)e.NewValue;
            }
            catch (Exception)
            {
            }
        }

        private static void OnContextMenuChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var notifyIcon = o as NotifyIcon;
            notifyIcon.OnContextMenuChanged(e);
        }

        private void OnContextMenuChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var notifyIcon = o as NotifyIcon;
            notifyIcon.OnVisibleChanged((bool)e.NewValue, (bool)e.OldValue);
        }

        private void OnVisibleChanged(bool newValue, bool oldValue)
        {
            // Showing or hiding maps straight onto the tray icon's Visible flag.
            this._notifyIcon.Visible = newValue;
        }

        private static MouseButton GetMouseButton(System.Windows.Forms.MouseButtons mouseButton)
        {
            switch (mouseButton)
            {
                case System.Windows.Forms.MouseButtons.Left:
                    return MouseButton.Left;
                case System.Windows.Forms.MouseButtons.Right:
                    return MouseButton.Right;
                case System.Windows.Forms.MouseButtons.Middle:
                    return MouseButton.Middle;
                case System.Windows.Forms.MouseButtons.XButton1:
                    return MouseButton.XButton1;
                case System.Windows.Forms.MouseButtons.XButton2:
                    return MouseButton.XButton2;
            }

            // MouseButtons.None, or a combination of buttons, has no single WPF equivalent and
            // throws.
            throw new InvalidOperationException();
        }

        private static Icon GetDrawingIcon(ImageSource icon)
        {
            if (icon == null)
            {
                return null;
            }

            // Relies on the ImageSource's string form being a URI that
            // Application.GetResourceStream can resolve, such as a pack URI behind a BitmapImage;
            // a null ImageSource yields no icon.
            var uri = new Uri(icon.ToString());

            using (Stream stream = Application.GetResourceStream(uri).Stream)
            {
                // The caller owns the returned Icon: OnIconChanged disposes it when it is
                // replaced, and Dispose disposes it at the end.
                return new Icon(stream);
            }
        }

        #region IDisposable

        public void Dispose()
        {
            // SuppressFinalize after the full dispose keeps the finalizer from running a second
            // pass.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed;

        /// <summary>
        /// The body runs once, and later calls find _disposed set and do nothing. Wrapped objects
        /// are released only when disposing is true, so the finalizer path only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    // The icon is disposed separately because GetDrawingIcon created it here.
                    if (this._notifyIcon.Icon != null)
                    {
                        this._notifyIcon.Icon.Dispose();
                    }

                    this._notifyIcon.Dispose();
                    this._hwndSource.Dispose();
                }

                this._disposed = true;
            }
        }

        #endregion IDisposable
    }
}
