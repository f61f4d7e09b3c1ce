/*
 * Keeps the tray icon and open windows in step with the Bluetooth service. It subscribes to the
 * AppSvrClient's enable, disable, unavailable, added, removed, radio-on and radio-off
 * notifications. Each handler posts its work with BeginInvoke to the WPF dispatcher captured at
 * construction, so the icon and views change on the UI thread without making the notifying caller
 * wait. Each posted handler delegate catches and logs its own exceptions. Two integer values read
 * from a LocalMachine registry key decide whether the icon is added at startup and whether it is
 * hidden when the adapter is enabled.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using ValteNor.Infrastructure;
using CommApiInterop;
using CommApiInterop.TelriRio;
using Microsoft.Win32;


namespace ValteNor.Services
{
    ///<summary>
    ///当appService接收到蓝牙Enable或Disable消息时统一调用下游数据更新
    ///</summary>
    public class AdapterService
    {
        /// <summary>
        /// Source of the notifications handled here; it is subscribed in the constructor and
        /// disposed in the finalizer.
        /// </summary>
        private AppSvrClient pAppSvrClient;
        /// <summary>
        /// Captured once so notification handlers can post UI work to it whatever thread they run
        /// on.
        /// </summary>
        private Dispatcher dispatcher;

        #region ~AdapterService()
        ~AdapterService()
        {
            pAppSvrClient.Dispose();
        }
        #endregion
        #region AdapterService()
        /// <summary>
        /// Must run while Application.Current is set, since its Dispatcher is read here.
        /// </summary>
        public AdapterService()
        {
            //use AppSvrClient observe state of service 
            pAppSvrClient = ServiceLocator.GetInstance<AppSvrClient>();
            //add for update UI
            pAppSvrClient.OnDeviceEnable += new AppSvrNotifyHandlerProc(this.OnAdapterOnNotify);
            pAppSvrClient.OnDeviceDisable += new AppSvrNotifyHandlerProc(this.OnAdapterOffNotify);
            pAppSvrClient.OnDeviceUnavailable += new AppSvrNotifyHandlerProc(this.OnDeviceUnavailable);
            pAppSvrClient.OnDeviceRemoved += new AppSvrNotifyHandlerProc(AppSvrDeviceRemoved);
            pAppSvrClient.OnDeviceAdded += new AppSvrNotifyHandlerProc(AppSvrDeviceAdded);
            pAppSvrClient.OnRadioOn += new AppSvrNotifyHandlerProc(AppSvrRadioOn);
            pAppSvrClient.OnRadioOff += new AppSvrNotifyHandlerProc(AppSvrRadioOff);

            dispatcher = Application.Current.Dispatcher;

            // If the device is already disabled at startup, the icon is added on the dispatcher
            // unless DisableGrayIcon reads 1. Any other value adds it, including the 0 returned
            // when the read fails.
            if (pAppSvrClient._bDeviceDisable)
            {
                dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ExecuteDelegate)(() =>
                {
                    int switchRadioVal = this.GetGrayIconValue();
                    if (switchRadioVal != 1)
                    {
                        Logging.Info("addNotifyIcon() in the constructor of AdapterService");
                        adapterIcon.Instance.addNotifyIcon();
                    }
                }));
            }
        }
        #endregion
        #region GetSwitchRadioValue()
        /// <summary>
        /// Returns the SwitchRadio value, or 0 when it is absent. A missing key makes OpenSubKey
        /// return null and the GetValue call throw, and a non-integer value makes the cast throw.
        /// Both cases are caught and logged, and the method returns 0.
        /// </summary>
        private int GetSwitchRadioValue()
        {
            int val = 0;
            try
            {
                string keyName = "SOFTWARE\\Pritebex\\VistaAddOn";
                string ValueName = "SwitchRadio";
                RegistryKey localMachineKey = Registry.LocalMachine;
                using (RegistryKey subKey = localMachineKey.OpenSubKey(keyName))
                {
                    val = (int)(subKey.GetValue(ValueName, 0));
                }

            }
            catch (System.Exception e)
            {
                Logging.Warn("Despatcher Error : AdapterService.GetSwitchRadioValue : {0}.", e.Message);
            }

            return val;
        }
        #endregion
        #region GetGrayIconValue()
        /// <summary>
        /// Same read as GetSwitchRadioValue but for DisableGrayIcon, with the same fallback to 0 on
        /// a missing value or a failure.
        /// </summary>
        private int GetGrayIconValue()
        {
            int val = 0;
            try
            {
                string keyName = "SOFTWARE\\Pritebex\\VistaAddOn";
                string ValueName = "DisableGrayIcon";
                RegistryKey localMachineKey = Registry.LocalMachine;
                using (RegistryKey subKey = localMachineKey.OpenSubKey(keyName))
                {
                    val = (int)(subKey.GetValue(ValueName, 0));
                }

            }
            catch (System.Exception e)
            {
                Logging.Warn("Despatcher Error : AdapterService.GetGrayIconValue : {0}.", e.Message);
            }

            return val;
        }
        #endregion
        #region AppSvrDeviceRemoved
        /// <summary>
        /// Removing the device hides the real notify icon, and adding a device shows it again.
        /// </summary>
        void AppSvrDeviceRemoved(IntPtr info, uint size, IntPtr pContext)
        {
            dispatcher.BeginInvoke(DispatcherPriority.Normal,
            (ExecuteDelegate)delegate()
            {
                try
                {
                    adapterIcon.Instance.hideRealNotifyIcon();
                }
                catch (System.Exception e)
                {
                    Logging.Warn("Despatcher Error : AdapterService.AppSvrDeviceRemoved : {0}.", e.Message);
                }
            });
        }
        #endregion
        #region  AppSvrDeviceAdded
        void AppSvrDeviceAdded(IntPtr info, uint size, IntPtr pContext)
        {
            dispatcher.BeginInvoke(DispatcherPriority.Normal,
            (ExecuteDelegate)delegate()
            {
                try
                {
                    adapterIcon.Instance.showRealNotifyIcon();
                }
                catch (System.Exception e)
                {
                    Logging.Warn("Despatcher Error : AdapterService.AppSvrDeviceAdded : {0}.", e.Message);
                }

            });
        }
        #endregion
        #region AppSvrRadioOn
        /// <summary>
        /// Radio on and radio off pass true and false to the same icon method.
        /// </summary>
        void AppSvrRadioOn(IntPtr info, uint size, IntPtr pContext)
        {
            dispatcher.BeginInvoke(DispatcherPriority.Normal,
            (ExecuteDelegate)delegate()
            {
                try
                {
                    adapterIcon.Instance.OnSwitchRadio(true);
                }
                catch (System.Exception e)
                {
                    Logging.Warn("Despatcher Error : AdapterService.AppSvrRadioOn : {0}.", e.Message);
                }

            });
        }
        #endregion
        #region AppSvrRadioOff
        void AppSvrRadioOff(IntPtr info, uint size, IntPtr pContext)
        {
            dispatcher.BeginInvoke(DispatcherPriority.Normal,
            (ExecuteDelegate)delegate()
            {
                try
                {
                    adapterIcon.Instance.OnSwitchRadio(false);
                }
                catch (System.Exception e)
                {
                    Logging.Warn("Despatcher Error : AdapterService.AppSvrRadioOff : {0}.", e.Message);
                }

            });
        }
        #endregion
        #region OnDeviceUnavailable
        /// <summary>
        /// The three close calls share one try block, so an exception from one skips the ones after
        /// it.
        /// </summary>
        public void OnDeviceUnavailable(IntPtr param, uint size, IntPtr pContext)
        {

            dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (ExecuteDelegate)delegate()
                {
                    try
                    {
                        ServiceLocator.GetInstance<FileTransferController>().CloseTransferManager();
                        ServiceLocator.GetInstance<PhoneFeatureViewManager>().CloseAll();
                        ServiceLocator.GetInstance<MessageAccessViewManager>().CloseAll();
                    }
                    catch (System.Exception e)
                    {
                        Logging.Warn("Despatcher Error : AdapterService.OnDeviceUnaailable : {0}.", e.Message);
                    }

                });
        }

        #endregion
        #region OnAdapterOnNotify
        /// <summary>
        /// Hides the icon unless SwitchRadio reads 2. For example, a stored 2 leaves the icon
        /// shown, while 0, 1 or a failed read hides it.
        /// </summary>
        public void OnAdapterOnNotify(IntPtr param, uint size, IntPtr pContext)
        {
            dispatcher.BeginInvoke(DispatcherPriority.Normal,
            (ExecuteDelegate)delegate()
            {
                try
                {
                    int switchRadioVal = this.GetSwitchRadioValue();
                    if (switchRadioVal != 2)
                    {
                        Logging.Info("hideNotifyIcon() in OnAdapterOnNotify");
                        adapterIcon.Instance.hideNotifyIcon();
                    }
                }
                catch (System.Exception e)
                {
                    Logging.Warn("Despatcher Error : AdapterService.OnAdapterOnNotify : {0}.", e.Message);
                }
            });
        }
        #endregion
        #region OnAdapterOffNotify
        /// <summary>
        /// Unlike the startup path, this adds the icon without checking DisableGrayIcon.
        /// </summary>
        public void OnAdapterOffNotify(IntPtr param, uint size, IntPtr pContext)
        {
            dispatcher.BeginInvoke(DispatcherPriority.Normal,
            (ExecuteDelegate)delegate()
            {
                try
                {
                    Logging.Info("addNotifyIcon() in OnAdapterOffNotify()");
                    adapterIcon.Instance.addNotifyIcon();
                }
                catch (System.Exception e)
                {
                    Logging.Warn("Despatcher Error : AdapterService.OnAdapterOffNotify : {0}.", e.Message);
                }
            });
        }
        #endregion
    }
}
