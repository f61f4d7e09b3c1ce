/*
 * Shows the connection state of one remote Bluetooth device: a center image for connected or not,
 * a signal-strength image, and icons for both device classes, all held in dependency properties
 * the view binds to. State arrives on two paths. IconClient callbacks to OnIconEvent carry classic
 * connect and signal levels, and ViewRequestedEvent messages to connectEvent start a spinning
 * image and switch the LE state on or off. While LE is connected, the LE state wins and icon
 * callbacks are dropped. Updates from timer, client and event threads go through the
 * SynchronizationContext captured in the constructor, and the client is released on application
 * exit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using Win7UI.Infrastructure;
using CommApiInterop;
using System.Timers;
using System.Text;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
namespace Win7UI.Modules.Operation
{
    /// <summary>
    /// Interaction with MainView.xaml
    /// </summary>
    public partial class MainView
    {
        /// <summary>
        /// All four image properties default to null; the constructor fills them from the view's
        /// resources before DataContext is set.
        /// </summary>
        public static readonly DependencyProperty PicProperty = DependencyProperty.Register("Pic", typeof(ImageSource), typeof(MainView), new PropertyMetadata(null));
        public static readonly DependencyProperty rssPicProperty = DependencyProperty.Register("rssPic", typeof(ImageSource), typeof(MainView), new PropertyMetadata(null));
        public static readonly DependencyProperty typeIconProperty = DependencyProperty.Register("typeIcon", typeof(ImageSource), typeof(MainView), new PropertyMetadata(null));
        public static readonly DependencyProperty myIconProperty = DependencyProperty.Register("myIcon", typeof(ImageSource), typeof(MainView), new PropertyMetadata(null));

        
        /// <summary>
        /// This is the period in milliseconds between frames of the connecting spin, so a full
        /// 14-frame turn takes 14 × 300 = 4200 ms.
        /// </summary>
        private const double interval = 300;
        public const int NO_RSS = 6; //rssIndex=6,说明没有切换成功

        public const int CENTER_CONNECT = 1; //centerIndex = 1,表示蓝牙已连接.
        public const int CENTER_DISCONNECT = 0; //centerIndex = 0, 表示蓝牙未连接.

        /// <summary>
        /// The remote address is converted to the raw 8-byte form that the icon client is
        /// initialized with.
        /// </summary>
        private Win32.BLUETOOTH_ADDRESS addr;
        private CommApiInterop.TelriRio.IconClient Client;

        public System.Timers.Timer timer;
        /// <summary>
        /// This is the index of the next spin frame; OnTimerEvent keeps it in 0..13 and
        /// connectEvent resets it to 0.
        /// </summary>
        private int count;

        private readonly IUnityContainer m_Container;

        private SynchronizationContext SynchronizationContext { get; set; }

        public string remoteName { get; set; }
        public string localName { get; set; }
        public string deviceType { get; set; }

        private bool isConnecting; //截止此时，蓝牙未连接，但不表示LE一定未连接.

        internal ImageSource Pic
        {
            get { return (ImageSource)GetValue(PicProperty); }
            set { SetValue(PicProperty, value); }
        }

        internal ImageSource rssPic
        {
            get { return (ImageSource)GetValue(rssPicProperty); }
            set { SetValue(rssPicProperty, value); }
        }

        internal ImageSource typeIcon
        {
            get { return (ImageSource)GetValue(typeIconProperty); }
            set { SetValue(typeIconProperty, value); }
        }

        internal ImageSource myIcon
        {
            get { return (ImageSource)GetValue(myIconProperty); }
            set { SetValue(myIconProperty, value); }
        }

        /// <summary>
        /// Only the LeConnected and LeDisconnected messages set and clear this flag; while it is
        /// true, OnIconEvent returns before touching the images.
        /// </summary>
        bool isLeConnected;
        public readonly IEventAggregator m_eventAgg;

        public MainView(IEventAggregator arg)
        {
            InitializeComponent();
            // The context is captured here, so the view must be constructed on its UI thread;
            // every later image update is sent through it.
            SynchronizationContext = SynchronizationContext.Current;

            Pic = GetIconFromResource("png1");
            rssPic = GetIconFromResource("no_connection");
            typeIcon = GetIconFromResource(CommData.GetImageName(ApplicationInfo.Instance.DeviceInfo.DeviceClass));
            myIcon = GetIconFromResource(CommData.GetImageName(ApplicationInfo.Instance.g_LocalDevice.DeviceClass));

            addr = new Win32.BLUETOOTH_ADDRESS();
            addr.rgBytes = CommApi.ToRaw8BloothAddress(ApplicationInfo.Instance.Address.addr);

            // The client is initialized with the remote address before the handler is attached;
            // Application_Exit detaches the same handler before calling Uninitialize.
            Client = new CommApiInterop.TelriRio.IconClient();
            Client.Initialize(addr);
            Client.OnIconEvent += new CommApiInterop.TelriRio.OnIconEventDelegate(OnIconEvent);

            remoteName = ApplicationInfo.Instance.DeviceInfo.Name;
            localName = ApplicationInfo.Instance.g_LocalDevice.Name;
            deviceType = CommData.GetDeviceTypeFromBtClass(ApplicationInfo.Instance.DeviceInfo.DeviceClass);
            // The view binds to its own properties, so remoteName, localName and deviceType are
            // set before the bindings read them.
            DataContext = this;

            // The timer is created disabled; only an onConnecting message starts it, and
            // OnIconEvent or LeConnected stops it.
            timer = new System.Timers.Timer(interval);
            timer.Elapsed += new ElapsedEventHandler(OnTimerEvent);
            timer.Enabled = false;

            m_eventAgg = arg;

            // With the default subscription options, the handler runs on whatever thread
            // publishes, which is why connectEvent marshals its image changes.
            m_eventAgg.GetEvent<ViewRequestedEvent>().Subscribe(connectEvent);

            Application.Current.Exit += Application_Exit;

        }

        /// <summary>
        /// 退出的时候就去掉：OnIconEvent事件！！
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Application_Exit(object sender, ExitEventArgs e)
        {
            // A new delegate over the same target and method compares equal to the one added, so
            // this removes the subscription.
            Client.OnIconEvent -= new CommApiInterop.TelriRio.OnIconEventDelegate(OnIconEvent);
            Client.Uninitialize();
        }
        void OnTimerEvent(object source, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the frame change goes
            // through the captured context.
            SynchronizationContext.SendAndExecuteSecure(obj =>
                {
                    Pic = GetIconFromResource("rotate" + count);

                    // The index wraps after the last frame: with count 13, rotate13 is shown and
                    // count becomes (13 + 1) % 14 = 0.
                    count = (count + 1) % 14;
                }, null);
        }


        /// <summary>
        /// 接收连接事件. 目的是为了实现连接过程中的 旋转icon. 
        /// </summary>
        /// <param name="message"></param>
        public void connectEvent(string message)
        {
            if (message.Equals("onConnecting"))
            {
                // A repeated onConnecting while already spinning is ignored, so the frame sequence
                // is not restarted.
                if (isConnecting)
                {
                    return;
                }

                isConnecting = true;
                count = 0;
                timer.Enabled = true;
            }
            else if (message.Equals("endConnecting"))
            {
                // Only the flag and frame index reset here, so a later onConnecting starts again
                // from frame 0; OnIconEvent or LeConnected stops the timer itself.
                isConnecting = false;
                count = 0;
            }
            else if (message.Equals("LeConnected"))
            {
                // Once LE is up, OnIconEvent is ignored, so this full-strength state stays until
                // "LeDisconnected" arrives; the spin stops here, as no icon event will stop it.
                timer.Enabled = false;
                SynchronizationContext.SendAndExecuteSecure(obj =>
                {
                    Pic = GetIconFromResource("connected");
                    rssPic = GetIconFromResource("rssi_5");
                }, null);

                isLeConnected = true;
            }
            else if (message.Equals("LeDisconnected"))
            {
                // This restores the disconnected images; once the flag below is cleared, icon
                // callbacks are handled again and the next one repaints from classic state.
                SynchronizationContext.SendAndExecuteSecure(obj =>
                {
                    Pic = GetIconFromResource("png1");
                    rssPic = GetIconFromResource("no_connection");
                }, null);
                isLeConnected = false;
            }
        }


        /// <summary>
        /// 根据资源ID，获取所对应的图片
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        protected ImageSource GetIconFromResource(string id)
        {
            // The as-cast yields null when the resource is not an ImageSource, and that null then
            // clears the property it is assigned to.
            return Resources[id] as ImageSource;
        }

        /// <summary>
        /// 当电脑与手机进行联系后，就会发送此事件给本程序. centerIndex的含义：1表示蓝牙已连接，0表示蓝牙未连接。
        /// </summary>
        /// <param name="centerIndex"></param>
        /// <param name="rssIndex"></param>
        protected void OnIconEvent(int centerIndex, int rssIndex)
        {
            // While LE is connected, the LE state takes priority over classic reports.
            if (isLeConnected)
            {
                return;
            }

            // Any report from the client ends the connecting spin before the images are replaced.
            if (timer.Enabled)
            {
                timer.Enabled = false;
            }

            // The client calls back on its own thread, so the images are set through the view's
            // context, as the other handlers do.
            SynchronizationContext.SendAndExecuteSecure(obj =>
            {
                if (centerIndex == CENTER_CONNECT)
                {
                    Pic = GetIconFromResource("connected");
                }
                else
                {
                    Pic = GetIconFromResource("png1");
                }

                // Levels 1 to 5 map to rssi_1 through rssi_5, while 0, NO_RSS (6) and any other
                // value show no_connection; so rssIndex 3 shows rssi_3 and 7 falls to the default.
                switch (rssIndex)
                {
                    case 0: //没信号
                        rssPic = GetIconFromResource("no_connection");
                        break;
                    case 1://信号1格
                        rssPic = GetIconFromResource("rssi_1");
                        break;
                    case 2://信号2格
                        rssPic = GetIconFromResource("rssi_2");
                        break;
                    case 3://信号3格
                        rssPic = GetIconFromResource("rssi_3");
                        break;
                    case 4://信号4格
                        rssPic = GetIconFromResource("rssi_4");
                        break;
                    case 5://信号5格
                        rssPic = GetIconFromResource("rssi_5");
                        break;
                    case 6://无法访问
                        rssPic = GetIconFromResource("no_connection");
                        break;
                    default:
                        rssPic = GetIconFromResource("no_connection");
                        break;
                }
            }, null);
        }

        private void onComputerClick(object sender, MouseButtonEventArgs e)
        {
            // This shell namespace path opens the "Computer" folder, shown normally.
            Win32.ShellExecute(IntPtr.Zero, "open", "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}", string.Empty, string.Empty, (int)Win32.SHOW_WINDOW.ShowNormal);
        }

        private void onRemoteClick(object sender, MouseButtonEventArgs e)
        {
            // This is published on the same event the view subscribes to; connectEvent matches
            // none of its branches for onBrowse, so the images stay as they are.
            m_eventAgg.GetEvent<ViewRequestedEvent>().Publish("onBrowse");
            
        }

        private void onSearchClick(object sender, MouseButtonEventArgs e)
        {
            // The window search runs on a pool thread, away from the UI thread that raised the
            // click.
            ThreadPool.QueueUserWorkItem(FocusMyApplicationToRemoteConnHandle);
        }

        /// <summary>
        /// 给窗口标题 是手机名字的窗口设置焦点，如果找到了，就设置焦点。
        /// </summary>
        /// <param name="obj"></param>
        static void FocusMyApplicationToRemoteConnHandle(Object obj)
        {
            // Windows of this process other than the main window are candidates, and the first
            // whose title contains the remote device name is brought forward; otherwise the system
            // Bluetooth properties dialog opens for the device described below.
            uint curProcessId = Win32.GetCurrentProcessId();

            /////////////////////////////////////////////////////////////
            ///首先准备好search的条件！
            Win32.BLUETOOTH_DEVICE_INFO device = new Win32.BLUETOOTH_DEVICE_INFO
            {
                dwSize = CommApi.GetSizeOf<Win32.BLUETOOTH_DEVICE_INFO>(),
                Address = new Win32.BLUETOOTH_ADDRESS { rgBytes = CommApi.ToRaw8BloothAddress(ApplicationInfo.Instance.Address.addr) },
                szName = ApplicationInfo.Instance.DeviceInfo.Name,
                ulClassofDevice = ApplicationInfo.Instance.DeviceInfo.DeviceClass
            };
            ////////////////////////////////////////////////////////////

            uint processId = 0;
            // With a null parent, class and title, FindWindowEx walks the top-level windows, each
            // call continuing after the previous handle; the loop ends at IntPtr.Zero or on a
            // match.
            IntPtr hWnd = Win32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, null);
            // The main window is looked up by the application title so it is skipped even if its
            // title also holds the device name.
            IntPtr mainWindowHandle = Win32.FindWindow(null, ApplicationInfo.Instance.Title);
            while (hWnd != IntPtr.Zero)
            {
                Win32.GetWindowThreadProcessId(hWnd, ref processId);
                if (processId == curProcessId && hWnd != mainWindowHandle)
                {
                    StringBuilder wndText = new StringBuilder(300);
                    // A zero return means the window has no title text, so it is skipped; titles
                    // longer than the 300-character buffer are cut, which only shortens what
                    // Contains sees.
                    if (Win32.GetWindowText(hWnd, wndText, wndText.Capacity) > 0)
                    {
                        // This is a substring test, so a device named Phone matches a window
                        // titled Phone - Files.
                        if (wndText.ToString().Contains(ApplicationInfo.Instance.DeviceInfo.Name))
                        {
                            break;
                        }
                    }
                }

                hWnd = Win32.FindWindowEx(IntPtr.Zero, hWnd, null, null);
            }

            // hWnd is non-zero here only after the loop broke on a match.
            if (hWnd != IntPtr.Zero)
            {
                Win32.SetForegroundWindow(hWnd);
            }
            else
            {
                // This runs when no matching window exists; the struct passed by ref carries the
                // size, address, name and class set above.
                Win32.BluetoothDisplayDeviceProperties(IntPtr.Zero, ref device);
            }
        }
    }
}
