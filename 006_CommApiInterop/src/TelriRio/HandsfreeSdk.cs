/*
 * SapArchive names a SIMStore.txt file inside a folder and can delete it. HandsfreeClient drives a
 * handsfree link to one phone through the native CA_ functions. Its constructor initialises the
 * agent and registers a callback. Each native notification is copied into an HfPhoneInfo, posted
 * to the constructing thread's SynchronizationContext, filtered by device address and fed to
 * OnPhoneCallNotify. That state machine updates Status and the phone properties and raises
 * StatusChanged and PropertyChanged. Commands check Status first and throw CombineAgentException
 * when the native call returns false. Dispose hangs up any call, deregisters the callback and
 * uninitialises the agent.
 */
namespace CommApiInterop.TelriRio
{
    using System;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Holds only a path; no file I/O happens until IsExsit or Clear is used.
    /// </summary>
    public class SapArchive
    {
        private string _store;

        /// <summary>
        /// The file name is fixed; Path.Combine throws on a null folder path.
        /// </summary>
        public static SapArchive GetArchive(string archiveFolderPath)
        {
            string store = Path.Combine(archiveFolderPath, "SIMStore.txt");
            return new SapArchive(store);
        }

        public SapArchive(string store)
        {
            _store = store;
        }

        public string Store
        {
            get { return _store; }
        }

        public bool IsExsit
        {
            // A null store yields false instead of an exception from File.Exists.
            get { return _store != null && File.Exists(_store); }
        }

        /// <summary>
        /// Returns true only when the file existed and was deleted; exceptions from File.Delete
        /// propagate to the caller.
        /// </summary>
        public bool Clear()
        {
            if (IsExsit)
            {
                File.Delete(_store);
                return true;
            }

            return false;
        }
    }

    public class HandsfreeClient : IDisposable
    {
        /// <summary>
        /// The delegate is kept in a field so it stays reachable while native code holds it; a
        /// delegate collected by the GC would leave the native callback pointing at a dead thunk.
        /// </summary>
        SafeNativeMethods.PhoneCallNotifyAction _action;

        /// <summary>
        /// Registration id, needed by Dispose to deregister the callback.
        /// </summary>
        readonly Guid _actionId;

        HandsfreeStatus _status;
        int _signalLevel;
        int _batteryLevel;
        string _networkOperator;
        HandsfreeServiceStatus _serviceStatus;
        string _phoneNumber;

        /// <summary>
        /// Only an 8-byte address is accepted; the same array is later compared against the address
        /// of every notification.
        /// </summary>
        public HandsfreeClient(byte[] raw8BluetoothAddress)
        {
            if (raw8BluetoothAddress == null)
            {
                throw new ArgumentNullException("raw8BluetoothAddress");
            }

            if (raw8BluetoothAddress.Length != 8)
            {
                throw new ArgumentException("Invalid raw 8 bluetooth address.");
            }

            // Notifications are posted to the context current at construction, so construct the
            // client on the thread that should receive its events.
            SynchronizationContext = SynchronizationContext.Current;

            Raw8Target = raw8BluetoothAddress;

            // The agent is initialised before the callback is registered; Dispose undoes these in
            // reverse order.
            SafeNativeMethods.CA_Initialize();

            _action = new SafeNativeMethods.PhoneCallNotifyAction(OnRemotePhoneCallNotify);
            _actionId = SafeNativeMethods.CA_RegisterPhoneCallCallback(_action);
        }

        /// <summary>
        /// The finalizer path never clears event handlers and swallows a failed hang-up, so native
        /// cleanup still runs.
        /// </summary>
        ~HandsfreeClient()
        {
            Dispose(false);
        }

        private SynchronizationContext SynchronizationContext { get; set; }

        public byte[] Raw8Target { get; private set; }

        /// <summary>
        /// The setter raises StatusChanged only on a real change, except for Ringing: a repeated
        /// Ringing raises again with old equal to new, so each ring reaches listeners.
        /// </summary>
        public HandsfreeStatus Status
        {
            get { return _status; }
            private set
            {
                if (_status != value)
                {
                    HandsfreeStatus oldStatus = _status;
                    _status = value;
                    RaiseHandsfreeStatusChanged(oldStatus, _status);
                }
                else
                {
                    if (_status == HandsfreeStatus.Ringing)
                    {
                        RaiseHandsfreeStatusChanged(_status, _status);
                    }
                }
            }
        }

        /// <summary>
        /// Busy means any status other than Waiting and Pending, which is the same guard
        /// DialPhoneNumber uses.
        /// </summary>
        public bool IsBusy
        {
            get { return Status != HandsfreeStatus.Waiting && Status != HandsfreeStatus.Pending; }
        }

