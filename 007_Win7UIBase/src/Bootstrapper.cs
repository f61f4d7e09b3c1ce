/*
 * Builds the composite UI for one Bluetooth device, sharing the Unity container through
 * ApplicationInfo and finding modules in a UIModules folder. A named mutex keyed by device name
 * and address decides what this process does. It either becomes that device's window, or brings
 * the existing window forward and exits. A background worker registers for device notifications.
 * Removal of this device, or any unavailability notice, closes the application through the
 * dispatcher captured when the shell was made.
 */
using System;
using System.Linq;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Composite.UnityExtensions;
using Unity;
using System.Windows;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Security.Principal;
using Win7UI.Infrastructure;
using CommApiInterop;
using CommApiInterop.TelriRio;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace Win7UIBase
{
    public class Bootstrapper : UnityBootstrapper
    {
        private Mutex mu;
        /// <summary>
        /// True only when this instance created and owns the per-device mutex; the finalizer
        /// releases it only in that case.
        /// </summary>
        private bool createNew;
        private AppSvrClient appClient;
        private Dispatcher dispatcher;

        ~Bootstrapper()
        {
            if (this.createNew)
            {
                try
                {
                    mu.ReleaseMutex();
                }
                catch (Exception)
                {
                    // Ignore the exception
                    // No need to free the mutex
                    // If Win7UI not starts proplerly
                }
            }
        }

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            // Exposes the container so code outside the bootstrapper can resolve services through
            // ApplicationInfo.
            ApplicationInfo.Instance.Container = this.Container;
        }

        protected override DependencyObject CreateShell()
        {
            Shell shell = new Shell();

            if (ApplicationInfo.Instance.Status == ApplicationInfo.InitializeStatus.InitializeSuccessful)
            {
                BluetoothDeviceInfo deviceInfo = ApplicationInfo.Instance.DeviceInfo;
                // The device name followed by its formatted address in parentheses serves as both
                // the mutex name and the window title.
                string btName = deviceInfo.Name + "(" + ToBloothAddress(CommApi.ToRaw8BloothAddress(ApplicationInfo.Instance.Address.addr)) + ")";

                // Requests initial ownership; createNew comes back false when a mutex with this
                // name already exists.
                this.mu = new Mutex(true, btName, out this.createNew);
                if (!this.createNew) 
                {
                    Logging.Error("The same window already exist.");
                    IntPtr handle = Win32.FindWindow(null, btName);// Find the existing window.
                    // ShowWindow answers whether the window was visible before, not whether it
                    // worked, so only the foreground call is checked.
                    Win32.ShowWindow(handle, (int)Win32.ShowWindowCommands.Restore);
                    if (!Win32.SetForegroundWindow(handle)) 
                    {
                        Logging.Error("SetForegroundWindow failed.");
                    }
                    // Shutdown returns at once; this instance shows no shell of its own.
                    Application.Current.Shutdown();
                    return shell;
                }

                Logging.Info("Create shell success.");

                // Matches the mutex name, so FindWindow in a second instance for the same device
                // finds this window.
                shell.Title = btName;
                // Captured on the UI thread so the handlers can post shutdown back to it, whatever
                // thread a notification arrives on.
                dispatcher = Application.Current.Dispatcher;

                // The service client is created off the UI thread; no notifications are handled
                // until this queued action has run.
                AsyncAction action = new AsyncAction((obj) =>
                {
                    appClient = new AppSvrClient();
                    appClient.OnDeviceUnavailable += new AppSvrNotifyHandlerProc(this.AppSvrDeviceUnavailable);
                    appClient.OnDeviceRemoved += new AppSvrNotifyHandlerProc(this.AppSvrDeviceRemoved);
                });
                
                AsyncWorker.QueueAsyncWorker(action, null);
            }

            shell.Show();

            return shell;
        }

        private void AppSvrDeviceRemoved(IntPtr info, uint size, IntPtr pContext)
        {
            Logging.Info("Device removed message received.");
            
            // Reads the payload as a BLUETOOTH_ADDRESS, so removal of any other device leaves this
            // window open.
            Win32.BLUETOOTH_ADDRESS address = (Win32.BLUETOOTH_ADDRESS)Marshal.PtrToStructure(info, typeof(Win32.BLUETOOTH_ADDRESS));
            byte[] currentDeviceAddress = CommApi.ToRaw8BloothAddress(ApplicationInfo.Instance.Address.addr);
            if (currentDeviceAddress.SequenceEqual<byte>(address.rgBytes))
            {
                TryToShutdownApplication();
            }
        }

        private void TryToShutdownApplication()
        {
            dispatcher.BeginInvokeWithSecure(DispatcherPriority.Normal, new Action(() =>
            {
                Logging.Info("Try to shutdown the application");
                Application.Current.Shutdown();
                Logging.Info("Shutdown the application complete.");
            }));
        }

        /// <summary>
        /// Unlike removal, this closes the window without comparing addresses.
        /// </summary>
        private void AppSvrDeviceUnavailable(IntPtr info, uint size, IntPtr pContext)
        {
            Logging.Info("Device unavailable message received.");
            
            TryToShutdownApplication();
        }

        /// <summary>
        /// Formats bytes 5 down to 0 as lower-case hex pairs, e.g.
        /// {0x13,0x71,0xDA,0x7D,0x1A,0x00,x,x} gives "00:1a:7d:da:71:13". Exactly eight bytes are
        /// required, though bytes 6 and 7 are not printed.
        /// </summary>
        public static string ToBloothAddress(byte[] raw8BluetoothAddress)
        {
            if (raw8BluetoothAddress == null)
            {
                throw new ArgumentNullException("raw8BluetoothAddress");
            }

            if (raw8BluetoothAddress.Length != 8)
            {
                throw new ArgumentException("Invalid raw 8 bluetooth address");
            }

            return String.Format("{0:x2}:{1:x2}:{2:x2}:{3:x2}:{4:x2}:{5:x2}",
                                        raw8BluetoothAddress[5],
                                        raw8BluetoothAddress[4],
                                        raw8BluetoothAddress[3],
                                        raw8BluetoothAddress[2],
                                        raw8BluetoothAddress[1],
                                        raw8BluetoothAddress[0]);
        }

        protected override IModuleCatalog GetModuleCatalog()
        {

            return new DirectoryModuleCatalog { ModulePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\UIModules" };
        }
    }
}
