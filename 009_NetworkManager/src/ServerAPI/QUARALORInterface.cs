/*
 * Hub between the service pipe and the interface code, reached through a lazily created singleton.
 * Message handlers call OnEvent, UpdateDeviceStat, OnBwcStats and the access-point methods, which
 * fill a device table, a stat queue and access-point records and set dirty flags under locks. Each
 * OnTick then turns connection changes, dirty flags and queued stats into events and callbacks.
 * Start must run before OnTick does anything or the Send methods can reach the pipe. A power-mode
 * listener stops the pipe on suspend and recreates it on resume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NetworkManager.ServerAPI.BWC;
using NetworkManager.ServerAPI.Handlers;
using NetworkManager.Log;

namespace NetworkManager.ServerAPI
{
	public class QUARALORInterface
	{
		#region Events

		public event System.EventHandler<BWCGlobalStatsEventArgs> BwcGlobalStatsChanged;
		public event System.EventHandler<DeviceEventArgs> Events;
		public event System.EventHandler<EventArgs> Connected;
		public event System.EventHandler<EventArgs> Disconnected;
		public event System.EventHandler<EventArgs> AccessPointsChanged;

		#endregion

		#region Primary

		private static QUARALORInterface m_kInstance = null;

		/// <summary>
		/// The first access creates the object, and its constructor subscribes to power-mode
		/// changes. After Done clears the field, the next access builds a new instance with a new
		/// subscription.
		/// </summary>
		public static QUARALORInterface Instance
		{
			get
			{
				if( m_kInstance == null )
				{
                    m_kInstance = new QUARALORInterface();
				}

				return m_kInstance;
			}
		}

		/// <summary>
		/// Done calls Stop on the current instance, so it fails if the instance was already
		/// cleared. The instance stops following power changes; the next Instance call builds a
		/// fresh object.
		/// </summary>
		public void Done()
		{
			m_kInstance.Stop();
			Microsoft.Win32.SystemEvents.PowerModeChanged -= m_kInstance.OnPowerModeChange;
			m_kInstance = null;
		}

		#endregion

		#region Server Pipe

		public bool IsConnected
		{
			get { return m_bPipeConnected; }
		}

		private QUARALORInterface()
		{
			m_bPipeConnected = false;
			// OnTick counts this down by one per call and forces a collection at zero, so one
			// collection runs every 40 ticks.
			m_iGGCCountDown = 40;
			m_kGlobalBwcStats = new BWCGlobalStats(0, 0, 0);
			m_bApListDirty = false;
			m_bBWCDirty = false;

			// This static event keeps the instance alive until Done unsubscribes it.
			Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerModeChange;
		}

		/// <summary>
		/// On suspend the pipe is stopped and Disconnected is raised at once, which also clears the
		/// device table. On resume the old pipe is stopped, and Start then replaces the reference
		/// with a new ServerPipe.
		/// </summary>
		private void OnPowerModeChange(object _kSender, Microsoft.Win32.PowerModeChangedEventArgs _eArgs)
		{
            if (_eArgs.Mode == Microsoft.Win32.PowerModes.Suspend)
			{
				Stop();

				OnDisconnect();
            }
			else if (_eArgs.Mode == Microsoft.Win32.PowerModes.Resume)
			{
				Stop();

				// Let the system settle before restarting.
				System.Threading.Thread.Sleep(2000);
				Start();
			}
		}

		/// <summary>
		/// OnTick returns early until this has run, and the Send methods all dereference the pipe
		/// created here.
		/// </summary>
		public void Start()
		{
			m_kServerPipe = new ServerPipe();
		}

		private void Stop()
		{
			if( m_kServerPipe != null )
			{
				m_kServerPipe.Stop();
			}
		}

		/// <summary>
		/// Runs the queued work under lock(this). A connection change is detected by comparing the
		/// pipe's state with the last state seen, so Connected fires once when the pipe connects
		/// and Disconnected once when it drops.
		/// </summary>
		public void OnTick()
		{
			lock(this)
			{
				if(m_kServerPipe == null) { return; }

				if( m_kServerPipe.IsConnected && !m_bPipeConnected )
				{
					OnConnect();
					m_bPipeConnected = true;
				}
				else if( !m_kServerPipe.IsConnected && m_bPipeConnected )
				{
					OnDisconnect();
				}

				// The access-point flag is cleared only when a handler is attached, so changes
				// made before anyone subscribes still raise AccessPointsChanged on a later tick.
				if( m_bApListDirty && AccessPointsChanged != null )
				{
					AccessPointsChanged( this, new EventArgs() );
					m_bApListDirty = false;
				}

				if( m_bBWCDirty )
				{
					// UpdateBwcStats takes lock(this) again, which works because the lock is
					// already held by this same thread.
					m_bBWCDirty = false;
					UpdateBwcStats();
				}

				// Process all stats that need to be processed.
				ProcessAllStats();

				// Allow the GC to do some work...
				m_iGGCCountDown--;
				if(m_iGGCCountDown == 0)
				{
					m_iGGCCountDown = 40;
					GC.Collect();
				}
			}
		}

		/// <summary>
		/// FoundDevice adds a device only when its id is new, so a repeated find keeps the first
		/// name and type. LostDevice removes the entry. Events is raised for every event kind,
		/// including ones that leave the table unchanged.
		/// </summary>
		public void OnEvent( DeviceEventType _eEvent, ulong _uDeviceId, DeviceType _eType, string _sName )
		{
			DeviceEventArgs kArgs = new DeviceEventArgs( _eEvent, _uDeviceId, _eType, _sName );

			QUARALORTrace.DMsg("QUARALORInterface.OnEvent - " + _eEvent.ToString());

			if( _eEvent == DeviceEventType.FoundDevice )
			{
				if( !m_kDevices.Contains( _uDeviceId ) )
				{
					ConnectedDevice kDevice = new ConnectedDevice();
					kDevice.m_uDeviceId = _uDeviceId;
					kDevice.m_sName = _sName;
					kDevice.m_eType = _eType;
					m_kDevices[ _uDeviceId ] = kDevice;
				}
			}
			else if( _eEvent == DeviceEventType.LostDevice )
			{
				if( m_kDevices.Contains( _uDeviceId ) )
				{
					m_kDevices.Remove( _uDeviceId );
				}
			}

			if( Events != null )
			{
				Events( this, kArgs );
			}
		}

		public void OnConnect()
		{
            EventArgs kArgs = new EventArgs();

			if (Connected != null)
			{
				Connected(this, kArgs);
			}
		}

		/// <summary>
		/// Clearing the table also discards every stat record and registered callback, so callers
		/// must register again after the next connect.
		/// </summary>
		public void OnDisconnect()
		{
			m_bPipeConnected = false;

			// The devices are announced again on the next connect; until then none is known.
			lock( this )
			{
				m_kDevices.Clear();
			}

            EventArgs kArgs = new EventArgs();

			if( Disconnected != null )
			{
			    Disconnected( this, kArgs );
			}
		}

		/// <summary>
		/// The signal-strength value is cached even when the device id is unknown. Other stats for
		/// unknown ids are dropped, because the Hashtable returns null for a missing key. The same
		/// DeviceStatData object is queued on every update, so three updates before a tick leave
		/// three queue entries that all point to the newest data.
		/// </summary>
		public void UpdateDeviceStat( UInt64 _uDeviceId, DeviceData _eStat, object _kStatData )
		{
			if( _eStat == DeviceData.SignalStrength )
			{
				DeviceStatSignalStrength kStat = _kStatData as Handlers.DeviceStatSignalStrength;
				this.m_iSignalStrength = kStat.SignalStrength;
			}

			ConnectedDevice kDevice = m_kDevices[ _uDeviceId ] as ConnectedDevice;
			if( kDevice != null )
			{
				DeviceStatData kStat = kDevice.m_kStats[ _eStat ] as DeviceStatData;
				if( kStat == null )
				{
					kStat = new DeviceStatData(_uDeviceId, _eStat);
					kDevice.m_kStats[ _eStat ] = kStat;
				}

				kStat.m_kStatData = _kStatData;
					
				lock( m_kStatQueue )
				{
					m_kStatQueue.Enqueue( kStat );
				}
			}
		}

		/// <summary>
		/// The queue lock is held while callbacks run, so an UpdateDeviceStat call from another
		/// thread waits until the whole queue is drained.
		/// </summary>
		public void ProcessAllStats()
		{
			lock( m_kStatQueue )
			{
				while( m_kStatQueue.Count > 0)
				{
					DeviceStatData kStat = m_kStatQueue.Dequeue();
					kStat.PerformCallback();
				}
			}
		}

		public void UpdateBwcStats()
		{
			lock(this)
			{
				if(BwcGlobalStatsChanged != null)
				{
					BWCGlobalStatsEventArgs kArgs = new BWCGlobalStatsEventArgs(m_kGlobalBwcStats);
					BwcGlobalStatsChanged(this, kArgs);
				}
			}
		}

		#endregion

		#region Registering for callbacks.

		/// <summary>
		/// A registration is ignored for an unknown device id. The stat record created here is the
		/// same one UpdateDeviceStat fills, so registering before the first value arrives still
		/// receives later updates.
		/// </summary>
		public void RegisterDeviceStat( ulong _uDeviceId, DeviceData _eStat, DeviceStatHandler _eCallback )
		{
			ConnectedDevice kDevice = m_kDevices[ _uDeviceId ] as ConnectedDevice;
			if( kDevice != null )
			{
				DeviceStatData kStat = kDevice.m_kStats[ _eStat ] as DeviceStatData;
				if( kStat == null )
				{
					kStat = new DeviceStatData(_uDeviceId, _eStat);
					kStat.m_eStat = _eStat;
					kDevice.m_kStats[ _eStat ] = kStat;
				}

				kStat.AddCallback( _eCallback );
			}
		}

		public void UnRegisterDeviceStat( ulong _uDeviceId, DeviceData _eStat, DeviceStatHandler _eCallback )
		{
			ConnectedDevice kDevice = m_kDevices[ _uDeviceId ] as ConnectedDevice;
			if( kDevice != null )
			{
				DeviceStatData kStat = kDevice.m_kStats[ _eStat ] as DeviceStatData;
				if( kStat != null )
				{
					kStat.RemoveCallback( _eCallback );
				}
			}
		}

		#endregion

		#region BWC Global Statistics

		public BWCGlobalStats GlobalStats
		{
			get { return m_kGlobalBwcStats; }
		}

		private int m_iSignalStrength;
		public int SignalStrength
		{
			get { return m_iSignalStrength; }
		}

		/// <summary>
		/// Only stores the stats and marks them dirty; BwcGlobalStatsChanged is raised on the next
		/// OnTick.
		/// </summary>
		public void OnBwcStats(BWCGlobalStats _kStats)
		{
			lock(this)
			{
				m_kGlobalBwcStats = _kStats;
				m_bBWCDirty = true;
			}
		}

        // Is there some form of WiFi on this device
        public bool IsThereWiFi
        {
            get 
            {
                lock (this)
                {
                    // Returns true as soon as any known device has the Wireless type, and false
                    // when the table is empty.
                    foreach (ConnectedDevice device in m_kDevices.Values)
                    {
                        if (device.m_eType == DeviceType.Wireless)
                        {     
                            return true; 
                        }
                    }
                    return false;
                }
            }

        }

        // Are we connected to the Internet
        public bool HasInternetConnection
        {
            get
            {
                lock (this)
                {
                    // Looks only at devices that already hold an IPv4 record with data. An address
                    // counts when its top byte is not 0xA9 and it is not zero. For example,
                    // 0xA9FE0102 masks to 0xA9000000 and is skipped, while 0xC0A80105 returns
                    // true.
                    foreach (ConnectedDevice device in m_kDevices.Values)
                    {
                        if (device.m_kStats.ContainsKey(DeviceData.AddressIPV4))
                        {
                            DeviceStatData kStat = device.m_kStats[DeviceData.AddressIPV4] as DeviceStatData;
                            if (kStat.m_kStatData != null)
                            {
                                DeviceStatAddressIPV4 kStatAddress = kStat.m_kStatData as DeviceStatAddressIPV4;
                                uint uiAddress = kStatAddress.AddressUInt32;

                                if( ((uiAddress & 0xff000000) != 0xA9000000) && (uiAddress != 0x00000000) )
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    return false;
                }
            }
        }
		#endregion

		#region Parental Controls

		/// <summary>
		/// These Send methods pass straight through to the current pipe, so Start must have been
		/// called first.
		/// </summary>
		public void SendAppResetData()
		{
			m_kServerPipe.SendAppResetData();
		}

		public void SendRemoveAP(string _sAp)
		{
			m_kServerPipe.SendRemoveAp(_sAp);
		}

		public void SendGlobalBWCStats()
		{
			m_kServerPipe.SendGlobalStats(m_kGlobalBwcStats);
		}

		public void SendAppStats(App _kApp)
		{
			m_kServerPipe.SendAppStats(_kApp);
		}

		public void ClearAPList()
		{
			lock(this)
			{
				// Clears the table and sets the dirty flag, so the next tick raises
				// AccessPointsChanged even if no add follows.
				m_kAccessPoints.Clear();
				m_bApListDirty = true;
			}
		}

		public void AddAP(string _sKey, string _sName, bool _bConnected, int _iUp, int _iDown)
		{
			lock(this)
			{
				// Assigning through the indexer replaces any existing entry with the same key
				// instead of adding a duplicate.
				m_kAccessPoints[_sKey] = new AccessPoint(_sName, _bConnected, _iUp, _iDown);
				m_bApListDirty = true;
			}
		}

		public void UpdateAP(string _sKey, string _sName, bool _bConnected, int _iUp, int _iDown)
		{
			lock(this)
			{
				if(m_kAccessPoints.Contains(_sKey))
				{
					AccessPoint kAp = m_kAccessPoints[_sKey] as AccessPoint;
					kAp.sName = _sName;
					kAp.bConnected = _bConnected;
					kAp.iUpLimit = _iUp;
					kAp.iDownLimit = _iDown;
					m_bApListDirty = true;
				}
			}
		}

		#endregion

		#region External Usage


		/// <summary>
		/// Maps an access-point key string to its AccessPoint. The methods here change it only
		/// under lock(this).
		/// </summary>
		public Hashtable m_kAccessPoints = new Hashtable();
		private ServerPipe m_kServerPipe;
		private BWCGlobalStats m_kGlobalBwcStats;

		/// <summary>
		/// Maps a boxed 64-bit device id to a ConnectedDevice. It is filled by OnEvent and emptied
		/// by OnDisconnect.
		/// </summary>
		private Hashtable m_kDevices = new Hashtable();
		/// <summary>
		/// Holds stat records awaiting callbacks between ticks. Access is guarded by locking the
		/// queue itself, separate from lock(this).
		/// </summary>
		private Queue<DeviceStatData> m_kStatQueue = new Queue<DeviceStatData>();

		/// <summary>
		/// The connection state OnTick last acted on, compared with the pipe's live state to detect
		/// changes.
		/// </summary>
		private bool m_bPipeConnected;

		private int m_iGGCCountDown;

		private bool m_bApListDirty;
		private bool m_bBWCDirty;

		/// <summary>
		/// One device seen through FoundDevice, together with its per-stat records that hold the
		/// latest data and the registered callbacks.
		/// </summary>
		private class ConnectedDevice
		{
			public string m_sName = null;
			public UInt64 m_uDeviceId = 0;
            public DeviceType m_eType;
			public Hashtable m_kStats = new Hashtable(); // The index is the DeviceData type.
		}

		/// <summary>
		/// Access Point Information
		/// </summary>
		public class AccessPoint
		{
			public string sName;
			public bool bConnected;
			public int iUpLimit;
			public int iDownLimit;
			/// <summary>
			/// AccessPoint Constructor.
			/// </summary>
			/// <param name="_n">String ProductName</param>
			/// <param name="_bConnected">Boolean Connected</param>
			/// <param name="_iUp">Upload Limit</param>
			/// <param name="_iDown">Download Limit</param>
			public AccessPoint(string _n, bool _bConnected, int _iUp, int _iDown)
			{
				this.sName = _n;
				this.bConnected = _bConnected;
				this.iUpLimit = _iUp;
				this.iDownLimit = _iDown;
			}
		}

		#endregion
	}
}