        /// <summary>
        /// Every status except Pending and Connecting counts as connected, including the enum's
        /// default value before any event arrives.
        /// </summary>
        public bool IsConnected
        {
            get { return Status != HandsfreeStatus.Pending && Status != HandsfreeStatus.Connecting; }
        }

        /// <summary>
        /// These four in-call states gate HangUp and the hang-up in Dispose.
        /// </summary>
        public bool IsCommunicating
        {
            get
            {
                return Status == HandsfreeStatus.Talking
                    || Status == HandsfreeStatus.Ringing
                    || Status == HandsfreeStatus.Setupping
                    || Status == HandsfreeStatus.Calling;
            }
        }

        /// <summary>
        /// The level setters raise PropertyChanged only when the value changes; a disconnect sets
        /// both levels to -1.
        /// </summary>
        public int SignalLevel
        {
            get { return _signalLevel; }
            private set
            {
                if (_signalLevel != value)
                {
                    _signalLevel = value;
                    RaiseHandsfreePropertyChanged(HandsfreeProperty.SignalLevel);
                }
            }
        }

        public int BatteryLevel
        {
            get { return _batteryLevel; }
            private set
            {
                if (_batteryLevel != value)
                {
                    _batteryLevel = value;
                    RaiseHandsfreePropertyChanged(HandsfreeProperty.BatteryLevel);
                }
            }
        }

        public string NetworkOperator
        {
            get { return _networkOperator; }
            private set
            {
                // String comparison is by value, so setting the same operator text again raises
                // nothing.
                if (_networkOperator != value)
                {
                    _networkOperator = value;
                    RaiseHandsfreePropertyChanged(HandsfreeProperty.NetworkOperator);
                }
            }
        }

        public HandsfreeServiceStatus ServiceStatus
        {
            get { return _serviceStatus; }
            private set
            {
                if (_serviceStatus != value)
                {
                    _serviceStatus = value;
                    RaiseHandsfreePropertyChanged(HandsfreeProperty.ServiceStatus);
                }
            }
        }

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            private set
            {
                if (_phoneNumber != value)
                {
                    _phoneNumber = value;
                    RaiseHandsfreePropertyChanged(HandsfreeProperty.PhoneNumber);
                }
            }
        }
        
        public event HandsfreeStatusChangedEventHandler StatusChanged;

        /// <summary>
        /// The handler is copied to a local so an unsubscribe between the null check and the call
        /// cannot leave it null; listeners run synchronously on the raising thread.
        /// </summary>
        private void RaiseHandsfreeStatusChanged(HandsfreeStatus oldStatus, HandsfreeStatus newStatus)
        {
            HandsfreeStatusChangedEventHandler handler = StatusChanged;
            if (handler != null)
            {
                handler(this, new HandsfreeStatusChangedEventArgs(oldStatus, newStatus));
            }
        }

        public event HandsfreePropertyChangedEventHandler PropertyChanged;

