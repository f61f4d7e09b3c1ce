/*
 * Runs the main window of a tray application: it builds the page and device tiles, connects to
 * QUARALORInterface, and polls on a timer. Device events can arrive from other threads through
 * OnEvent, which only queues them under lock(this). OnTick runs on the GUI timer, takes the same
 * lock, drains the queue into device tiles and updates every tile wrapper. Two hashtables hold the
 * device tiles and are kept in step. Closing the window only hides it unless Exit was chosen from
 * the tray menu. A static flag blocks tile navigation until OnTransitionComplete clears it.
 */
using DevExpress.XtraEditors;
using NetworkManager.Applications;
using NetworkManager.Log;
using NetworkManager.ServerAPI;
using NetworkManager.ServerAPI.BWC;
using NetworkManager.Theme;
using NetworkManager.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using NetworkManager.Layout;
using NetworkManager.Tiles;
using NetworkManager.Properties;
using NetworkManager.Pages;

namespace NetworkManager
{
    public partial class CNetworkManagerFrame : XtraForm
    {
        private ContextMenu m_kTrayMenu;
        private NotifyIcon m_kTrayIcon;
        /// <summary>
        /// Set only by OnExit; while false, FormClosing cancels every close and just hides the
        /// window.
        /// </summary>
        private bool       m_bTimeToExit;
        /// <summary>
        /// The last window state that was not Minimized, recorded by OnSizeChanged and restored by
        /// OnShow when the tray brings the window back.
        /// </summary>
        private FormWindowState m_eLastWindowState;
        /// <summary>
        /// True when the first command-line argument is "-minimize"; the next minimize seen by
        /// OnSizeChanged then hides the window and clears the flag.
        /// </summary>
        private bool            m_bInitialMinimize;
        private bool            m_bBeenActivated;
        /// <summary>
        /// Ensures the speed-test prompt in OnTick is shown at most once per run, even if the
        /// setting is never saved.
        /// </summary>
        private bool            m_bPromptedForSpeedTest;
        //--------------------------------------------------------------------------------
        public static Thread m_kGUIThread;
        //--------------------------------------------------------------------------------
        private static CNetworkManagerFrame m_kInstance;
        //--------------------------------------------------------------------------------
        public static CNetworkManagerFrame Instance { get { return m_kInstance; } }

