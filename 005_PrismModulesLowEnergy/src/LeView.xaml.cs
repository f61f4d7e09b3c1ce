/*
 * Hosts a WPF panel that reads and changes Bluetooth LE proximity, find-me and PC-unlock settings
 * for the one device whose address ApplicationInfo holds. The constructor queries that device
 * through a LeClient using the request codes below and stores the replies in fields. It then
 * narrows the profile support flags and copies the values into the controls before making itself
 * the DataContext. After that, control handlers send set requests back through the same client.
 * OnCommApiNotify takes native events, ignores those for other addresses, and either updates the
 * link status and publishes it through the event aggregator or toggles checkboxes on the captured
 * synchronization context.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommApiInterop;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Events;
using System.ComponentModel;
using Win7UI.Infrastructure;

using System.Threading;
using System.Linq;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Prism.Modules.LowEnergy
{
	/// <summary>
	/// LE Event
	/// </summary>
	enum tLE_EVENT_CODE
	{
		/// <summary>
		/// Later members take implicit values 1 through 5 in declaration order; OnCommApiNotify has
		/// no case for this one or for codes outside the list, so they are ignored.
		/// </summary>
		LE_INVALID_EVENT 			= 0,
		/* Link status */
		LE_LINK_CONNECTED,
		LE_LINK_DISCONNECTED,
		
		/* Proximity enable/disable */
		LE_PROXIMITY_ENABLED,
		LE_PROXIMITY_DISABLED,

		/* Unlock  disable */
		LE_PROXIMITY_UNLOCK_DISABLED,

	}

	/// <summary>
	/// LE EVENT Struct
	/// </summary>
	struct tLE_EVENT
	{
		/// <summary>
		/// OnCommApiNotify reads this struct from a native pointer, and a struct gets sequential
		/// layout by default, so this field order is the layout it is read with.
		/// </summary>
		public tLE_EVENT_CODE e;
		public CommApi.BD_ADDR remote;
	}


	/// <summary>
	/// struct LE PROFILES
	/// </summary>
	enum tLE_PROFILE_CODE
	{
		LE_PROFILE_INVALID		= 0,
		LE_PROFILE_FINDME		= 6146,
		LE_PROFILE_PROXIMITY,
		LE_PROFILE_TIME = 6149
	}

	/// <summary>
	/// GetLeSupportProfiles marshals this struct to and from unmanaged memory; count says how many
	/// leading entries of profiles are meaningful, and only those are scanned.
	/// </summary>
	struct tLE_PROFILES 
	{
		public UInt32 count;
		/// <summary>
		/// Laid out inline as exactly 31 entries, so the managed array must hold 31 elements before
		/// StructureToPtr.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray,SizeConst = 31)]
		public tLE_PROFILE_CODE[] profiles;

	}

	/// <summary>
	/// Initialize accepts a device range within these bounds; anything outside 0 to 100 falls back
	/// to the 50 midpoint, which is also proxRange's starting value.
	/// </summary>
	enum LE_PROX_RANGE
	{
		LE_PROX_RANGE_MIN = 0,

		LE_PROX_RANGE_MID = 50,

		LE_PROX_RANGE_MAX = 100,
	}


	/// <summary>
	/// Interaction logic for LeView.xaml
	/// </summary>
	public partial class LeView : UserControl, INotifyPropertyChanged
	{
		#region Commands

		/// <summary>
		/// Request codes passed as the first argument of SendLeCommand. The constructor uses the
		/// check and GET codes, and the handlers use the SET, enable, disable, alert and unlock
		/// codes.
		/// </summary>
		private const int LE_CONNECT_ACL_REQ = 1101;
		private const int LE_CHECK_DEVICE_NEARBY_REQ = 1102;
		private const int LE_SET_IMMED_ALERT_REQ = 1201;
		private const int LE_ENABLE_PROX_AND_FINDME_REQ = 1202;
		private const int LE_DISABLE_PROX_AND_FINDME_REQ = 1204;
		private const int LE_GET_FINDME_ALERT_REQ = 1207;
		private const int LE_GET_PROX_ALERT_LEVEL_REQ = 1208;
		private const int LE_SET_FINDME_ALERT_REQ = 1209;
		private const int LE_GET_PROXIMITY_REQ = 1210;
		private const int LE_GET_PROX_RANGE_REQ = 1212;
		private const int LE_SET_PROX_ALERT_LEVEL_REQ = 1213;
		private const int LE_SET_PROX_RANGE_REQ = 1214;
		private const int LE_DISABLE_PROXIMITY_UNLOCK_REQ = 1215;
		private const int LE_GET_PROXIMITY_UNLOCK_PC_REQ = 1216;
		private const int LE_UNLOCK_PC_REQ = 1217;

		#endregion

		private CommApiInterop.TelriRio.LeClient Client;  //LE client class
		private CommApiInterop.Win32.BLUETOOTH_ADDRESS addr;  //host address
		/// <summary>
		/// Raw replies of the GET queries; Initialize treats 0 as switched on and any other value
		/// as off.
		/// </summary>
		private int enableProx;  //host proximity function or not
		private int enableUnlock;  //host unlock function or not
		/// <summary>
		/// 0, 1 or 2 select the no, mild or high alert button in Initialize; other values select
		/// none.
		/// </summary>
		private UInt32 proxAlert;  //host proximity alert
		private UInt32 findmeAlert;  //host findme alert
		/// <summary>
		/// Starts as STATUS_DISCONNECTED; change it through LabelStatus so bindings are notified.
		/// </summary>
		DeviceConnectionStatus labelStatus;  //update view for switching between LE link contect and disconnect
		readonly IEventAggregator m_eventAgg;  //message notify for recovering the lock status when lock timeout
		
		#region FlagBit

		bool bLeSupport;  //device LE support or not
		bool bFindmeSupport;  //device findme function support or not
		bool bProxSupport;  //device Proximity function support or not

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void RaisePropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Captured from the constructing thread and used by OnCommApiNotify for checkbox changes;
		/// it is null if no context is current on that thread.
		/// </summary>
		private SynchronizationContext SynchronizationContext { get; set; }

		public LeView(IEventAggregator arg)
		{
			InitializeComponent();
			this.m_eventAgg = arg;
			this.SynchronizationContext = SynchronizationContext.Current;

			this.labelStatus = DeviceConnectionStatus.STATUS_DISCONNECTED;
			this.FindmeCommand = new DelegateCommand<object>(this.FindmeExecute);
			addr = new CommApiInterop.Win32.BLUETOOTH_ADDRESS();
			addr.rgBytes = CommApiInterop.CommApi.ToRaw8BloothAddress(ApplicationInfo.Instance.Address.addr);

            //slide Event
			proxDistance.AddHandler(Slider.MouseLeftButtonDownEvent, new MouseButtonEventHandler(this.proxDistance_MouseDown), true);
			// Added with handledEventsToo set to true, so these handlers run even when the mouse
			// event is already marked handled.
			proxDistance.AddHandler(Slider.MouseLeftButtonUpEvent, new MouseButtonEventHandler(this.proxDistance_MouseUp), true);

            //Create Client object and set CommApi message call-back function pointer
			Client = new CommApiInterop.TelriRio.LeClient();
			// Attached before any request is sent, so events raised while the queries below run
			// can already reach OnCommApiNotify.
			Client.OnLeEvent += new CommApiInterop.TelriRio.OnLeEventDelegate(this.OnCommApiNotify);

            //Check host device LE support or not
			if (Client.SendLeCommand(LE_CHECK_DEVICE_NEARBY_REQ, addr, 0) == 0)
			{
				// A reply of 0 to the nearby check counts as LE support. Only then are the other
				// queries made and the controls filled; otherwise every support flag stays false
				// and the bound panels collapse.
				bLeSupport = true;

				//Check host device LE connect status
				Client.SendLeCommand(LE_CONNECT_ACL_REQ, addr, 0);
		        
                enableProx = Client.SendLeCommand(LE_GET_PROXIMITY_REQ, addr, 0);
                enableUnlock = Client.SendLeCommand(LE_GET_PROXIMITY_UNLOCK_PC_REQ, addr,0);

                //Get host findme alert , proximity range and alert
                Client.SendLeCommand(LE_GET_PROX_RANGE_REQ, addr, ref this.proxRange);
				Client.SendLeCommand(LE_GET_FINDME_ALERT_REQ, addr, ref this.findmeAlert);
				Client.SendLeCommand(LE_GET_PROX_ALERT_LEVEL_REQ, addr, ref this.proxAlert);

				//Get host LE supported profiles and check the finedme and Proximity support or not
				this.GetLeSupportProfiles();

				// Must come after all the queries and the profile check, because it copies their
				// field values into the controls.
				this.Initialize();
			}
			else
			{
				// This equals the value set earlier, so LabelStatus raises no PropertyChanged
				// here.
				LabelStatus = DeviceConnectionStatus.STATUS_DISCONNECTED;
			}

			// The view binds to the support flags, so they are known before it does.
			this.DataContext = this;
		}
		#endregion

		/// <summary>
		/// The field initializer runs before the constructor body, so 50 is the value the range
		/// query receives by reference.
		/// </summary>
		private UInt32  proxRange = (UInt32)LE_PROX_RANGE.LE_PROX_RANGE_MID;

		/// <summary>
		/// Get LE supported profiles
		/// </summary>
		private void GetLeSupportProfiles()
		{
			var profiles = new tLE_PROFILES();
			profiles.profiles = new tLE_PROFILE_CODE[31];  //LE support 31 profiles

			// The size follows the marshalled layout: the count plus 31 inline profile codes.
			int size = Marshal.SizeOf(profiles);
			IntPtr result = Marshal.AllocHGlobal(size);
			Marshal.StructureToPtr(profiles, result, false);
			// The block is read back after the call, so the profile list is whatever this call
			// leaves in it.
			Client.SendLeCommand(this.addr, result);

			profiles = (tLE_PROFILES)Marshal.PtrToStructure(result, typeof(tLE_PROFILES));

			int i = 0;
			// Only the first count entries are checked; e.g. count 2 with entries 6146 and 6147
			// sets both flags.
			for (i = 0; i < profiles.count; i++)
			{
				if (profiles.profiles[i] == tLE_PROFILE_CODE.LE_PROFILE_FINDME)
				{
					this.bFindmeSupport = true;
				}
				else if (profiles.profiles[i] == tLE_PROFILE_CODE.LE_PROFILE_PROXIMITY)
				{
					this.bProxSupport = true;
				}
			}


			// check again
			bool supportFindme = false, supportProx = false;

            //Check host support 
			Client.SendLeCommand(result);
			// A second query, this one without the device address, is read from the same block,
			// and the block is then freed and must not be touched again.
			profiles = (tLE_PROFILES)Marshal.PtrToStructure(result, typeof(tLE_PROFILES));
			Marshal.FreeHGlobal(result);
			for (int ii = 0; ii < profiles.count; ii++)
			{
				if (profiles.profiles[ii] == tLE_PROFILE_CODE.LE_PROFILE_FINDME)
				{
					supportFindme = true;
				}
				else if (profiles.profiles[ii] == tLE_PROFILE_CODE.LE_PROFILE_PROXIMITY)
				{
					supportProx = true;
				}
			}


            //Assignment finemeSupport and proxSupport
			this.bFindmeSupport &= supportFindme;
			// A flag stays true only when both lists contain the profile; e.g. find-me in the
			// first list but not the second leaves bFindmeSupport false.
			this.bProxSupport &= supportProx;
		}

		/// <summary>
		/// Copies the values the constructor read into the controls, so it must run only after
		/// those queries have filled the fields.
		/// </summary>
		private void Initialize()
		{
            //Update LE supported function status and start/stop results
			if ( enableProx == 0)
			{
				this.prox_device.IsChecked = true;
			}
			else
			{
				this.prox_device.IsChecked = false;
			}

            if (this.enableUnlock == 0)
            {
                this.prox_unlock.IsChecked = true;
            }
            else
            {
                this.prox_unlock.IsChecked = false;
            }


			// proxRange is unsigned, so the lower test always holds; a reply of 120 puts 50 on the
			// slider, while a reply of 80 shows 80.
			if (proxRange >= (UInt32)LE_PROX_RANGE.LE_PROX_RANGE_MIN && proxRange <= (UInt32)LE_PROX_RANGE.LE_PROX_RANGE_MAX)
			{
				this.proxDistance.Value = proxRange;
			}
			else
			{
				this.proxDistance.Value = (UInt32)LE_PROX_RANGE.LE_PROX_RANGE_MID;
			}

			// Values above 2 match no branch and leave all three buttons untouched.
			if (proxAlert == 0)
			{
				this.proxNoAlert.IsChecked = true;
			}
			else if (proxAlert == 1)
			{
				this.proxMildAlert.IsChecked = true;
			}
			else if (proxAlert == 2)
			{
				this.proxHighAlert.IsChecked = true;
			}

			if (findmeAlert == 0)
			{
				this.findmeNoAlert.IsChecked = true;
			}
			else if (findmeAlert == 1)
			{
				this.findmeMildAlert.IsChecked = true;
			}
			else if (findmeAlert == 2)
			{
				this.findmeHighAlert.IsChecked = true;
			}
		}

		/// <summary>
		/// Client message call-back function, the function is used for recovering host findme alert and Proximity status when host device out of rang or lock timeout
		/// </summary>
		/// <param name="param"></param>
		public void OnCommApiNotify(IntPtr param)
		{

			tLE_EVENT lePara;
			// param must point to a native tLE_EVENT. The remote address is compared byte by byte
			// with the application's device address, and events for any other device return
			// without effect.
			lePara = (tLE_EVENT)Marshal.PtrToStructure(param, typeof(tLE_EVENT));

            //Checked event address is same with host address or not
		    if (!lePara.remote.addr.SequenceEqual(ApplicationInfo.Instance.Address.addr))
		    {
    			return;
		    }

		    switch (lePara.e)
			{
				//LE link status
				case tLE_EVENT_CODE.LE_LINK_CONNECTED:
					{
						// Updates the bound status and publishes "LeConnected" on
						// ViewRequestedEvent for any subscribers; the disconnect case mirrors
						// this.
						LabelStatus = DeviceConnectionStatus.STATUS_CONNECTED;
						m_eventAgg.GetEvent<ViewRequestedEvent>().Publish("LeConnected");
					}
					break;

				case tLE_EVENT_CODE.LE_LINK_DISCONNECTED:
					{
						LabelStatus = DeviceConnectionStatus.STATUS_DISCONNECTED;
						m_eventAgg.GetEvent<ViewRequestedEvent>().Publish("LeDisconnected");
					}
					break;

				//Switch proximity status
				case tLE_EVENT_CODE.LE_PROXIMITY_DISABLED:
                    // Checkbox changes are passed to the context captured in the constructor
                    // instead of being made on the callback's own thread.
                    this.SynchronizationContext.SendAndExecuteSecure((obj) => { this.prox_device.IsChecked = false; }, null);
					break;
				case tLE_EVENT_CODE.LE_PROXIMITY_ENABLED:
                    this.SynchronizationContext.SendAndExecuteSecure((obj) => { this.prox_device.IsChecked = true; }, null);
					break;

				//Switch Unlock status
				case tLE_EVENT_CODE.LE_PROXIMITY_UNLOCK_DISABLED:
                    // Only a disable event exists for unlock; the box is turned on only by
                    // Initialize or prox_unlock_Click.
                    this.SynchronizationContext.SendAndExecuteSecure((obj) => { this.prox_unlock.IsChecked = false; }, null);
					break;
			}
		}

		/// <summary>
		/// These three properties map a support flag to Visible or Collapsed. They raise no change
		/// notification, so bindings read whatever the constructor left.
		/// </summary>
		public Visibility LeSupported
		{
			get
			{
				if (!bLeSupport)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		public Visibility ProxSupported
		{
			get
			{
				if (!bProxSupport)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		 }

        public Visibility FindmeSupported
        {
            get
            {
                if (!bFindmeSupport)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

		public DeviceConnectionStatus LabelStatus
		{
			get
			{

				return this.labelStatus;
			}
			// Raises PropertyChanged only when the value actually differs.
			private set
			{
				if (this.labelStatus != value)
				{
					this.labelStatus = value;
					RaisePropertyChanged("LabelStatus");
				}
			}
		}



		#region Private
		/// <summary>
		/// Each alert button sends its level (0 none, 1 mild, 2 high), the same scale Initialize
		/// reads back; find-me buttons use it too.
		/// </summary>
		private void proxNoAlert_Checked(object sender, RoutedEventArgs e)
		{
			if (Client != null)
			{
				Client.SendLeCommand(LE_SET_PROX_ALERT_LEVEL_REQ, addr, 0);

			}
		}

		private void proxMildAlert_Checked(object sender, RoutedEventArgs e)
		{
			if (Client != null)
			{
				Client.SendLeCommand(LE_SET_PROX_ALERT_LEVEL_REQ, addr, 1);

			}
		}

		private void proxHighAlert_Checked(object sender, RoutedEventArgs e)
		{
			if (Client != null)
			{
				Client.SendLeCommand(LE_SET_PROX_ALERT_LEVEL_REQ, addr, 2);

			}
		}

		/// <summary>
		/// Sends the slider value truncated to an unsigned integer on each change, e.g. 62.7 goes
		/// out as 62.
		/// </summary>
		private void proxDistance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (Client != null)
			{
				Client.SendLeCommand(LE_SET_PROX_RANGE_REQ, addr, (UInt32)proxDistance.Value);

			}
		}

		private void findmeNoAlert_Checked(object sender, RoutedEventArgs e)
		{
			if (Client != null)
			{
				Client.SendLeCommand(LE_SET_FINDME_ALERT_REQ, addr, 0);
			}
		}

		private void findmeMildAlert_Checked(object sender, RoutedEventArgs e)
		{
			if (Client != null)
			{
				Client.SendLeCommand(LE_SET_FINDME_ALERT_REQ, addr, 1);
			}
		}

		private void findmeHighAlert_Checked(object sender, RoutedEventArgs e)
		{
			if (Client != null)
			{
				Client.SendLeCommand(LE_SET_FINDME_ALERT_REQ, addr, 2);
			}
		}

		#region Prox distance

		/// <summary>
		/// Slider value at the last left-button press, recorded by proxDistance_MouseDown.
		/// </summary>
		private int m_oldPos;
		/// <summary>
		/// Snaps a drag to one step of 50 from where the press began, then sends the result.
		/// Starting at 50, a release at 70 sets 100 and a release at 30 sets 0; a release at the
		/// starting point keeps the value but still sends it.
		/// </summary>
		private void proxDistance_MouseUp(object sender, MouseButtonEventArgs e)
		{
			int newPos = (int)proxDistance.Value;

			if (newPos - m_oldPos < 0)
			{
				proxDistance.Value = m_oldPos - 50;
			}
			else if (newPos - m_oldPos > 0)
			{
				proxDistance.Value = m_oldPos + 50;
			}


			if (Client != null)
			{
				Client.SendLeCommand(LE_SET_PROX_RANGE_REQ, addr, (UInt32)proxDistance.Value);
			}
		}

		
		private void proxDistance_MouseDown(object sender, MouseButtonEventArgs e)
		{
			m_oldPos = (int)proxDistance.Value;
		}

		
		#endregion

		#endregion

		/// <summary>
		/// Reads the box after the click has toggled it: checked sends the enable request and
		/// unchecked sends the disable request, both with argument 0.
		/// </summary>
		private void prox_device_Click(object sender, RoutedEventArgs e)
		{

			if (Client != null)
			{
				// enable Prox
				if (prox_device.IsChecked == true)
				{
					Client.SendLeCommand(LE_ENABLE_PROX_AND_FINDME_REQ, addr, 0);
				}
				else	//disable Prox
				{
					Client.SendLeCommand(LE_DISABLE_PROX_AND_FINDME_REQ, addr, 0);
				}
			}
		}

		private DelegateCommand<object> findmeCommand;

		/// <summary>
		/// The setter stores a new command without raising PropertyChanged, so the constructor
		/// assigns it before DataContext is set.
		/// </summary>
		public DelegateCommand<object> FindmeCommand
		{
			get
			{
				return findmeCommand;
			}
			set
			{
				if (value != this.findmeCommand)
				{
					findmeCommand = value;
				}
			}
		}

        /// <summary>
        /// Findme function control
        /// </summary>
        /// <param name="param"></param>
		private void FindmeExecute(object param)
		{

			// Sends an immediate-alert request with argument 0 on every execution.
			if (Client != null)
			{
				Client.SendLeCommand(LE_SET_IMMED_ALERT_REQ, addr, 0);
			}

		}

		/// <summary>
		/// Formats the first six of eight bytes in reverse as lowercase hex pairs; e.g. bytes 11 22
		/// 33 44 55 66 00 00 give 66:55:44:33:22:11.
		/// </summary>
		static private string ToBloothAddress(byte[] raw8BluetoothAddress)
		{
			if (raw8BluetoothAddress == null)
			{
				throw new System.ArgumentNullException("raw8BluetoothAddress");
			}
			if (raw8BluetoothAddress.Length != 8)
			{
				throw new System.ArgumentException("Invalid raw 8 bluetooth address");
			}

			return string.Format("{0:x2}:{1:x2}:{2:x2}:{3:x2}:{4:x2}:{5:x2}",
							   raw8BluetoothAddress[5],
							   raw8BluetoothAddress[4],
							   raw8BluetoothAddress[3],
							   raw8BluetoothAddress[2],
							   raw8BluetoothAddress[1],
							   raw8BluetoothAddress[0]);
		}
		private void prox_unlock_Click(object sender, RoutedEventArgs e)
		{
            int result = 0;
            //Get LE remote machine name
            string deviceName = ApplicationInfo.Instance.DeviceInfo.Name;
            // The window title searched for is the device name followed by the formatted address
            // in parentheses, e.g. name(66:55:44:33:22:11).
            string deviceAddress = "("+ToBloothAddress(CommApi.ToRaw8BloothAddress(ApplicationInfo.Instance.Address.addr)) + ")";
            deviceName += deviceAddress;
           var hWnd = Win32.FindWindow(null, deviceName);

            //Send unlock message to remote LE windows to prompt for input windows password for unlocking
			if (Client != null)
			{

				// enable Prox unlock
				if (prox_unlock.IsChecked == true)
				{
                    // The box is cleared before the unlock request, which carries the found window
                    // handle, and is set again only when the request returns 1; any other result
                    // leaves unlock unchecked.
                    prox_unlock.IsChecked = false;

                    result = Client.SendLeCommand(LE_UNLOCK_PC_REQ, addr, hWnd);

                    if (result == 1)
                    {
                        prox_unlock.IsChecked = true;
                        return;
                    }
                    else
                    {
                        prox_unlock.IsChecked = false; 
                    }

				}
				else	//disable Prox unlock
				{
					// Disabling sends its request without checking the result.
					Client.SendLeCommand(LE_DISABLE_PROXIMITY_UNLOCK_REQ, addr, 0);
				}

			}

		}



       
	}
}
