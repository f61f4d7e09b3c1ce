using System;
using System.ComponentModel;
using System.Threading;

namespace CommApiInterop.TelriRio
{
    /// <summary>
    /// The client to wrap the native TelriRio, file transfer functions
    /// </summary>
    public sealed class BipClient : IDisposable
    {
        /// <summary>
        /// Sentinel for "no outcome recorded yet"; the completion handler compares against it and
        /// resets to it after every completion.
        /// </summary>
        private const uint INVALID_EVENT = 0xFFFFFFFF;
        private SafeNativeMethods.BipNotifyAction _action;
        /// <summary>
        /// Context captured at construction; every public event is posted through it rather than
        /// raised on the native callback thread.
        /// </summary>
        private SynchronizationContext SynchronizationContext { get; set; }
        private uint _completeEvent = INVALID_EVENT;

        #region .ctor

        /// <summary>
        /// Constructor
        /// </summary>
        public BipClient()
        {
            // Captured before native init so that callbacks, which may start as soon as
            // registration succeeds, already have a target context.
            SynchronizationContext = SynchronizationContext.Current;
            SafeNativeMethods.FUN_RETURN_CODE retVal = SafeNativeMethods.Bip_Initialize();
            if (retVal != SafeNativeMethods.FUN_RETURN_CODE.SUCCESS)
            {
                GC.SuppressFinalize(this);
                throw new TelriRioException("Unable to initialize the BIP.",
                    retVal);
            }

            // Kept in a field so the GC cannot collect the delegate while the native side holds
            // its function pointer; a local would leave the callback dangling.
            _action = OnRemoteBipNotify;
            retVal = SafeNativeMethods.Bip_RegisterNotification(_action);
            if (retVal != SafeNativeMethods.FUN_RETURN_CODE.SUCCESS)
            {
                SafeNativeMethods.Bip_Uninitialize();
                GC.SuppressFinalize(this);
                throw new TelriRioException("Unable to register notification to BIP.",
                    retVal);
            }
        }

        /// <summary>
        /// Finalizer path still unregisters and uninitializes the native BIP, but leaves the
        /// managed events alone.
        /// </summary>
        ~BipClient()
        {
            Dispose(false);
        }

        #endregion

        #region methods

        /// <summary>
        /// Send a file asynchronously
        /// </summary>
        /// <param name="path"></param>
        /// <param name="plain6BluetoothAddress"></param>
        public void SendFileAsync(string path, byte[] plain6BluetoothAddress)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (plain6BluetoothAddress == null)
            {
                throw new ArgumentNullException("plain6BluetoothAddress");
            }

            if (plain6BluetoothAddress.Length != 6)
            {
                throw new ArgumentException("Invalid plain 6 bluetooth address");
            }

            // The native address struct takes the six raw bytes as given; the length check above
            // guarantees exactly six.
            SafeNativeMethods.BD_ADDR bd = new SafeNativeMethods.BD_ADDR { addr = plain6BluetoothAddress };
            SafeNativeMethods.FUN_RETURN_CODE retVal = SafeNativeMethods.Bip_SendFile(path, bd);

            if (retVal != SafeNativeMethods.FUN_RETURN_CODE.SUCCESS)
            {
                // A non-success code here is reported as a busy sender: one transfer at a time.
                throw new TelriRioException("Unable to send file, only one can be sent at a time", retVal);
            }
        }

        /// <summary>
        /// Cancel the async operation
        /// </summary>
        public void CancelAsync()
        {
            SafeNativeMethods.FUN_RETURN_CODE retVal = SafeNativeMethods.Bip_Abort();
            if (retVal != SafeNativeMethods.FUN_RETURN_CODE.SUCCESS)
            {
                throw new TelriRioException("Unable to abort the BIP, please check the states.",
                   retVal);
            }
        }

        #endregion

        /// <summary>
        /// Invoked when SendFileAsync is completed
        /// </summary>
        public event AsyncCompletedEventHandler SendFileCompleted;

        /// <summary>
        /// Invoked when SendFileAsync is returned with progress
        /// </summary>
        public event SendFileProgressChangedEventHandler SendFileProgressChanged;