        //--------------------------------------------------------------------------------
        public void OnTransitionComplete() { m_bReentryHack = false; }
        //--------------------------------------------------------------------------------
        public CNetworkManagerFrame()
        {
            // Instance returns the most recently constructed frame; it is assigned before anything
            // else in the constructor.
            m_kInstance = this;

            // Installed before InitializeComponent, so the DevExpress controls created there
            // already see this localizer.
            DevExpress.XtraEditors.Controls.Localizer.Active = new QUARALORLocalizer();

            InitializeComponent();

            Graphics kGraphics = CreateGraphics();

            // DPI must reach ScaleManager before ScaleManager.Convert scales the tile ItemSize
            // below.
            ScaleManager.SetDpi(kGraphics.DpiX, kGraphics.DpiY);

            m_kStreamBoostLogo.Visible = false;

            m_kMainTilePanel.Text = "Killer Network Manager";
            this.Text             = "Killer Network Manager";

            m_kGUIThread = Thread.CurrentThread;

            try
            {
                // The relative path resolves against the working directory, unlike the icon path
                // in OnFormLoad; any exception is swallowed and the picture box stays empty.
                m_kLogo.Image = new Bitmap("Logo.png");

            }

            catch (Exception) { }

            this.DoubleBuffered = true;

            this.SuspendLayout();

            m_kMainTilePanel.ItemSize = ScaleManager.Convert(m_kMainTilePanel.ItemSize);
            // The designer's Wi-Fi display tile is taken out of the group and disposed. The field
            // is then nulled, so no later code may touch it.
            m_kDeviceGroup.Items.Remove(m_kWifiDisplayTile);

            // Replaces the designer's Font scaling with DPI scaling against a 96 DPI baseline.
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            this.ResumeLayout(false);

            m_kWifiDisplayTile.Dispose();
            m_kWifiDisplayTile = null;


            System.Reflection.Assembly kAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            FileVersionInfo kInfo = FileVersionInfo.GetVersionInfo(kAssembly.Location);

            // The label shows the file version of the running executable, replacing the designer's
            // placeholder text.
            m_kVersion.Text = "Version " + kInfo.FileVersion;

            m_kTrayMenu = new ContextMenu();
            m_kTrayMenu.MenuItems.Add(Translator.TR("Exit"), new EventHandler(OnExit));
            m_kTrayMenu.MenuItems.Add(Translator.TR("Show"), new EventHandler(OnShow));

            m_kNetworkPageTile.Elements[0].Text = Translator.TR("Network");

            m_kTrayIcon = new NotifyIcon();
            
            m_kTrayIcon.Icon = new Icon(Resources.Killer, 40, 40);
            m_kTrayIcon.ContextMenu = m_kTrayMenu;
            m_kTrayIcon.DoubleClick += new EventHandler(OnShow);
            // The tray icon stays visible for the process lifetime. Its Show item and double-click
            // are the way back once closing has hidden the window.
            m_kTrayIcon.Visible = true;

            ToolTip kToolTip = new ToolTip { ToolTipIcon = ToolTipIcon.Warning, ToolTipTitle = Translator.TR("Warning!")};
            kToolTip.SetToolTip(m_kServiceDisconnected, Translator.TR("Service is offline."));
            // Hidden at start. It is shown again by OnDisconnect, or by OnTick whenever
            // IsConnected is false.
            m_kServiceDisconnected.Visible = false;

            m_eLastWindowState = this.WindowState;
            
            // The handlers are attached before Start(), so any event raised once the interface
            // starts reaches them.
            QUARALORInterface.Instance.Events += this.OnEvent;
            QUARALORInterface.Instance.Connected += OnConnect;
            QUARALORInterface.Instance.Disconnected += OnDisconnect;

            QUARALORInterface.Instance.Start();

            // The designer-built Applications and Performance tiles are replaced by wrapper tiles.
            // The old items are disposed and their fields nulled.
            m_kPageGroup.Items.Remove(m_kPerformanceTile);
            m_kPerformanceTile.Dispose();
            m_kPerformanceTile = null;
            m_kPageGroup.Items.Remove(m_kApplicationsTile);
            m_kApplicationsTile.Dispose();
            m_kApplicationsTile = null;

            // The wrapper's Tile item is what goes into the page group. The wrapper itself goes
            // into m_kTiles, so OnTick calls its Update on every tick.
            NetworkManager.Tiles.ApplicationTile kApplications = new ApplicationTile();
            kApplications.RegisterClickEvent(OnApplications);

            this.SuspendLayout();

            m_kPageGroup.Items.Add(kApplications.Tile);

            this.ResumeLayout(false);

            m_kTiles["Application"] = kApplications; 
                        
            NetworkManager.Tiles.PerformanceTile kPerformance = new PerformanceTile();
            kPerformance.RegisterClickEvent(OnPerformance);

            this.SuspendLayout();
            m_kPageGroup.Items.Add(kPerformance.Tile);
            this.ResumeLayout(false);
            
            m_kTiles["Performance"] = kPerformance;
            // Element 0 is the program path, so only an exact first argument "-minimize" is
            // honoured.
            string[] cmds = System.Environment.GetCommandLineArgs();

            if (cmds.Length > 1)
            {
                if (cmds[1] == "-minimize")
                {
                    m_bInitialMinimize = true;
                    // Minimizing here makes OnSizeChanged see m_bInitialMinimize and hide the
                    // window, leaving only the tray icon.
                    this.WindowState = FormWindowState.Minimized;
                }
            }

            // ControlRemoved is where hover comes back on after RemoveTileMethod switches it off.
            DevExpress.XtraEditors.TileControl kControl = m_kDeviceGroup.Control as DevExpress.XtraEditors.TileControl;
            kControl.ControlRemoved += OnTileControlRemoved;
        }
        //--------------------------------------------------------------------------------
        public delegate void TileDelegate(TileItem _kItem);
        //--------------------------------------------------------------------------------
        void OnExit(object sender, EventArgs e)
        {
            // The flag must be set before Application.Exit, so FormClosing lets the close through
            // and runs its cleanup.
            m_bTimeToExit = true;

            Application.Exit();
        }
        //--------------------------------------------------------------------------------
        void OnShow(object sender, EventArgs e)
        {
            // Undoes a hide from FormClosing or the initial minimize. A minimized window returns
            // to its last non-minimized state, for example Maximized.
            Visible = true;

            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = m_eLastWindowState;
            }
        }
        //--------------------------------------------------------------------------------
        private static bool m_bReentryHack = false;

