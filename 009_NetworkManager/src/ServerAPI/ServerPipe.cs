namespace NetworkManager.ServerAPI
{
	using System;
	using System.IO;
	using System.Net.Sockets;
	using System.Threading;
	using System.Collections;

	internal class ServerPipe
	{
		#region Public Vars
		public bool IsConnected
		{
			get { return m_bIsConnected; }
		}
		#endregion
		#region Private Vars
		// Sockets
		private TcpClient m_kConn;
		private BinaryReader m_kInput;
		private BinaryWriter m_kOutput;
		private Hashtable m_kHandlers = new Hashtable();

		// Thread
		private Thread m_kReadThread;
		private object m_kReadLock = new object();
		private object m_kWriteLock = new object();

		// State
		private volatile bool m_bIsConnected = false;
		private volatile bool m_bExitThreads = false;
		#endregion

		#region Public API
		/// <summary>
		/// Constructor
		/// </summary>
		public ServerPipe()
		{
			RegisterHandler(OpCode.SMsg_Hello, new NetworkManager.ServerAPI.Handlers.HelloHandler());
			RegisterHandler(OpCode.SMsg_NewEvent, new NetworkManager.ServerAPI.Handlers.EventHandler());
			RegisterHandler(OpCode.SMsg_DeviceStat, new NetworkManager.ServerAPI.Handlers.DeviceStatsHandler());
			RegisterHandler(OpCode.SMsg_BwcStats, new NetworkManager.ServerAPI.Handlers.BwcStatHandler());
			RegisterHandler(OpCode.SMsg_BwcAppList, new NetworkManager.ServerAPI.Handlers.BwcAppListHandler());
			RegisterHandler(OpCode.SMsg_BwcAddApp, new NetworkManager.ServerAPI.Handlers.BwcAppAddHandler());
			RegisterHandler(OpCode.SMsg_BwcAppStats, new NetworkManager.ServerAPI.Handlers.BwcAppStatsHandler());
			RegisterHandler(OpCode.SMsg_BwcDelApp, new NetworkManager.ServerAPI.Handlers.BwcAppDelHandler());
			RegisterHandler(OpCode.SMsg_Top5Apps, new NetworkManager.ServerAPI.Handlers.BwcTop5AppsHandler());
			RegisterHandler(OpCode.SMsg_ApAdd, new NetworkManager.ServerAPI.Handlers.APAddHandler());
			RegisterHandler(OpCode.SMsg_ApUpdate, new NetworkManager.ServerAPI.Handlers.APUpdateHandler());
			RegisterHandler(OpCode.SMsg_ApClearList, new NetworkManager.ServerAPI.Handlers.APClearHandler());
			m_bIsConnected = false;
			StartThreads();
		}
		public void Stop()
		{
			StopThreads();
			Disconnect();
			m_kInput = null;
			m_kOutput = null;
		}
		public bool Connect()
		{
			if (m_kConn == null)
			{
				return false;
			}
			m_bIsConnected = false;
			Log.QUARALORTrace.DMsg("Connecting to Service... ");
			try
			{
				m_kConn.LingerState.Enabled = false;
				m_kConn.LingerState.LingerTime = 1;
				m_kConn.Connect("localhost", 7790);
			}
			catch (SocketException e)
			{
				Log.QUARALORTrace.DMsg(e.ToString());
				// A refused connect keeps m_kConn so the read loop retries on it; other failures
				// drop it so a new client is built.
				if (e.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionRefused)
				{
					Log.QUARALORTrace.DMsg("Connection Refused");
					return false;
				}

				Log.QUARALORTrace.DMsg("Socket Failed to Connect.");
				Disconnect();
				return false;
			}
			catch (TimeoutException timeoutEx)
			{
				Log.QUARALORTrace.DMsg(timeoutEx.ToString());
				Disconnect();
				return false;
			}
			catch (System.IO.IOException ioe)
			{
				Log.QUARALORTrace.DMsg(ioe.ToString());
				Disconnect();
				return false;
			}

			if (!m_kConn.Connected)
			{
				Log.QUARALORTrace.DMsg("Failed!");
				Disconnect();
				return false;
			}

			Log.QUARALORTrace.DMsg("Ok!");

			// Connection Success
			m_bIsConnected = true;
			GC.Collect(); // free up any unused memory from before the connect

			return true;
		}
		public void Disconnect()
		{
			if (m_kConn == null)
			{
				return;
			}
			Log.QUARALORTrace.DMsg("ServerPipe::Disconnect()");
			if (m_kConn.Connected)
			{
				m_kConn.Close();
				m_kInput.Close();
				m_kOutput.Close();
			}
			m_kConn = null;
			m_kInput = null;
			m_kOutput = null;
			m_bIsConnected = false;
		}
		#endregion

		#region Threads
		private void StartThreads()
		{
			m_bExitThreads = false;
			m_kReadThread = new Thread(ReadThread);
			m_kReadThread.Start();
		}
		private void StopThreads()
		{
			// The flag makes the read thread leave its loops within a read pass or a retry pause
			// and release the socket itself.
			m_bExitThreads = true;
			if (m_kReadThread != null)
			{
				// Only a thread that does not end in time is aborted (an abort can take the Mono
				// runtime down); Disconnect then releases the socket before Join waits.
				if (!m_kReadThread.Join(3000))
				{
					m_kReadThread.Abort();
				}
				Disconnect();
				m_kReadThread.Join();
			}
		}
		private void ReadThread()
		{
			const int interval = 10; // 10 milliseconds
			while (!m_bExitThreads)
			{
				lock (this)
				{
					if (m_kConn == null)
					{
						// A fresh client is needed after each failure because Disconnect closes
						// and nulls the previous one.
						m_kConn = new TcpClient(AddressFamily.InterNetwork); // is nulled when the connection dies?
						m_kInput = null;
						m_kOutput = null;
					}
				}
				// Without this pause a refused connect would retry in a tight loop.
				Thread.Sleep(1000); // stupid semantics - but if we don't sleep on failure - we'll spin and spin

				if (m_bExitThreads)
					return;

				while (Connect())
				{
					// Reader and writer are built once per new client; Disconnect nulls them so
					// the next connection gets fresh ones.
					if (m_kInput == null)
					{
						m_kInput = new BinaryReader(m_kConn.GetStream(), System.Text.Encoding.Unicode);
						m_kOutput = new BinaryWriter(m_kConn.GetStream(), System.Text.Encoding.Unicode);
					}

					OpCode eOpCode = OpCode.INVALID;

					int iAliveTime = 500;

					while (m_kConn != null && m_kConn.Connected && m_bIsConnected && !m_bExitThreads)
					{
						try
						{
							int iTest;
							// Loops only while more than 4 bytes are buffered, so a frame is not
							// started until both header ints could be present; the handler still
							// blocks if its body has not fully arrived.
							while (m_kConn.Available > 4)
							{
								// Each inbound frame is a leading Int32 then an Int32 opcode; the
								// leading value is read and dropped so the opcode is aligned, and
								// the handler must consume the rest of the body before the next
								// frame.
								if (m_kConn != null) iTest = m_kInput.ReadInt32();
								eOpCode = (OpCode)m_kInput.ReadInt32();
								// Handler lookup and dispatch run under the same lock as
								// RegisterHandler, so handlers cannot be added or removed
								// mid-message.
								lock (this)
								{
									IMessageHandler kHandler = m_kHandlers[eOpCode] as IMessageHandler;
									if (kHandler == null)
									{
										// An unknown opcode leaves the stream at an unknown
										// offset; the general catch treats this as fatal and drops
										// the connection.
										throw new Exception("Unhandled OpCode: " + eOpCode.ToString());
									}
									// A reply is written under the lock that the Send methods
									// take, so frames from two threads never interleave.
									lock (m_kWriteLock)
									{
										kHandler.OnMessage(m_kInput, m_kOutput);
									}
								}
							}

							// Keep Alive Handling
							lock (this)
							{
								// The counter starts at 500 and drops by 10 per idle pass, so a
								// zero Int32 keep-alive goes out about every 50 passes, roughly
								// every half second plus read time.
								iAliveTime -= interval;
								if (iAliveTime <= 0)
								{
									iAliveTime = 500;
									lock (m_kWriteLock)
									{
										m_kOutput.Write((Int32)0); // Just send a 0 int
									}
								}
							}
						}
						catch (SocketException e)
						{
							Log.QUARALORTrace.DMsg(e.ToString());
							m_bIsConnected = false;
						}
						catch (EndOfStreamException eos)
						{
							Log.QUARALORTrace.DMsg(eos.ToString());
							m_bIsConnected = false;
						}
						catch (IOException ioe)
						{
							Log.QUARALORTrace.DMsg(ioe.ToString());
							m_bIsConnected = false;
						}
						catch (InvalidOperationException ioe)
						{
							Log.QUARALORTrace.DMsg(ioe.ToString());
						}
						catch (Exception e)
						{
							Log.QUARALORTrace.DMsg(e.ToString());
							m_bIsConnected = false;
						}
						finally
						{
							if (!m_bIsConnected)
							{
								Log.QUARALORTrace.DMsg("ServerPipe::ReadThread - Disconnect");
								Disconnect();
							}
							else
							{
								Thread.Sleep(interval);
							}
						}

						// Disconnect in finally may have nulled m_kConn; otherwise the socket's
						// own state decides whether the inner loop continues.
						if (m_kConn != null)
						{
							m_bIsConnected = m_kConn.Connected;
						}
					}

					if (m_bExitThreads)
						break;
				}
			}
			Log.QUARALORTrace.DMsg("ServerPipe::ReadThread - Disconnect (Done)");
			Disconnect(); // release! - have to - just cuz
		}
		#endregion

		#region Message Handling

		public void RegisterHandler(OpCode _eOpCode, IMessageHandler _kHandler)
		{
			lock (this)
			{
				// Each opcode maps to one handler; registering twice throws rather than replacing.
				if (m_kHandlers.Contains(_eOpCode))
				{
					throw new Exception("Opcode Already Registered");
				}
				m_kHandlers[_eOpCode] = _kHandler;
			}
		}
		public void UnRegisterHandler(OpCode _eOpCode)
		{
			lock (this)
			{
				if (!m_kHandlers.Contains(_eOpCode))
				{
					throw new Exception("Opcode is not Registered");
				}
				m_kHandlers.Remove(_eOpCode);
			}
		}


		/// <summary>
		/// DeviceStat Data needed for DeviceStat screen
		/// </summary>
		/// <param name="_uDeviceId"></param>
		/// <param name="_eStat"></param>
		public void SendRegisterDeviceStat(ulong _uDeviceId, DeviceData _eStat)
		{
			lock (m_kWriteLock)
			{
				m_kOutput.Write((UInt32)OpCode.CMsg_RegisterDeviceStat);
				// This placeholder Int32 sits between the opcode and the device id.
				m_kOutput.Write((Int32)0);
				m_kOutput.Write(_uDeviceId);
				m_kOutput.Write((Int32)_eStat);
			}
		}

		/// <summary>
		/// Register for BWC stats updates
		/// </summary>
		public void SendRegisterBwc()
		{
			lock (m_kWriteLock)
			{
				m_kOutput.Write((UInt32)OpCode.CMsg_RegisterBwcStats);
			}
		}

		/// <summary>
		/// UnRegister for BWC stat updates
		/// </summary>
		public void SendUnRegisterBwc()
		{
			lock (m_kWriteLock)
			{
				m_kOutput.Write((UInt32)OpCode.CMsg_UnRegisterBwcStats);
			}
		}

		/// <summary>
		/// Register for APP updates
		/// </summary>
		public void SendRegisterApps()
		{
			lock (m_kWriteLock)
			{
				m_kOutput.Write((UInt32)OpCode.CMsg_RegisterBwcApps);
			}
		}

		/// <summary>
		/// UnRegister For App Updates
		/// </summary>
		public void SendUnRegisterApps()
		{
			lock (m_kWriteLock)
			{
				m_kOutput.Write((UInt32)OpCode.CMsg_UnRegisterBwcApps);
			}
		}

		/// <summary>
		/// Tell the Service to set a new download/upload and priority
		/// </summary>
		/// <param name="_kApp"></param>
		public void SendAppStats(BWC.App _kApp)
		{
			lock (m_kWriteLock)
			{
				m_kOutput.Write((UInt32)OpCode.CMsg_BwcSetAppStats);

				m_kOutput.Write(_kApp.m_sKey);
				m_kOutput.Write(_kApp.m_iPriority);
				// Blocked is sent as an Int32, 1 or 0, not as a bool byte.
				m_kOutput.Write(_kApp.m_bBlocked ? 1 : 0);
				m_kOutput.Write(_kApp.m_iUp);
				m_kOutput.Write(_kApp.m_iDown);
			}
		}

		/// <summary>
		/// Tell the Service to remove a AP entry
		/// </summary>
		/// <param name="_sAp"></param>
		public void SendRemoveAp(string _sAp)
		{
			lock (m_kWriteLock)
			{
				m_kOutput.Write((UInt32)OpCode.CMsg_ApRemove);
				m_kOutput.Write(_sAp);
			}
		}

		/// <summary>
		/// Tell the Service to set a new global download/upload limits
		/// </summary>
		/// <param name="_kStats"></param>
		public void SendGlobalStats(BWCGlobalStats _kStats)
		{
			lock (m_kWriteLock)
			{
				m_kOutput.Write((UInt32)OpCode.CMsg_BwcSetGlobalStats);
				m_kOutput.Write(_kStats.UpLimit);
				m_kOutput.Write(_kStats.DownLimit);
				m_kOutput.Write(_kStats.Enabled ? 1 : 0);
			}
		}

		public void SendAppResetData()
		{
			lock (m_kWriteLock)
			{
				// The local list is cleared before the request is sent, so it is emptied even if the
				// write throws.
				BWC.AppContainer.Instance.ClearApplications();
				m_kOutput.Write((UInt32)OpCode.CMsg_ResetAppData);
			}
		}
		#endregion
	} //class
} //namespace
