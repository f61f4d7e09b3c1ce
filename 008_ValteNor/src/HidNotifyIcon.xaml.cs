/*
 * A hidden WPF window that owns a Windows Forms tray icon for one connected HID device. HidClient
 * raises OnHidEvent, and OnCommApiNotify checks the payload size, reads the event and its address,
 * and posts the work to the synchronization context captured in the constructor. On that thread,
 * connect events create the icon, disconnect events remove it, and mode events relabel the
 * remote/local toggle entry. Menu clicks dispatch on each item's Index to send a disconnect or
 * mode command for the stored address, bring up the hot key setting window, or start the on-screen
 * keyboard. Only one icon exists at a time, and mAddr keeps the address it was created for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;
using System.Reflection;
using CommApiInterop;
using CommApiInterop.TelriRio;
using ValteNor.Infrastructure;
using System.Threading;

using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;

namespace ValteNor
{
    /// <summary>
    /// Interaction logic for HidNotifyIcon.xaml
    /// </summary>
    public partial class HidNotifyIcon : Window
    {
        /// <summary>
        /// The values 2, 2009 and 2010 are command codes passed to HidClient.SendHidCommand. The
        /// values 2005, 2006, 2011 and 2012 are event codes matched against HidEvt.Event.btEvent.
        /// </summary>
        private const int WM_HID_EVENT_DISCONNET = 2;
        private const int WM_HID_STATUS_CONNECTED = 2005;
        private const int WM_HID_STATUS_DISCONNECTED = 2006;
        private const int WM_HID_CMD_TO_LOCAL = 2009;
        private const int WM_HID_CMD_TO_REMOTE = 2010;
        private const int WM_HID_MODE_REMOTE = 2011;
        private const int WM_HID_MODE_LOCAL = 2012;
        /// <summary>
        /// Show command passed to ShellExecute when OSK.exe is started.
        /// </summary>
        private const int SW_NORMAL = 1;

        public delegate void HidDelegate();
        private NotifyIcon nIcon;


        /// <summary>
        /// Labels for the first three context menu entries. Each label's array position becomes its
        /// MenuItem Index, which menuClick switches on, so the order here must match cases 0 to 2
        /// there.
        /// </summary>
        private static readonly string[] menuTexts;

        /// <summary>
        /// Loads the localized labels once from the RestoreHid resource set. localRemote holds the
        /// switch-to-remote label at 0 and the switch-to-local label at 1.
        /// </summary>
        static HidNotifyIcon()
		{
            HidNotifyIcon.menuTexts = new string[]{
                HidNotifyIcon.GetMuiString("HidKb_Disconnect"),
                HidNotifyIcon.GetMuiString("HidKb_HotKeySetting"),
                HidNotifyIcon.GetMuiString("HidKb_OpenSoftKb")
            };
            HidNotifyIcon.localRemote = new string[]{
                HidNotifyIcon.GetMuiString("HidKb_Switch2Remote"),
                HidNotifyIcon.GetMuiString("HidKb_Switch2Local")
            };	
        }
        HidClient Client;

        public HidNotifyIcon()
        {
            InitializeComponent();
            this.Hide();
            Client = new HidClient();
            // Captures the context of the thread running the constructor so that HidClient
            // callbacks can post UI changes back to it. It is set before the OnHidEvent
            // subscription below, so an early event never sees a null context.
            this.SynchronizationContext = SynchronizationContext.Current;
            Client.OnHidEvent += new OnHidEventDelegate(OnCommApiNotify);
            // Holds an empty address until addNotifyIcon stores the connected device's address.
            mAddr = new CommApiInterop.Win32.BLUETOOTH_ADDRESS();
        }
		
		private static string GetMuiString(string key)
        {
            return ValteNor.Infrastructure.ResourceManager.Current.GetLocalizationResource<string>("RestoreHid",key);
        }

        private SynchronizationContext SynchronizationContext { get; set; }

        public void OnCommApiNotify(uint eventType, IntPtr param, uint paramSize)
        {
            // A payload whose size differs from HidEvt is dropped, so param is only marshalled
            // when it matches the structure.
            if (CommApi.GetSizeOf<CommApi.HidEvt>() != paramSize)
            {
                return;
            }

            var cmd = CommApi.ToStructure<CommApi.HidEvt>(param);
            // The event is read from param here, on the calling thread; the posted delegate only
            // uses the copied cmd and addr values.
            var addr = new CommApiInterop.Win32.BLUETOOTH_ADDRESS() {
            rgBytes = CommApi.ToRaw8BloothAddress(cmd.Event.btAddr.addr)
            };
            this.SynchronizationContext.PostAndExecuteSecure(delegate
            {
                switch (cmd.Event.btEvent)
                {
                    // addNotifyIcon ignores repeated connect events while an icon already exists.
                    case WM_HID_STATUS_CONNECTED:
                        this.addNotifyIcon(addr);
                        break;
                    case WM_HID_STATUS_DISCONNECTED:
                        Logging.Info("hideNotifyIcon() in case WM_HID_STATUS_DISCONNECTED");
                        this.hideNotifyIcon();
                        break;
                    case WM_HID_MODE_REMOTE:
                        this.updateIconMenu(true);
						break;
					case WM_HID_MODE_LOCAL:
                        this.updateIconMenu(false);
                        break;
                    default:
                        break;
                }
            }, null);
        }

        /// <summary>
        /// Disposes the icon image and the tray icon, then clears the field so that a later connect
        /// event can build a new icon. Calling it with no icon does nothing.
        /// </summary>
        public void hideNotifyIcon()
        {
            if (nIcon != null)
            {
                nIcon.Icon.Dispose();
                nIcon.Dispose();
                nIcon = null;
            }
        }

        private void openHidSetting()
        {
            // Looks for an open top-level window with exactly this title and brings it forward, so
            // a second HidSetting dialog is not opened.
            string title = "Hot key setting";
            IntPtr trayWin = CommApiInterop.Win32.FindWindow(null, title);
            //it should set the specified window
            if (trayWin.ToInt32() != 0)
            {
                CommApiInterop.Win32.SetForegroundWindow(trayWin);
                CommApiInterop.Win32.SetActiveWindow(trayWin);
            }
            else
            {
                HidSetting setting = new HidSetting();
                // ShowDialog blocks here until the setting window closes.
                setting.ShowDialog();
            }
        }
        private CommApiInterop.Win32.BLUETOOTH_ADDRESS mAddr;

        /// <summary>
        /// True while the toggle entry offers the switch to remote. addNotifyIcon resets it to
        /// true, and updateIconMenu changes it from the mode events.
        /// </summary>
        private bool mIsRemote = true;

        private void menuClick(object sender, EventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // Index values come from addNotifyIcon: 0 to 2 follow the menuTexts order, and 3 is
            // the toggle entry, whose index is menuTexts.Length.
            switch (item.Index)
            {
                case 0:
                    Client.SendHidCommand(WM_HID_EVENT_DISCONNET, mAddr);
                    break;
                case 1:
                    openHidSetting();
                    break;
                case 2:
                    //open on screen kb
                    CommApiInterop.Win32.ShellExecute(System.IntPtr.Zero,
			            "open", "OSK.exe",
			            string.Empty, string.Empty, SW_NORMAL);
                    break;
                case 3:
                    // The command sent follows mIsRemote, so a click matches the label that
                    // updateIconMenu last set.
                    if (this.mIsRemote)
                    {
                        Client.SendHidCommand(WM_HID_CMD_TO_REMOTE, mAddr);
                    }
                    else
                    {
                        Client.SendHidCommand(WM_HID_CMD_TO_LOCAL, mAddr);
                    }
                    break;
                default:
                    break;
            }
        }

        public void addNotifyIcon(CommApiInterop.Win32.BLUETOOTH_ADDRESS addr)
        {
            //if current raw8bt addr is connected already, don't double show
            if (nIcon != null)
            {
                return;
            }

            // A new icon always starts in the remote state, matching the localRemote[0] label
            // given to the toggle item below.
            mIsRemote = true;

            mAddr = addr;
            ContextMenu cMenu = new ContextMenu();
            nIcon = new NotifyIcon();

            string nameOfExe = Assembly.GetExecutingAssembly().GetName().Name;
            string path = "pack://application:,,,/";
            path += nameOfExe;
            path += ";component/Resources/Icons/KEYBOARD.ico";

            Uri uri = new Uri(path, UriKind.RelativeOrAbsolute);
            System.Windows.Resources.StreamResourceInfo iconResource = System.Windows.Application.GetResourceStream(uri);
            // The resource stream is disposed once the Icon has been constructed from it.
            using (iconResource.Stream)
            {
                nIcon.Icon = new System.Drawing.Icon(iconResource.Stream);
            }
            for (int i = 0; i < menuTexts.Length; ++i)
            {
                // A null label adds no entry.
                if (menuTexts[i] != null)
                {
                    var item = new MenuItem();
                    item.Index = i;
                    item.Text = menuTexts[i];
                    item.Click += menuClick;
                    cMenu.MenuItems.AddRange(new MenuItem[] { item});
                }
            }
            var toggleItem = new MenuItem();
            // The toggle's index is menuTexts.Length, which is 3, and menuClick handles it as case
            // 3.
            toggleItem.Index = HidNotifyIcon.menuTexts.Length;
            toggleItem.Text = HidNotifyIcon.localRemote[0];
            toggleItem.Click += menuClick;
            cMenu.MenuItems.AddRange(new MenuItem[] { toggleItem});
            nIcon.ContextMenu = cMenu;
            nIcon.Visible = true;
        }
        private void nIcon_MouseClick(object sender, EventArgs e)
        {
        }
        

          
		private static readonly string[] localRemote;


        /// <summary>
        /// Records the mode for menuClick, then relabels the toggle, which it finds at menu
        /// position 3. It relies on all three menuTexts entries having been added before the
        /// toggle.
        /// </summary>
        public void updateIconMenu(bool isRemote)
        {
            this.mIsRemote = isRemote;
            if (nIcon != null)
            {
                if (isRemote)
                {
                    nIcon.ContextMenu.MenuItems[3].Text = HidNotifyIcon.localRemote[0];
                }
                else
                {
                    nIcon.ContextMenu.MenuItems[3].Text = HidNotifyIcon.localRemote[1];
                }
                
            }
        }

    }
}