        void OnApplications(object sender, TileItemEventArgs e)
        {
            // The shared static flag blocks every later tile navigation until OnTransitionComplete
            // resets it, so a double click opens one page only.
            if (m_bReentryHack) return;

            m_bReentryHack = true;

            QUARALORTrace.DMsg("OnApplication");

            Navigation.GoTo<ApplicationsPage>(this);
        }
        //--------------------------------------------------------------------------------
        void OnNetworkPage(object sender, TileItemEventArgs e)
        {
            if (m_bReentryHack) return;

            m_bReentryHack = true;
            Navigation.GoTo<NetworkPage>(this);
        }
        //--------------------------------------------------------------------------------
        void OnPerformance(object sender, TileItemEventArgs e)
        {
            if (m_bReentryHack) return;

            m_bReentryHack = true;

            Navigation.GoTo<PerformancePage>(this);
        }
        //--------------------------------------------------------------------------------
        void OnWired(object sender, TileItemEventArgs e)
        {
            if (m_bReentryHack) return;

            m_bReentryHack = true;
            // Tag holds the device info stored by CreateWiredTile, and it is handed to the page.
            Navigation.GoTo<WiredPage>(this, e.Item.Tag);
        }
        //--------------------------------------------------------------------------------
        void OnWireless(object sender, TileItemEventArgs e)
        {
            if (m_bReentryHack) return;

            m_bReentryHack = true;
            // Tag holds the device info stored by CreateWirelessTile.
            Navigation.GoTo<WirelessPage>(this, e.Item.Tag);
        }
        //--------------------------------------------------------------------------------
        void OnTick(object sender, EventArgs e)
        {
            // this will open door for threads to lock us, with lots of connections/events, packets
            // this can cause freeze in GUI,
            // we ask you, kindly, to keep lock time as short as possible!
            lock (this) 
            {
                // Runs every 250 ms on the GUI thread, while holding the lock that OnEvent needs,
                // so event producers wait until this block ends.
                QUARALORInterface.Instance.OnTick();

                // Events are processed before the update loop, so a tile created this tick is
                // updated at once and a removed wrapper is already out of m_kTiles.
                ProcessEvents();

                // Covers "Application", "Performance" and every "Dev" device wrapper.
                foreach (TileWrapper kTile in m_kTiles.Values)
                {
                    kTile.Update();
                }
                
                NetworkManager.ServerAPI.BWC.AppContainer.Instance.Update();
                ApplicationOrganizer.Instance.Update();                

                // The indicator is re-synced every tick, whatever OnConnect or OnDisconnect last
                // set.
                if (!QUARALORInterface.Instance.IsConnected)
                {
                    m_kServiceDisconnected.Visible = true;
                }
                else
                {
                    m_kServiceDisconnected.Visible = false;
                }
            }

            // This check runs after the lock is released, so the modal box below does not hold up
            // threads queuing events.
            if (QUARALORInterface.Instance.HasInternetConnection && !Utilities.Settings.HasRunInitialSpeedTest() && !m_bPromptedForSpeedTest)
            {
                if (Visible && WindowState != FormWindowState.Minimized)
                {
                    // Set before the message box opens. Timer ticks still fire during the modal
                    // loop, and this flag keeps them from opening a second prompt.
                    m_bPromptedForSpeedTest = true;
                    DialogResult kResult = DevExpress.XtraEditors.XtraMessageBox.Show(
                        Translator.TR("Before you can use the Killer Network Manager to control your applications,\nthe speed of your Internet Service Provider has to be measured.\n\nTo begin a bandwidth test please stop all known Internet applications.\n\nThis will allow a more accurate measurement of your Internet Service Provider's bandwidth.\n\nWould you like to run speed test now?\n\n"),
                        Translator.TR("Network Speed Test"), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);

                    // Yes opens the network page; OnNetworkPage ignores its arguments, so nulls
                    // are fine. The setting is not saved here, so a later launch may prompt again.
                    if (kResult == DialogResult.Yes)
                    {
                        OnNetworkPage(null, null);
                        return;
                    }
                    else
                    {
                        // No saves the setting, so later launches skip the prompt.
                        Utilities.Settings.SetRunInitialSpeedTest(true);
                        return;
                    }
                }


                // A hidden or minimized window is restored and shown instead. On the next tick the
                // condition still holds and the window is now visible, so the prompt appears.
                m_eLastWindowState = FormWindowState.Normal;
                this.WindowState = FormWindowState.Normal;
                Visible = true;
                Show();
            }
        }
        //--------------------------------------------------------------------------------
        private void CNetworkManagerFrame_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any close while the flag is false is cancelled and only hides the window. This
            // includes the one WndProc starts on SC_CLOSE.
            if (!m_bTimeToExit)
            {
                e.Cancel = true;
                Visible = false;
                return;
            }