        /// <summary>
        /// Raise the send file completed event
        /// </summary>
        /// <param name="error"></param>
        /// <param name="cancelled"></param>
        /// <param name="userState"></param>
        private void RaiseSendFileCompleted(Exception error, bool cancelled, object userState = null)
        {
            var handler = SendFileCompleted;
            if (handler != null)
            {
                var args = new AsyncCompletedEventArgs(error, cancelled, userState);
                SynchronizationContext.PostAndExecuteSecure(state =>
                {
                    handler(this, args);
                }, null);
            }
        }
        /// <summary>
        /// Raise the send file progress event
        /// </summary>
        /// <param name="totalBytesToSend"></param>
        /// <param name="bytesSent"></param>
        /// <param name="userState"></param>
        private void RaiseSendFileProgressChanged(ulong totalBytesToSend, ulong bytesSent, object userState = null)
        {
            var handler = SendFileProgressChanged;
            if (handler != null)
            {
                var args = new SendFileProgressChangedEventArgs(totalBytesToSend, bytesSent, userState);
                SynchronizationContext.PostAndExecuteSecure(state =>
                {
                    handler(this, args);
                }, null);
            }
        }

        #region the native function handler

        /// <summary>
        /// Runs on the native thread. Progress is reported and recorded; abort and fatal-error
        /// notifications only record the latest state; the completion notification decides the
        /// outcome from that state and then resets it.
        /// </summary>
        private void OnRemoteBipNotify(uint eventType, ref SafeNativeMethods.Bip_EventData data)
        {
            switch (eventType)
            {
                case (uint)SafeNativeMethods.REMOTE_BIP_NOTIFY.RBIP_PROGRESS:
                    _completeEvent = eventType;
                    RaiseSendFileProgressChanged(data.total, data.cur);
                    break;
                case (uint)SafeNativeMethods.REMOTE_BIP_NOTIFY.RBIP_FATAL_ERROR:
                    _completeEvent = eventType;
                    break;
                case (uint)SafeNativeMethods.REMOTE_BIP_NOTIFY.RBIP_COMPLETE:
                    // A recorded progress ends in success, a recorded abort in an error marked
                    // cancelled, and anything else in an error that is not marked cancelled.
                    if (_completeEvent == (uint)SafeNativeMethods.REMOTE_BIP_NOTIFY.RBIP_PROGRESS)
                    {
                        _completeEvent = INVALID_EVENT;
                        RaiseSendFileCompleted(null, false);
                    }
                    else if (_completeEvent == (uint)SafeNativeMethods.REMOTE_BIP_NOTIFY.RBIP_ABORTED)
                    {
                        _completeEvent = INVALID_EVENT;
                        RaiseSendFileCompleted(new SendFileAbortedException(), true);
                    }
                    else
                    {
                        _completeEvent = INVALID_EVENT;
                        RaiseSendFileCompleted(new SendFileAbortedException(), false);
                    }
                    break;
                case (uint)SafeNativeMethods.REMOTE_BIP_NOTIFY.RBIP_ABORTED:
                    _completeEvent = eventType;
                    break;
            }
        }
        #endregion

        #region dispose

        /// <summary>
        /// Set only after native uninitialize succeeds, so a failed teardown can be retried by
        /// calling Dispose again.
        /// </summary>
        bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Event handlers are cleared only on the explicit Dispose path; the finalizer must
                // not touch other managed objects.
                if (disposing)
                {
                    SendFileCompleted = null;
                    SendFileProgressChanged = null;
                }

                // Free native resources
                SafeNativeMethods.Bip_RegisterNotification(null);

                // The callback is unregistered first so no notification arrives while the BIP is
                // being torn down.
                SafeNativeMethods.FUN_RETURN_CODE retVal = SafeNativeMethods.Bip_Uninitialize();
                // The finalizer thread is never thrown on.
                if (retVal != SafeNativeMethods.FUN_RETURN_CODE.SUCCESS && disposing)
                {
                    throw new TelriRioException("Unexpected error received when uninitialize the BIP.",
                        retVal);
                }

                _disposed = true;
            }
        }

        #endregion
    }

    /// <summary>
    /// Provides data for the SendFileProgressChanged event.
    /// </summary>
    public class SendFileProgressChangedEventArgs : ProgressChangedEventArgs
    {
        /// <summary>
        /// Percentage is bytesSent over total times 100, truncated: 512 of 2048 bytes gives 25.
        /// </summary>
        internal SendFileProgressChangedEventArgs(ulong totalBytesToSend, ulong bytesSent, object userState)
            : base((int)(((double)bytesSent / (double)totalBytesToSend) * 100), userState)
        {
            TotalBytesToSend = totalBytesToSend;
            BytesSent = bytesSent;
        }

        /// <summary>
        /// Gets a value indicating total bytes to send
        /// </summary>
        public ulong TotalBytesToSend
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating bytes sent
        /// </summary>
        public ulong BytesSent
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Exception raised when sending a file is aborted
    /// </summary>
    [Serializable]
    public class SendFileAbortedException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SendFileAbortedException() { }
    }
}
