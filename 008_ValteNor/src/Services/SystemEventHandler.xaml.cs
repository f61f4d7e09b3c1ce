/*
 * A hidden WPF window used to receive native Windows messages and pass them to registered
 * delegates. Run shows the window, which creates its handle. On Loaded, a hook is attached to the
 * HwndSource, and from then on every message goes to the multicast SystemEventHandle delegate.
 * Exceptions from that delegate are logged and swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using ValteNor.Infrastructure;

namespace ValteNor.Services
{
    /// <summary>
    /// Interaction logic for SystemEventHandler.xaml
    /// </summary>
    public partial class SystemEventHandler : Window ,ISystemEventHandler
    {
        HwndSourceHook wndHook;
        HwndSource wndSource;

        public SystemEventHandler()
        {
            this.Visibility = Visibility.Hidden;
            InitializeComponent();
        }
        public void Run()
        {
             this.Show();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.wndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            this.wndHook = new HwndSourceHook(this.WndProc);
            wndSource.AddHook(wndHook);
        }

        private SystemEventHandleDelegate SystemEventHandle { get; set; }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (this.SystemEventHandle != null)
            {
                try
                {
                    this.SystemEventHandle(msg, wParam, lParam, ref handled);
                }
                catch (Exception ex)
                {
                    Logging.Warn("Error happened in SystemEventHandler.WndProc with {0}.", ex.Message);
                }
            }
            // Always returns zero. Whether WPF treats a message as handled depends only on the
            // handled flag the delegates set.
            return IntPtr.Zero;
        }

        public void RegisterEventHandler(SystemEventHandleDelegate handler)
        {
            this.SystemEventHandle += handler;
        }

        public void DeregisterEventHandler(SystemEventHandleDelegate handler)
        {
            this.SystemEventHandle -= handler;
        }

        public IntPtr Handle
        {
            // wndSource is assigned in Window_Loaded, so reading Handle before then throws
            // NullReferenceException.
            get { return wndSource.Handle; }
        }
    }
}