        private void RaiseHandsfreePropertyChanged(HandsfreeProperty category)
        {
            HandsfreePropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new HandsfreePropertyChangedEventArgs(category));
            }
        }

        /// <summary>
        /// Dialling is allowed from Waiting or Pending; from Pending it first moves to Connecting
        /// so IsConnected stays false until a connect event, and back to Pending when the dial fails.
        /// </summary>
        public void DialPhoneNumber(string phoneNumber)
        {
            if (Status != HandsfreeStatus.Waiting && Status != HandsfreeStatus.Pending)
            {
                throw new InvalidOperationException("The HandsfreeClient is too busy to perform this operation.");
            }

            HandsfreeStatus previous = Status;
            if (Status == HandsfreeStatus.Pending)
            {
                Status = HandsfreeStatus.Connecting;
            }

            // On native failure the earlier status is restored, which raises StatusChanged again
            // when it had moved to Connecting, and then the exception is thrown.
            bool bResult = SafeNativeMethods.CA_HandsfreeDialPhoneNumber(phoneNumber, Raw8Target);
            if (!bResult)
            {
                Status = previous;
                throw new CombineAgentException("Unable to dial phone number, please check the CommbinAgent status.");
            }
            // PhoneNumber is recorded only after the dial request is accepted.
            PhoneNumber = phoneNumber;
        }

        /// <summary>
        /// Only valid while Ringing; Status is not changed here, only later by call notifications.
        /// </summary>
        public void AnswerCall()
        {
            if (Status != HandsfreeStatus.Ringing)
            {
                throw new InvalidOperationException("The handsfreeClient is unable to answer a call, please check the status.");
            }

            bool bResult = SafeNativeMethods.CA_HandsfreeAnswerCall(Raw8Target);
            if (!bResult)
            {
                throw new CombineAgentException("Unable to answer a phone call, please check the CommbinAgent status.");
            }
        }

        public void HangUp()
        {
            if (!IsCommunicating)
            {
                throw new InvalidOperationException("The handsfreeClient is unable to hang up a call, please check the status.");
            }

            bool bResult = SafeNativeMethods.CA_HandsfreeHangUp(Raw8Target);
            if (!bResult)
            {
                throw new CombineAgentException("Unable to hang up a phone call, please check the CommbinAgent status.");
            }
        }

        /// <summary>
        /// Each Retrieve method only reports whether its request was sent; the matching property
        /// changes only in OnPhoneCallNotify.
        /// </summary>
        public void RetrieveBatteryLevel()
        {
            bool bResult = SafeNativeMethods.CA_HandsfreeGetBatteryLevel(Raw8Target);
            if (!bResult)
            {
                throw new CombineAgentException("Unable to retrive the battery level, please check the CommbinAgent status.");
            }
        }

        public void RetrieveSignalLevel()
        {
            bool bResult = SafeNativeMethods.CA_HandsfreeGetSignalLevel(Raw8Target);
            if (!bResult)
            {
                throw new CombineAgentException("Unable to retrive the signal level, please check the CommbinAgent status.");
            }
        }

        public void RetrieveNetworkOperator()
        {
            bool bResult = SafeNativeMethods.CA_HandsfreeGetNetworkOperator(Raw8Target);
            if (!bResult)
            {
                throw new CombineAgentException("Unable to retrive the network operator, please check the CommbinAgent status.");
            }
        }

        /// <summary>
        /// Unlike dialling and answering, DTMF sending has no status check.
        /// </summary>
        public void SendDtmf(byte code)
        {
            bool bResult = SafeNativeMethods.CA_HandsfreeDtmf(code, Raw8Target);
            if (!bResult)
            {
                throw new CombineAgentException("Unable to send DTMF code, please check the CommbinAgent status.");
            }
        }

        /// <summary>
        /// Runs on the caller of the native callback. The data is copied into a managed structure
        /// at once because the posted delegate runs later on the captured context.
        /// </summary>
        private bool OnRemotePhoneCallNotify(IntPtr data, uint dataSize)
        {
            SafeNativeMethods.HfPhoneInfo info = CommApi.ToStructure<SafeNativeMethods.HfPhoneInfo>(data, dataSize);

            SynchronizationContext.PostAndExecuteSecure(state =>
            {
                SafeNativeMethods.HfPhoneInfo phoneInfo = (SafeNativeMethods.HfPhoneInfo)state;
                // Notifications for any other device address are dropped here, on the context
                // thread.
                if (Raw8Target.SequenceEqual(phoneInfo.address))
                {
                    OnPhoneCallNotify(phoneInfo);
                }
            }, info);

            return false;
        }

        /// <summary>
        /// Set when a call setup starts and cleared when setup ends outside Talking; it decides
        /// between Calling and Talking or Ringing.
        /// </summary>
        private bool isCalling;
        private void OnPhoneCallNotify(SafeNativeMethods.HfPhoneInfo info)
        {
            switch (info.phoneEvent)
            {
                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_CONNECT_ON:
                    {
                        Status = HandsfreeStatus.Waiting;
                    }
                    break;

                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_CONNECT_OFF:
                    {
                        // A disconnect resets the levels to -1 and the strings to null, unlike a
                        // call ending, which sets PhoneNumber to an empty string; isCalling is
                        // left as it is.
                        Status = HandsfreeStatus.Pending;
                        SignalLevel = -1;
                        BatteryLevel = -1;
                        PhoneNumber = null;
                        NetworkOperator = null;
                    }
                    break;

                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_SERVICE_ON:
                    {
                        // Service events also promote Pending to Waiting, just as level reports
                        // do.
                        if (Status == HandsfreeStatus.Pending)
                        {
                            Status = HandsfreeStatus.Waiting;
                        }

                        ServiceStatus = HandsfreeServiceStatus.On;
                    }
                    break;

                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_SERVICE_OFF:
                    {
                        if (Status == HandsfreeStatus.Pending)
                        {
                            Status = HandsfreeStatus.Waiting;
                        }

                        ServiceStatus = HandsfreeServiceStatus.Off;
                    }
                    break;

                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_CALL_CONNECT_OFF:
                    {
                        PhoneNumber = string.Empty;
                        Status = HandsfreeStatus.Waiting;
                    }
                    break;

                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_CALL_CONNECT_ON:
                    {
                        // An outgoing call is connected and talks when its setup ends; an incoming
                        // call that connects has been answered.
                        if (isCalling)
                        {
                            Status = HandsfreeStatus.Calling;
                        }
                        else
                        {
                            Status = HandsfreeStatus.Talking;
                        }
                    }
                    break;
                // An outgoing call traces as SETUP_ON giving Setupping, then CALL_CONNECT_ON
                // giving Calling, then SETUP_OFF giving Talking with isCalling cleared.
                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_CALL_SETUP_ON:
                    {
                        Status = HandsfreeStatus.Setupping;
                        isCalling = true;
                    }
                    break;

                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_CALL_SETUP_OFF:
                    {
                        // SETUP_OFF is ignored while Talking; from Calling it moves to Talking,
                        // and from any other state the setup ended without a connect, so the
                        // number is cleared and the status returns to Waiting.
                        if (Status != HandsfreeStatus.Talking)
                        {
                            if (Status == HandsfreeStatus.Calling)
                            {
                                Status = HandsfreeStatus.Talking;
                            }
                            else
                            {
                                PhoneNumber = string.Empty;
                                Status = HandsfreeStatus.Waiting;
                            }
                            
                            isCalling = false;
                        }
                    }
                    break;

                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_DIAL_ERROR:
                    {
                        PhoneNumber = string.Empty;
                        Status = HandsfreeStatus.Waiting;
                    }
                    break;

                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_INCOMING_CALL_NUMBER:
                    {
                        // Trim<byte>(0) is applied before UTF-8 decoding so the zero bytes it
                        // removes don't appear in the number.
                        byte[] data = info.parms.CallNumber.Trim<byte>(0);
                        PhoneNumber = Encoding.UTF8.GetString(data);
                        // A number reported during this side's own setup marks an outgoing call
                        // (Calling); otherwise it is an incoming ring.
                        if(isCalling)
                        {
                            Status = HandsfreeStatus.Calling;
                        }
                        else
                        {
                            Status = HandsfreeStatus.Ringing;
                        }
                       
                    }
                    break;

                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_RING:
                    {
                        Status = HandsfreeStatus.Ringing;
                    }
                    break;

                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_BATTERY_LEVEL:
                    {
                        BatteryLevel = info.parms.BatteryLevel;
                        // A level other than -1 is taken as a sign of a live link, so a Pending
                        // client moves to Waiting.
                        if (BatteryLevel != -1)
                        {
                            if (Status == HandsfreeStatus.Pending)
                            {
                                Status = HandsfreeStatus.Waiting;
                            }
                        }
                    }
                    break;

                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_SIGNAL_LEVEL:
                    {
                        SignalLevel = info.parms.SignalLevel;
                        if (SignalLevel != -1)
                        {
                            if (Status == HandsfreeStatus.Pending)
                            {
                                Status = HandsfreeStatus.Waiting;
                            }
                        }
                    }
                    break;

                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_REPORT_NETWORK_OPERATOR:
                    {
                        byte[] data = info.parms.NetworkOperator.Trim<byte>(0);
                        NetworkOperator = Encoding.UTF8.GetString(data);
                    }
                    break;
            }
        }

        private bool _disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Event handlers are cleared only on an explicit Dispose, so a hang-up during disposal
        /// notifies nobody.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    StatusChanged = null;
                    PropertyChanged = null;
                }

                // The callback is deregistered and the agent uninitialised even when the hang-up
                // fails; that failure is thrown only to an explicit Dispose, never on the
                // finalizer thread.
                try
                {
                    if (IsCommunicating)
                    {
                        HangUp();
                    }
                }
                catch (CombineAgentException) when (!disposing)
                {
                }
                finally
                {
                    SafeNativeMethods.CA_DeregisterPhoneCallCallback(_actionId);
                    SafeNativeMethods.CA_Unintialize();
                    // _disposed is set in finally, so a second Dispose does nothing even after a
                    // failed hang-up.
                    _disposed = true;
                }
            }
        }
    }

    /// <summary>
    /// For a repeated ring, OldStatus and NewStatus are both Ringing.
    /// </summary>
    public class HandsfreeStatusChangedEventArgs : EventArgs
    {
        public HandsfreeStatusChangedEventArgs(HandsfreeStatus oldStatus, HandsfreeStatus newStatus)
        {
            OldStatus = oldStatus;
            NewStatus = newStatus;
        }

        public HandsfreeStatus OldStatus { get; private set; }

        public HandsfreeStatus NewStatus { get; private set; }
    }

    public class HandsfreePropertyChangedEventArgs : EventArgs
    {
        public HandsfreePropertyChangedEventArgs(HandsfreeProperty property)
        {
            this.Property = property;
        }

        public HandsfreeProperty Property { get; private set; }
    }

    /// <summary>
    /// Thrown by HandsfreeClient whenever a native CA_ call returns false.
    /// </summary>
    [Serializable]
    public class CombineAgentException : Exception
    {
        public CombineAgentException()
        {
        }

        public CombineAgentException(string message)
            : base(message)
        {
        }
    }
}
