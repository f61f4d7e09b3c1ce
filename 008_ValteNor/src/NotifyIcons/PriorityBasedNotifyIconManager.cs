/*
 * Queues tray balloon notices by priority, shows them one at a time on a background thread, and
 * acts on the user's response. DisplayNotifyIcon filters some requests, fills in the tray settings
 * and inserts the notice into m_notifyList under m_lock, then sets m_newNotifyEvent; the thread
 * shows the head, or hides the notice on screen when a notice of equal or higher priority arrives.
 * Balloon callbacks reach SystemEventHandle through the registered system event handler. There the
 * notice is hidden and its action runs: open a folder, store a device permission answer, or open
 * the Bluetooth control panel applet. Then m_currentShowingNotify is cleared and
 * m_currentNotifyEvent is set, so the thread shows the next notice. Each shown notice has a timer
 * that ends it, or fakes a click for permission requests in PopPermission mode 0; Run must be
 * called once to start the thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CommApiInterop;
using ValteNor.Services;
using ValteNor.Infrastructure;
using System.Windows;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Resources;
using System.Reflection;
using System.Linq;

namespace ValteNor.NotifyIcons
{
    /// <summary>
    /// Extra data of an EVENT_COMPLETE notice, boxed into extensionInfo; on a click
    /// SystemEventHandle unboxes it and starts folder with Process.Start when needSchedule is true.
    /// </summary>
    public struct CompletedNotifyExtension
    {
        public CommApi.BD_ADDR addr;
        public string folder;
        public bool needSchedule;
        public CompletedNotifyExtension(CommApi.BD_ADDR address, string fileFolder, bool schedule)
        {
            addr = address;
            folder = fileFolder;
            needSchedule = schedule;
        }
    }

    public class PriorityBasedNotifyIconManager : IDisposable, IPriorityBasedNotifyIconManager
    {
        /// <summary>
        /// One queued or showing notice: the tray icon, its priority and event kind, the timer that
        /// ends it once shown, and extensionInfo, whose type the handlers expect by event (BD_ADDR
        /// for a uuid 0x111F connect, PermissionRequestExtension for a permission request,
        /// CompletedNotifyExtension for a completion).
        /// </summary>
        protected class NotifyIcon
        {
            /// <summary>
            /// Larger values are shown first; AdjustNotifyPriority changes the value once the
            /// notice is on screen.
            /// </summary>
            public int m_priority;
            public SystemTrayIcon m_notifyIcon;
            public int m_trayEvent;
            /// <summary>
            /// Created in ShowNextNotify only after a successful show, and disposed by whichever
            /// path ends the notice.
            /// </summary>
            public System.Threading.Timer m_timer;
            public uint m_uuid;
            public Object extensionInfo;

            /// <summary>
            /// Orders by priority alone: 1 when this notice outranks x, -1 when x outranks it, 0 on
            /// a tie; for example this 3 against x 5 gives -1.
            /// </summary>
            public int Compare(NotifyIcon x)
            {
                if (x.m_priority == m_priority)
                {
                    return 0;
                }
                else if (x.m_priority > m_priority)
                {
                    return -1;
                }
                return 1;
            }
        }

        /// <summary>
        /// Callback message id given to every tray icon; SystemEventHandle acts only on this
        /// message, and OnTimeOut sends it to fake a click.
        /// </summary>
        private const long WM_NOTIFY_MESSAGE = 3036;

        /// <summary>
        /// WM_USER (0x0400) plus 3, 4 and 5 are the shell's balloon hide, balloon timeout and
        /// balloon click notifications, delivered in lParam of the callback.
        /// </summary>
        private const long BALLOON_ACTION_HIDE = 0x0400 + 3;

        private const long BALLOON_ACTION_TIMEOUT = 0x0400 + 4;

        private const long BALLOON_ACTION_CLICKED = 0x0400 + 5;

        /// <summary>
        /// Mouse messages delivered in lParam; SystemEventHandle treats both the same way as a
        /// balloon click.
        /// </summary>
        private const long WM_LBUTTONDBLCLK = 0x0203;

        private const long WM_RBUTTONDOWN = 0x0204;
        
        /// <summary>
        /// Pending notices, sorted by descending priority with ties kept in arrival order;
        /// InsertNotify, OnNewNotify and ShowNextNotify touch it only under m_lock.
        /// </summary>
        private List<NotifyIcon> m_notifyList;//mutual list
        private object m_lock;
        /// <summary>
        /// Set on each insert; it auto-resets, so several inserts before the thread wakes cause a
        /// single OnNewNotify, which looks at the head only.
        /// </summary>
        private AutoResetEvent m_newNotifyEvent;
        /// <summary>
        /// Set when the showing notice ends or fails to show; it wakes the thread to show the next
        /// queued notice.
        /// </summary>
        private AutoResetEvent m_currentNotifyEvent;
        private bool m_exit;
        private int m_iconId;
        /// <summary>
        /// The notice on screen, or null; only ShowNextNotify sets it, and it is cleared when
        /// SystemEventHandle ends the notice or a show fails.
        /// </summary>
        private NotifyIcon m_currentShowingNotify;
        /// <summary>
        /// True while the permission dialog is open; balloon callbacks that arrive meanwhile are
        /// only logged.
        /// </summary>
        private bool m_fIsPermissionDialogShowing;
        private Thread m_NotifyThread;

        /// <summary>
        /// The address of the last uuid 0x111F connect request let through, and the UtcNow ticks of
        /// the last such request whether dropped or not; DisplayNotifyIcon uses both to drop
        /// repeats from one address within 4000 ms.
        /// </summary>
        private CommApi.BD_ADDR m_lastConnectedAudioHFAGAddr;
        private long m_lastConnectedAudioHFAGTicks;

        /// <summary>
        /// Handle from Utils.M2D.Initialize, passed to NeedSwitch2ShellTray and released in
        /// Dispose.
        /// </summary>
        private UIntPtr m_hM2D;

        /// <summary>
        /// Cleared by the first permission notice shown when IsWin8 is true; that first notice
        /// waits 1000 ms after the switch message instead of 200 ms.
        /// </summary>
        private bool m_bFirstNotify = true;

        public PriorityBasedNotifyIconManager(int iconid)
        {
            m_iconId = iconid;
            m_notifyList = new List<NotifyIcon>();
            m_lock = new Object();
            m_newNotifyEvent = new AutoResetEvent(false);
            m_currentNotifyEvent = new AutoResetEvent(false);
            m_exit = false;
            m_currentShowingNotify = null;
            // A zeroed 6-byte address and tick count 0, so the first uuid 0x111F connect fails the
            // 4000 ms test and is shown.
            m_lastConnectedAudioHFAGAddr = new CommApi.BD_ADDR();
            m_lastConnectedAudioHFAGAddr.addr = new byte[6];
            m_lastConnectedAudioHFAGTicks = 0;

            // From here on, SystemEventHandle receives the tray callbacks, so balloon responses
            // can arrive once icons are shown.
            var systemEventHandler = ServiceLocator.GetInstance<ISystemEventHandler>();
            systemEventHandler.RegisterEventHandler(SystemEventHandle);

            // The thread is only created here; nothing is shown until Run starts it. It is a
            // background thread, so that it does not keep the process alive after shutdown.
            m_NotifyThread = new Thread(new ThreadStart(ThreadStart)) { IsBackground = true };
            m_hM2D = Utils.M2D.Initialize();
        }

        //IPriorityBasedNotifyIconManager implement
        public void Run()
        {
            // Thread.Start works only once; a second call to Run throws ThreadStateException.
            if (m_NotifyThread != null)
            {
                m_NotifyThread.Start();
            }
        }

        /// <summary>
        /// Filters the request, fills in the tray settings and queues it; the notice is shown later
        /// on the notify thread. extensionInfo is cast directly for a uuid 0x111F connect and for a
        /// permission request, so it must have the matching type.
        /// </summary>
        public void DisplayNotifyIcon(SystemTrayIcon trayIcon, int priority, int trayEvent, uint uuid, Object extensionInfo)
        {
            if (trayEvent == (int)SystemTrayIconEvent.EVENT_CONNECTED && uuid == 0x111F)
            {
                Logging.Info("****************Display Connected Notify Request**************************");
                long preticks = m_lastConnectedAudioHFAGTicks;
                m_lastConnectedAudioHFAGTicks = DateTime.UtcNow.Ticks;
                // Repeat requests from one address at 0 s, 3 s and 6 s: the first is shown, the
                // second is dropped (3 s apart), and so is the third, because the time was renewed
                // at 3 s although that request was dropped.
                if (m_lastConnectedAudioHFAGTicks - preticks < 4000 * TimeSpan.TicksPerMillisecond
                    && m_lastConnectedAudioHFAGAddr.addr.SequenceEqual(((CommApi.BD_ADDR)extensionInfo).addr))
                {
                    return;
                }

                // The address is remembered only for requests that pass, and is copied into the
                // existing 6-byte array.
                Array.Copy(((CommApi.BD_ADDR)extensionInfo).addr, m_lastConnectedAudioHFAGAddr.addr, 6);
            }
            else if (trayEvent == (int)SystemTrayIconEvent.EVENT_PERMISSION)
            {
                Logging.Info("****************Display Permission Notify Request**************************");
                ulong permission = 0;
                var p = (PermissionRequestExtension)extensionInfo;
                // If the stored value cannot be read, both branches are skipped and the balloon is
                // queued as it is.
                if (PermissionHelper.ReadPermission(p.localAddr, p.addr, uuid, ref permission))
                {
                    Logging.Info("****************Display Permission Notify Request, Success read permission**************************");
                    // The stored expiry is a FILETIME (PermissionHelper.GetTime), so now is one too.
                    ulong currenttime = (ulong)DateTime.UtcNow.ToFileTimeUtc();
                    // Still in the future: the request is answered as trusted for this session and
                    // reported at once, with no balloon shown.
                    if (permission > currenttime)
                    {
                        PermissionHelper.WritePermission(p.localAddr, p.addr, uuid,
                            (long)CommApi.Device_Selection_Service_PERMISSION.DEVICE_SELECTION_SERVICE_TRUSTED_WITHOUT_SAVE);
                        PermissionHelper.NotifyPermissionInfoReady(p.addr, uuid);
                        return;
                    }
                    else
                    {
                        // Past expiry: a denial is stored first and the balloon is still queued
                        // below; the user's answer in SystemEventHandle writes over it.
                        PermissionHelper.WritePermission(p.localAddr, p.addr, uuid,
                           (long)CommApi.Device_Selection_Service_PERMISSION.DEVICE_SELECTION_SERVICE_DENIED);                       
                    }                
                }
            }

            // Callbacks go to the system event handler's window as WM_NOTIFY_MESSAGE, which passes
            // them on to SystemEventHandle; every notice uses the same icon id, m_iconId.
            var systemEventHandler = ServiceLocator.GetInstance<ISystemEventHandler>();
            trayIcon.MessageHandler = systemEventHandler.Handle;
            trayIcon.NotifyFlags = (int)GetNotifyFlags();
            trayIcon.NotifyId = m_iconId;
            trayIcon.NotifyMessageId = (int)WM_NOTIFY_MESSAGE;
            trayIcon.NotifyIcon = GetNotifyIcon();
            trayIcon.NotifyInfoFlags = (int)SystemTrayIcon.NOTIFY_ICON_INFOTIP_FLAGS.NIIF_INFO;
            // Balloon timeout in milliseconds; the timers set in ShowNextNotify can end the notice
            // sooner.
            trayIcon.NotifyTimeout = 20000;

            NotifyIcon notify = new NotifyIcon();
            notify.m_priority = priority;
            notify.m_trayEvent = trayEvent;
            notify.m_notifyIcon = trayIcon;
            notify.m_uuid = uuid;           
            notify.extensionInfo = extensionInfo; 

            InsertNotify(notify);
        }

        /// <summary>
        /// Loads Hint.ico from this assembly's resources through a pack URI; on any failure it
        /// returns IntPtr.Zero and the notice is set up without an icon handle.
        /// </summary>
        private IntPtr GetNotifyIcon()
        {
            IntPtr hIcon = IntPtr.Zero;
            try
            {
                string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                string iconRelativePath = @"pack://application:,,,/";
                iconRelativePath += assemblyName;
                iconRelativePath += ";component/Resources/Icons/";
                iconRelativePath += "Hint" + ".ico";


                StreamResourceInfo sri = Application.GetResourceStream(new Uri(iconRelativePath, UriKind.RelativeOrAbsolute));
                System.Drawing.Icon icon = new System.Drawing.Icon(sri.Stream);
                hIcon = icon.Handle;
            }
            catch (Exception)
            {
            }
            return hIcon;
        }

        /// <summary>
        /// Icon, balloon info and callback message fields are set on every notice.
        /// </summary>
        private uint GetNotifyFlags()
        {
            return (uint)SystemTrayIcon.TRAY_ICON_MASKS.NIF_ICON | (uint)SystemTrayIcon.TRAY_ICON_MASKS.NIF_INFO |
                 (uint)SystemTrayIcon.TRAY_ICON_MASKS.NIF_MESSAGE;

        }

        /// <summary>
        /// Inserts before the first entry of lower priority, or appends, so ties keep arrival
        /// order. Example: with queued priorities 5, 3, 3, a new 4 goes to index 1 and a new 3 is
        /// appended after both 3s.
        /// </summary>
        private void InsertNotify(NotifyIcon notify)
        {
            Logging.Info("****************insert Notify Request**************************");
            lock (m_lock)
            {
                for (int i = 0; i < m_notifyList.Count; i++)
                {
                    if (notify.Compare(m_notifyList[i]) == 1)
                    {
                        m_notifyList.Insert(i, notify);
                        Logging.Info("****************insert Notify m_notifyList.Insert**************************");
                        // A notice put ahead of others wakes the thread too, so that it can
                        // pre-empt the one showing.
                        m_newNotifyEvent.Set();
                        return;
                    }
                }
                m_notifyList.Add(notify);
                m_newNotifyEvent.Set();
            }
            Logging.Info("****************insert Notify Request Done**************************");
        }

        /// <summary>
        /// Runs on the notify thread after an insert. With nothing showing it shows the head;
        /// otherwise it hides the current notice when the head's priority is equal or higher, and
        /// the resulting hide callback ends that notice and lets the head show next.
        /// </summary>
        private void OnNewNotify()
        {
            Logging.Info("**************** OnNewNotify() **************************");
            if (m_currentShowingNotify == null)
            {
                Logging.Info("****************Try to show next Notify Request**************************");
                ShowNextNotify();
            }
            else
            {
                lock (m_lock)
                {
                    Logging.Info(" ********** m_notifyList.Count = {0} **********", m_notifyList.Count);
                    Logging.Info(" ********** m_notifyList.m_notifyIcon = {0} **********", m_currentShowingNotify.m_notifyIcon == null ? 0 : 1);
                    // Compare below 1 means the head's priority is at least the current one's; for
                    // example current 2 against head 2 gives 0, so an equal notice pre-empts. The
                    // hidden notice is not queued again.
                    if (m_notifyList.Count > 0 && m_currentShowingNotify.Compare(m_notifyList[0]) < 1)
                    {
                        Logging.Info("**************** if (m_notifyList.Count > 0 && m_currentShowingNotify.Compare(m_notifyList[0]) < 1) **************************");
                        // The timer is disposed before the hide, so OnTimeOut is not scheduled
                        // again for this notice.
                        m_currentShowingNotify.m_timer.Dispose();
                        m_currentShowingNotify.m_notifyIcon.HideNotifyIcon();
                    }
                }
            }
        }

        /// <summary>
        /// Called right after a notice is shown, so it sets the priority the shown notice holds
        /// against pre-emption in OnNewNotify. A permission notice drops by one, connect and the
        /// last listed kind fall to 1, a completion falls to 2, and other kinds keep theirs.
        /// Example: a permission notice queued at 5 is pre-empted once shown by any new notice of 4
        /// or more.
        /// </summary>
        private void AdjustNotifyPriority(NotifyIcon notify)
        {
            if (notify.m_trayEvent == (int)SystemTrayIconEvent.EVENT_PERMISSION)
            {
                notify.m_priority--;
            }
            else if (notify.m_trayEvent == (int)SystemTrayIconEvent.EVENT_CONNECTED)
            {
                notify.m_priority = 1;
            }
            else if (notify.m_trayEvent == (int)SystemTrayIconEvent.EVENT_COMPLETE)
            {
                notify.m_priority = 2;
            }
            else if(notify.m_trayEvent == (int)SystemTrayIconEvent.WIDCOMM_REPLACE_MICROSOFT)
            {
                notify.m_priority = 1;
            }           
        }

        /// <summary>
        /// Timer callback on a thread-pool thread; it repeats at the period set in ShowNextNotify
        /// until the timer is disposed.
        /// </summary>
        private void OnTimeOut(Object state)
        {            
            if (m_currentShowingNotify != null)
            {
                Logging.Info("**************** OnTimeOut() **************************");
                int popmode = ReadPopPermission();
                // In PopPermission mode 0 a permission notice is not left to the user: a click is
                // faked by sending the tray window the callback a real click produces, with wParam
                // 1, so SystemEventHandle opens the dialog. SendMessage waits until that handler
                // returns.
                if (popmode == 0 && m_currentShowingNotify.m_trayEvent == (int)SystemTrayIconEvent.EVENT_PERMISSION)
                {
                    var systemEventHandler = ServiceLocator.GetInstance<ISystemEventHandler>();
                    IntPtr hTrayWnd = systemEventHandler.Handle;
                    Win32.SendMessage(hTrayWnd, (int)WM_NOTIFY_MESSAGE, 1, (int)BALLOON_ACTION_CLICKED);
                }
                else
                {
                    // Deleting the icon while its balloon shows makes the shell send the tray
                    // window NIN_BALLOONHIDE before the delete returns; SystemEventHandle then
                    // ends the notice and signals the next, as after OnNewNotify's hide.
                    m_currentShowingNotify.m_timer.Dispose();
                    m_currentShowingNotify.m_notifyIcon.HideNotifyIcon();
                }                
            }
        }
        
        /// <summary>
        /// PopPermission under the vendor key; a missing key or value reads as 0.
        /// </summary>
        private static int ReadPopPermission()
        {
            using (RegistryKey keypath = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Pritebex\VistaAddOn", false))
            {
                return keypath == null ? 0 : (int)keypath.GetValue("PopPermission", 0);
            }
        }

        /// <summary>
        /// Takes the head of the queue and shows it. If the queue is empty, m_currentShowingNotify
        /// stays as it is; every caller reaches here with it null, so nothing is shown.
        /// </summary>
        private void ShowNextNotify()
        {            
            Logging.Info("**************** ShowNextNotify() **************************");

            lock (m_lock)
            {
                if (m_notifyList.Count > 0)
                {
                    m_currentShowingNotify = m_notifyList[0];
                    m_notifyList.RemoveAt(0);
                }
            }

            if (m_currentShowingNotify != null)
            {
                // When IsWin8 is true and the notice is a permission request, a message is sent to
                // a window found by its class name, if NeedSwitch2ShellTray says so and the window
                // exists; the thread then sleeps before showing.
                if (Utils.M2D.IsWin8() && m_currentShowingNotify.m_trayEvent == (int)SystemTrayIconEvent.EVENT_PERMISSION)
                {
                    if (Utils.M2D.NeedSwitch2ShellTray(m_hM2D))
                    {
                        IntPtr formerTrayHwnd = Win32.FindWindow("Pritebex-{D66A4CBC-6F0F-4905-8378-9C23D368B904}", null);
                        Logging.Info("FindWindow = {0}", formerTrayHwnd);
                        if(formerTrayHwnd != IntPtr.Zero)
                        {
                            Win32.SendMessage(formerTrayHwnd, 0x8100, 0x0, 0x0);
                        }
                        
                        Thread.Sleep(m_bFirstNotify ? 1000 : 200);
                    }

                    // The first such permission notice clears the flag whether or not a switch was
                    // needed.
                    if(m_bFirstNotify)
                    {
                        m_bFirstNotify = false;
                    }
                }

                // PopPermission picks the timer. Mode 0 with a permission notice gives 20 ms, then
                // every 10 ms, so OnTimeOut fakes a click almost at once. Mode 0 with any other
                // notice gives 2000 ms, then every 1000 ms. Any other mode gives 20000 ms, then
                // every 100 s.
                int popmode = ReadPopPermission();
                Logging.Info("****************Show Notify Request PopPermission = {0}**************************", popmode);
                bool ret = m_currentShowingNotify.m_notifyIcon.ShowNotifyIcon();
                if (ret)
                {
                    Logging.Info("****************Show Notify Request sucessfully***************************");
                    if (popmode == 0)
                    {
                        if (m_currentShowingNotify.m_trayEvent == (int)SystemTrayIconEvent.EVENT_PERMISSION)
                        {
                            Logging.Info("****************Show Notify Request OnTimeOut = 20***************************");
                            m_currentShowingNotify.m_timer = new System.Threading.Timer(OnTimeOut, null, 20, 10);
                        }
                        else
                        {
                            //Wait 2 seconds (Bug 165018)
                            Logging.Info("****************Show Notify Request OnTimeOut = 2000***************************");
                            m_currentShowingNotify.m_timer = new System.Threading.Timer(OnTimeOut, null, 2000, 1000);
                        }
                    }
                    else
                    {
                        m_currentShowingNotify.m_timer = new System.Threading.Timer(OnTimeOut, null, 20000, 100 * 1000);
                    }
                    // Runs only after a successful show; see AdjustNotifyPriority.
                    AdjustNotifyPriority(m_currentShowingNotify);
                }
                else
                {
                    Logging.Info("****************Show Notify Request failed**************************");
                    // A failed show drops the notice and signals the thread at once to try the
                    // next.
                    m_currentShowingNotify = null;
                    m_currentNotifyEvent.Set();
                }
            }
        }

        /// <summary>
        /// Notify thread loop. WaitAny returns the lowest signalled index, so a pending insert is
        /// handled before a finished notice; OnNewNotify and ShowNextNotify run only on this
        /// thread.
        /// </summary>
        protected void ThreadStart()
        {
            while (!m_exit)
            {
                Logging.Info("**************** ThreadStart() **************************");
                int handle = WaitHandle.WaitAny(new AutoResetEvent[] { m_newNotifyEvent, m_currentNotifyEvent });
                if (handle == 0)
                {
                    OnNewNotify();
                }
                else if (handle == 1)
                {
                    ShowNextNotify();
                }
            }
        }

        /// <summary>
        /// Notify Event
        /// </summary>
        /// <param name="msg">WM_NOTIFY_MESSAGE</param>
        /// <param name="lParam">Notify|User Clicker Message</param>
        public void SystemEventHandle(int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            Logging.Info("****************systemevent handle msg ={0} ,wParam={1},lParam={2}*********************", msg, wParam, lParam);
            // Only callbacks with wParam 1 are handled; OnTimeOut sends exactly that.
            if (msg == WM_NOTIFY_MESSAGE && (Int64)wParam == 0x0001)//adjust for 64bit
            {
                Int64 bmsg = (Int64)lParam;
                // Balloon hide, timeout and click, double-click and right-button-down all end the
                // notice; any other lParam is ignored.
                if (bmsg == BALLOON_ACTION_HIDE || bmsg == BALLOON_ACTION_TIMEOUT || bmsg == BALLOON_ACTION_CLICKED
                    || bmsg == WM_LBUTTONDBLCLK || bmsg == WM_RBUTTONDOWN)
                {
                    try
                    {
                        Logging.Info("****************Receive Notify Icon Response Event  bmsg ={0}**************************", bmsg);
                        if (m_currentShowingNotify != null)
                        {                            
                            if (!m_fIsPermissionDialogShowing)
                            {
                                // From here on, double-click and right-button-down take the same
                                // path as a balloon click.
                                if (bmsg == WM_LBUTTONDBLCLK || bmsg == WM_RBUTTONDOWN)
                                {
                                    bmsg = BALLOON_ACTION_CLICKED;
                                }
                                // The notice is taken off the tray before its action runs, so the
                                // permission dialog opens with the balloon already gone.
                                m_currentShowingNotify.m_timer.Dispose();
                                m_currentShowingNotify.m_notifyIcon.HideNotifyIcon();

                                if (m_currentShowingNotify.m_trayEvent == (int)SystemTrayIconEvent.EVENT_COMPLETE
                                    && bmsg == BALLOON_ACTION_CLICKED)
                                {
                                    Logging.Info("****************NOTIFY EVENT COMPLETE && BALLOON ACTION CLICKED**************************");
                                    CompletedNotifyExtension ex = (CompletedNotifyExtension)m_currentShowingNotify.extensionInfo;
                                    // Only a click with needSchedule true opens the folder; a hide
                                    // or timeout opens nothing.
                                    if (ex.needSchedule)
                                    {
                                        Logging.Info("****************needSchedule**************************");
                                        System.Diagnostics.Process.Start(ex.folder);
                                    }
                                }
                                else if (m_currentShowingNotify.m_trayEvent == (int)SystemTrayIconEvent.EVENT_PERMISSION)
                                {
                                    Logging.Info("****************NOTIFY EVENT_PERMISSION**************************");
                                    CommApi.BD_ADDR localaddr = ((PermissionRequestExtension)m_currentShowingNotify.extensionInfo).localAddr;
                                    CommApi.BD_ADDR remoteaddr = ((PermissionRequestExtension)m_currentShowingNotify.extensionInfo).addr;
                                    // Only a click leads to the dialog; hide and timeout store a
                                    // denial in the else branch below.
                                    if (bmsg == BALLOON_ACTION_CLICKED)
                                    {
                                        Logging.Info("****************BALLOON ACTION CLICKED**************************");
                                        int popmode = ReadPopPermission();
                                        string name = PermissionHelper.GetDeviceName(remoteaddr);
                                        IShowUiService showUiService = ServiceLocator.GetInstance<IShowUiService>();
                                        // Set around the blocking dialog call so that callbacks
                                        // during it are ignored; if the call throws, the catch
                                        // resets it.
                                        m_fIsPermissionDialogShowing = true;
                                        // Timeout passed to the dialog: 10 in PopPermission mode
                                        // 1, 20 otherwise.
                                        int dialogTimeout = 20;
                                        if (popmode == 1)
                                        {
                                            dialogTimeout = 10;
                                        }
                                        UserPermission permission = showUiService.ShowPermissionDialog(m_currentShowingNotify.m_uuid, name, dialogTimeout);
                                        m_fIsPermissionDialogShowing = false;
                                        Logging.Info("****************Get user choice**************************");
                                        // PERMISSION_NULL and any choice not listed below both
                                        // store a denial.
                                        if (permission.Choice != PermissionChoice.PERMISSION_NULL)
                                        {
                                            switch (permission.Choice)
                                            {
                                                // ALWAYS stores TRUSTED; ONLY_CURRENT and FOR_AWHILE
                                                // store TRUSTED_WITHOUT_SAVE.
                                                case PermissionChoice.PERMISSION_ALWAYS:
                                                    PermissionHelper.WritePermission(localaddr, remoteaddr, m_currentShowingNotify.m_uuid,
                                                      (long)CommApi.Device_Selection_Service_PERMISSION.DEVICE_SELECTION_SERVICE_TRUSTED);
                                                    break;
                                                case PermissionChoice.PERMISSION_ONLY_CURRENT:
                                                    PermissionHelper.WritePermission(localaddr, remoteaddr, m_currentShowingNotify.m_uuid,
                                                     (long)CommApi.Device_Selection_Service_PERMISSION.DEVICE_SELECTION_SERVICE_TRUSTED_WITHOUT_SAVE);
                                                    break;
                                                case PermissionChoice.PERMISSION_FOR_AWHILE:
                                                    ulong t = PermissionHelper.GetTime();
                                                    // Seconds to 100-ns FILETIME units: 60 s gives
                                                    // 600,000,000 added to the current time.
                                                    ulong ticks = permission.TimeChoiceInSecond * 10 * 1000 * 1000;
                                                    t += ticks;
                                                    // The expiry time is written before the grant;
                                                    // DisplayNotifyIcon later compares it with the
                                                    // current FILETIME.
                                                    PermissionHelper.WritePermissionTime(localaddr, remoteaddr, m_currentShowingNotify.m_uuid, t);
                                                    PermissionHelper.WritePermission(localaddr, remoteaddr, m_currentShowingNotify.m_uuid,
                                                      (long)CommApi.Device_Selection_Service_PERMISSION.DEVICE_SELECTION_SERVICE_TRUSTED_WITHOUT_SAVE);
                                                    break;
                                                default:
                                                    PermissionHelper.WritePermission(localaddr, remoteaddr, m_currentShowingNotify.m_uuid,
                                                        (long)CommApi.Device_Selection_Service_PERMISSION.DEVICE_SELECTION_SERVICE_DENIED);
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            PermissionHelper.WritePermission(localaddr, remoteaddr, m_currentShowingNotify.m_uuid,
                                                (long)CommApi.Device_Selection_Service_PERMISSION.DEVICE_SELECTION_SERVICE_DENIED);
                                        }
                                    }
                                    else
                                    {
                                        PermissionHelper.WritePermission(localaddr, remoteaddr, m_currentShowingNotify.m_uuid,
                                            (long)CommApi.Device_Selection_Service_PERMISSION.DEVICE_SELECTION_SERVICE_DENIED);
                                    }                                    
                                    // Runs after any of the writes above, so the requester is told
                                    // once the permission notice ends.
                                    PermissionHelper.NotifyPermissionInfoReady(remoteaddr, m_currentShowingNotify.m_uuid);
                                }
                                else if (m_currentShowingNotify.m_trayEvent == (int)SystemTrayIconEvent.WIDCOMM_REPLACE_MICROSOFT)
                                {
                                    if (bmsg == BALLOON_ACTION_CLICKED)
                                    {
                                        // Opens the Bluetooth control panel applet through
                                        // rundll32, and only on a click.
                                        Process.Start("rundll32.exe", "shell32.dll,Control_RunDLL bthprops.cpl,,1");
                                        Logging.Info("show bluetooth property dialog");
                                    }
                                }
                                // Ends the notice and wakes the notify thread to show the next
                                // one.
                                m_currentShowingNotify = null;
                                m_currentNotifyEvent.Set();
                            }
                            else
                            {
                                Logging.Info("****************m_fIsPermissionIsShowing**************************");
                            }
                        }
                        else
                        {
                            Logging.Info("****************m_currentShowingNotify is NULL**************************");
                        }
                    }
                    catch (Exception e)
                    {
                        Logging.Error("SystemEventHandler exception {0}", e.Message);
                        m_fIsPermissionDialogShowing = false;
                        try
                        {
                            // The hide and timer disposal may already have run; a failure in this
                            // cleanup is only logged.
                            m_currentShowingNotify.m_notifyIcon.HideNotifyIcon();
                            m_currentShowingNotify.m_timer.Dispose();
                            if (m_currentShowingNotify.m_trayEvent == (int)SystemTrayIconEvent.EVENT_PERMISSION)
                            {
                                // The waiting requester is answered with a denial.
                                PermissionRequestExtension request = (PermissionRequestExtension)m_currentShowingNotify.extensionInfo;
                                PermissionHelper.WritePermission(request.localAddr, request.addr, m_currentShowingNotify.m_uuid,
                                    (long)CommApi.Device_Selection_Service_PERMISSION.DEVICE_SELECTION_SERVICE_DENIED);
                                PermissionHelper.NotifyPermissionInfoReady(request.addr, m_currentShowingNotify.m_uuid);
                            }
                        }
                        catch (Exception e2)
                        {
                            Logging.Error("SystemEventHandler exception == {0}", e2.Message);
                        }
                        finally
                        {
                            // The error path clears the current notice and signals the next one.
                            m_currentShowingNotify = null;
                            m_currentNotifyEvent.Set();
                        }
                    }
                }
            }
        }

        #region IDisposable 成员

        private bool disposed;

        /// <summary>
        /// Runs once, and later calls do nothing. All steps share one try, so an exception stops
        /// the steps after it and is swallowed; disposed is still set.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                try
                {
                    m_NotifyThread.Abort();
                    m_notifyList.Clear();

                    var systemEventHandler = ServiceLocator.GetInstance<ISystemEventHandler>();
                    // After deregistering, tray callbacks no longer reach SystemEventHandle.
                    systemEventHandler.DeregisterEventHandler(SystemEventHandle);

                    Utils.M2D.Uninitialize(m_hM2D);
                }
                catch (Exception)
                {
                }
                disposed = true;
            }
        }

        #endregion
    }
}