            // The cleanup runs only on a real exit: modal windows first, then the tray icon, the
            // event handler and finally the interface.
            ModalWindowController.Instance.CloseModalWindows();
            m_kTrayIcon.Dispose();
            QUARALORInterface.Instance.Events -= this.OnEvent;
            QUARALORInterface.Instance.Done();
        }
        //--------------------------------------------------------------------------------
        private Queue< NetworkManager.ServerAPI.DeviceEventArgs> m_kDeviceEventQueue = new Queue<NetworkManager.ServerAPI.DeviceEventArgs>();

        /// <summary>
        /// May be called from any thread. It only queues the event, and the GUI work waits for
        /// OnTick.
        /// </summary>
        private void OnEvent(object sender, NetworkManager.ServerAPI.DeviceEventArgs e)
        {
            lock(this)
            {
                m_kDeviceEventQueue.Enqueue(e);
            }
        }
        //--------------------------------------------------------------------------------
        private void ProcessEvents()
        {
            lock (this)
            {
                if (m_kDeviceEventQueue.Count == 0)
                {
                    return;
                }

                // The queue is read in place and emptied after the loop. This is safe because the
                // lock keeps OnEvent from adding to it meanwhile.
                foreach (NetworkManager.ServerAPI.DeviceEventArgs e in m_kDeviceEventQueue)
                {
                    QUARALORTrace.DMsg("Event: " + e.EventType.ToString() + " ID#:" + e.DeviceId.ToString() + " Type:" + e.Type.ToString());

                    switch (e.EventType)
                    {
                        case DeviceEventType.NewDevice:
                            {
                                // A repeated NewDevice for a known id is skipped; continue moves
                                // on to the next queued event.
                                if (m_kDeviceTiles.ContainsKey(e.DeviceId))
                                {
                                    continue;
                                }

                                // Device types other than Wired and Wireless get no tile.
                                switch (e.Type)
                                {
                                    case DeviceType.Wired:
                                        CreateWiredTile(e);

                                        break;
                                    case DeviceType.Wireless:
                                        CreateWirelessTile(e);

                                        break;
                                }
                                break;
                            }
                        case DeviceEventType.LostDevice:
                            if (m_kDeviceTiles.ContainsKey(e.DeviceId))
                            {
                                // The key format "Dev" plus id must match the one used by the
                                // Create methods and OnDisconnect.
                                String kKey = "Dev" + e.DeviceId.ToString();
                                TileWrapper kWrapper  = m_kTiles[kKey] as TileWrapper;
                                
                                var kItem = m_kDeviceTiles[e.DeviceId] as TileItem;

                                m_kDeviceTiles.Remove(e.DeviceId);

                                // Removal from the control is posted to run after this tick, but
                                // the id leaves m_kDeviceTiles now. With queue [Lost 3, New 3], a
                                // fresh tile for device 3 is created in the same pass.
                                m_kMainTilePanel.BeginInvoke(new TileDelegate(RemoveTileMethod), new object[] { kItem });

                                if (kWrapper != null)
                                {
                                    m_kTiles.Remove(kKey);
                                    (kWrapper as IDisposable)?.Dispose();
                                }
                            }

                            // This runs for every LostDevice event, including ids that had no
                            // tile.
                            GC.Collect();

                        break;
                    }

               }

                // Every queued event is handled once per tick; duplicates of one NewDevice within
                // the batch are caught by the ContainsKey check above.
                m_kDeviceEventQueue.Clear();
            }
        }
        //--------------------------------------------------------------------------------
        private void RemoveTileMethod(TileItem _kItem)
        {
            DevExpress.XtraEditors.TileControl kControl = m_kDeviceGroup.Control as DevExpress.XtraEditors.TileControl;

            // Hover is turned off and the selection cleared before the item leaves the group. Only
            // OnTileControlRemoved turns hover back on.
            kControl.AllowItemHover = false;
            kControl.SelectedItem = null;

            m_kMainTilePanel.SuspendLayout();
            // BeginUpdate and EndUpdate batch the removal into a single redraw of the tile
            // control.
            m_kMainTilePanel.BeginUpdate();
            m_kDeviceGroup.Items.Remove(_kItem);
            m_kMainTilePanel.EndUpdate();
            m_kMainTilePanel.ResumeLayout(false);

            // The item is disposed only after it is out of the group.
            _kItem.Dispose();

            GC.Collect();
        }
        //--------------------------------------------------------------------------------
        private void OnTileControlRemoved(object sender, ControlEventArgs e)
        {
            DevExpress.XtraEditors.TileControl kControl = m_kDeviceGroup.Control as DevExpress.XtraEditors.TileControl;

            kControl.AllowItemHover = true;
        }
        //--------------------------------------------------------------------------------
        private void CreateWiredTile(NetworkManager.ServerAPI.DeviceEventArgs e)
        {
            // The device info goes both to the wrapper and to Tag; OnWired later passes that Tag
            // to WiredPage.
            WiredTile kTile = new WiredTile(e.GetInfo());
            kTile.RegisterClickEvent(OnWired);
            kTile.Tile.Tag = e.GetInfo();

            this.SuspendLayout();
            m_kDeviceGroup.Items.Add(kTile.Tile);
            this.ResumeLayout(false);

            // Each device is entered in both tables under the same id, the wrapper for per-tick
            // updates and the item for removal. LostDevice and OnDisconnect rely on finding it in
            // both.
            m_kTiles["Dev" + e.DeviceId.ToString()] = kTile;
            m_kDeviceTiles[e.DeviceId] = kTile.Tile;

        }
        //--------------------------------------------------------------------------------
        private void CreateWirelessTile(NetworkManager.ServerAPI.DeviceEventArgs e)
        {
            WifiTile kTile = new WifiTile(e.GetInfo());
            kTile.RegisterClickEvent(OnWireless);
            kTile.Tile.Tag = e.GetInfo();

            this.SuspendLayout();
            m_kDeviceGroup.Items.Add(kTile.Tile);
            this.ResumeLayout(false);

            m_kTiles["Dev" + e.DeviceId.ToString()] = kTile;
            m_kDeviceTiles[e.DeviceId] = kTile.Tile;
        }
        //--------------------------------------------------------------------------------
        void OnConnect(object _sender, EventArgs _a)
        {
            // Only hides the indicator. The device tiles cleared by OnDisconnect come back through
            // later NewDevice events.
            m_kServiceDisconnected.Visible = false;
        }
        //--------------------------------------------------------------------------------
        void OnDisconnect(object _sender, EventArgs _a)
        {
            // Takes the same lock as OnTick and OnEvent, so it cannot run while ProcessEvents is
            // changing the device tables.
            lock (this)
            {
                m_kServiceDisconnected.Visible = true;

                this.SuspendLayout();

                // The tiles are removed right away rather than posted, and each item is disposed
                // after it leaves the group.
                foreach (TileItem item in m_kDeviceTiles.Values)
                {
                    m_kDeviceGroup.Items.Remove(item);
                    item.Dispose();
                }

                // The wrappers are found through the device ids. Removing them from m_kTiles
                // during the loop is fine because the loop walks m_kDeviceTiles, not m_kTiles.
                foreach (object kDevice in m_kDeviceTiles.Keys)
                {
                    (m_kTiles["Dev" + kDevice.ToString()] as IDisposable)?.Dispose();
                    m_kTiles.Remove("Dev" + kDevice.ToString());
                }

                this.ResumeLayout(false);

                // The id table is cleared last, because the loop above still needed its keys.
                m_kDeviceTiles.Clear();

                GC.Collect();
            }
        }
        //--------------------------------------------------------------------------------
        private Hashtable m_kDeviceTiles = new Hashtable();
        /// <summary>
        /// m_kTiles maps "Application", "Performance" and "Dev" plus id to tile wrappers;
        /// m_kDeviceTiles above maps a device id to its TileItem.
        /// </summary>
        private Hashtable m_kTiles = new Hashtable();

        //--------------------------------------------------------------------------------
        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Only the first minimize after a "-minimize" start hides the window; the flag is then
            // cleared, so later minimizes stay in the taskbar.
            if (WindowState == FormWindowState.Minimized)
            {
                QUARALORTrace.DMsg("OnSizeChanged - m_bInitialMinimize = " + m_bInitialMinimize);
                if (m_bInitialMinimize)
                {
                    m_bInitialMinimize = false;
                    Visible = false;

                    return;
                }
            }
            else
            {
                // Records Normal or Maximized for OnShow to restore.
                m_eLastWindowState = WindowState;
            }
        }
        //--------------------------------------------------------------------------------
        private void OnResize(object sender, EventArgs e)
        {
            Point kCenter = new Point();

            // Centers the tile panel. With the designer sizes, (984 - 903) / 2 gives 40 by integer
            // division, and (562 - 420) / 2 gives 71.
            kCenter.X = (ClientRectangle.Width - m_kMainTilePanel.Width) / 2;

            kCenter.Y = (ClientRectangle.Height - m_kMainTilePanel.Height) / 2;

            m_kMainTilePanel.Location = kCenter;
        }
        //--------------------------------------------------------------------------------
        private void OnFormLoad(object sender, EventArgs e)
        {
            // Beside the program, whatever the working directory of the start (autostart's differs).
            this.Icon = new Icon(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Application.ico"));
        }
        //--------------------------------------------------------------------------------
        private void OnActivated(object sender, EventArgs e)
        {
            // Only the first activation is handled.
            if (m_bBeenActivated)
                return;

            m_bBeenActivated = true;

            string[] cmds = System.Environment.GetCommandLineArgs();

            if (cmds.Length > 1)
            {
                if (cmds[1] == "-minimize")
                {
                    // Sets the flag again whatever OnSizeChanged has done with it, so one more
                    // minimize will hide the window.
                    m_bInitialMinimize = true;
                }
            }
                
        }
        //--------------------------------------------------------------------------------
        protected override void WndProc(ref Message _kMsg)
        {
            const int WM_QUERYENDSESSION = 0x0011;
            const int WM_SYSCOMMAND = 0x0112;
            const int SC_CLOSE = 0xF060;

            // Returning 1 without calling the base procedure agrees to end the session, after any
            // modal windows are closed.
            if (_kMsg.Msg == WM_QUERYENDSESSION)
            {
                QUARALORTrace.DMsg("Ending Session...");
                ModalWindowController.Instance.CloseModalWindows();
                _kMsg.Result = new IntPtr(1);
                return;
            }
            
            else if (_kMsg.Msg == WM_SYSCOMMAND && (Int32)_kMsg.WParam == SC_CLOSE)
            {
                // Both exit calls raise FormClosing with m_bTimeToExit still false, so the window
                // is hidden. The base procedure then receives SC_CLOSE as well.
                QUARALORTrace.DMsg("CLOSING!!");
                ModalWindowController.Instance.CloseModalWindows();
                Application.Exit();
                Close();
            }

            base.WndProc(ref _kMsg);

            // Checked only after default processing; a message equal to Program.WM_ACTIVATEAPP
            // shows the window.
            if (_kMsg.Msg == Program.WM_ACTIVATEAPP)
            {
                Show();
            } 
        }
    }
}
