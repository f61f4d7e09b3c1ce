/*
 * Pulls SIM contacts from a Bluetooth device into a folder through the native SAP API, allowing
 * one request at a time. PullArchiveAsync starts a native task and, if that succeeds, stores the
 * address, folder and task id in _pullArchiveRequest. Native task messages are posted to the
 * captured SynchronizationContext. There, OnSapTaskMsg drops any message for another task id,
 * loads the archive on completion or builds a rejection error. RaisePullCompleted then clears the
 * request before raising PullArchiveCompleted. Dispose unregisters the callback and uninitializes
 * SAP.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace CommApiInterop.TelriRio
{
    public class SapClient : IDisposable
    {
        /// <summary>
        /// Kept reachable in a field and also passed to Sap_UnRegisterNotification in Dispose.
        /// </summary>
        private SafeNativeMethods.SapNotifyAction _action;
        /// <summary>
        /// Null while idle. It is set only after the native call succeeds and cleared in
        /// RaisePullCompleted, so both IsBusy and the one-request guard read it.
        /// </summary>
        private PullSapArchiveRequest _pullArchiveRequest;
        private bool _disposed;

        private SynchronizationContext SynchronizationContext { get; set; }
        public SapClient()
        {
            this.SynchronizationContext = SynchronizationContext.Current;

            // Initialize SAP
            SafeNativeMethods.FUN_RETURN_CODE retCode = SafeNativeMethods.Sap_Initialize();
            if (retCode != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK)
            {
                GC.SuppressFinalize(this);
                throw new TelriRioException("Unable to initialize the OPP.", retCode);
            }

            // Register notification
            _action = new SafeNativeMethods.SapNotifyAction(OnRemoteSapTaskMsg);
            retCode = SafeNativeMethods.Sap_RegisterNotification(_action);
            if (retCode != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK)
            {
                SafeNativeMethods.Sap_UnInitialize();
                GC.SuppressFinalize(this);
                throw new TelriRioException("Unable to register notification the OPP.", retCode);
            }
        }

        ~SapClient()
        {
            Dispose(false);
        }

        public bool IsBusy { get { return _pullArchiveRequest != null; } /*simulated busy while there is a sap pull request*/}

        public event PullSapArchiveCompletedEventHandler PullArchiveCompleted;

        public void PullArchiveAsync(byte[] plain6BluetoothAddress, string archiveFolderPath)
        {
            if (plain6BluetoothAddress == null)
                throw new ArgumentNullException("plain6BluetoothAddress");
            
            if (archiveFolderPath == null)
                throw new ArgumentNullException("archiveFolderPath");
            
            if (plain6BluetoothAddress.Length != 6)
                throw new ArgumentException("Invalid plain 6 bluetooth address.");
            
            // Checked before any native call, so a second request fails without touching the
            // running task.
            if (_pullArchiveRequest != null)
                throw new InvalidOperationException("Only a request is allowed at the same time.");

            // Filled in by the native call through ref; incoming messages are later matched
            // against this id.
            Guid taskId = Guid.Empty;
            SafeNativeMethods.BD_ADDR address = new SafeNativeMethods.BD_ADDR
                {
                    addr = plain6BluetoothAddress
                };
            SafeNativeMethods.FUN_RETURN_CODE retCode = SafeNativeMethods.Sap_GetSIMContacts(
                address, archiveFolderPath, ref taskId);

            if (retCode != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK)
            {
                throw new TelriRioException("Unable to pull achive, only one can be sent at a time", retCode);
            }

            // Recorded only after success, so a failed start leaves the client idle and IsBusy
            // false.
            _pullArchiveRequest = new PullSapArchiveRequest(plain6BluetoothAddress, archiveFolderPath, taskId);
        }

        private void OnRemoteSapTaskMsg(ref SafeNativeMethods.SAP_TASK_MSG msg)
        {
            Logging.Info("OnRemoteSapTaskMsg({0})", msg);

            // Posted so that request handling runs on the captured context rather than on the
            // native callback thread.
            SynchronizationContextExtension.PostAndExecuteSecure(this.SynchronizationContext, state =>
                {
                    this.OnSapTaskMsg((SafeNativeMethods.SAP_TASK_MSG)state);
                }, msg);
        }

        private void OnSapTaskMsg(SafeNativeMethods.SAP_TASK_MSG msg)
        {
            // For example, a message for task id B while request A is pending is ignored, and A
            // stays pending.
            if (_pullArchiveRequest == null || msg.guidTask != _pullArchiveRequest.Id)
            {
                /*there is no pull archive request or received task id isn't same as we requested*/
                return;
            }
            switch (msg.message)
            {
                case SafeNativeMethods.SAPTASKMSG.PULL_SAP_COMPLETE:
                    {
                        // The archive is read from the folder path given to PullArchiveAsync.
                        SapArchive archive = SapArchive.GetArchive(_pullArchiveRequest.FolderPath);
                        RaisePullCompleted(archive, null, false, null);
                        break;
                    }
                case SafeNativeMethods.SAPTASKMSG.PULL_SAP_REJECT:
                    {
                        PullSapArchiveRejectedException error = new PullSapArchiveRejectedException();
                        RaisePullCompleted(null, error, false, null);
                        break;
                    }
                // APPROVE and unknown messages leave the request pending, so IsBusy stays true
                // until COMPLETE or REJECT arrives.
                case SafeNativeMethods.SAPTASKMSG.PULL_SAP_APPROVE:
                default:
                    break;
            }
        }

        private void RaisePullCompleted(SapArchive result, Exception error, bool cancelled, object userState)
        {
            // Cleared before the handler runs, so a handler may start a new PullArchiveAsync
            // without hitting the one-request guard.
            _pullArchiveRequest = null;

            PullSapArchiveCompletedEventHandler handler = this.PullArchiveCompleted;
            if (handler != null)
            {
                // Invoked directly because this path already runs on the context reached through
                // the post in OnRemoteSapTaskMsg.
                handler(this, new PullSapArchiveCompletedEventArgs(result, error, cancelled, userState));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    this.PullArchiveCompleted = null;
                }
                
                // Reset notification
                SafeNativeMethods.Sap_UnRegisterNotification(_action);
                // Unitialize SAP
                SafeNativeMethods.FUN_RETURN_CODE retCode = SafeNativeMethods.Sap_UnInitialize();
                // The finalizer thread is never thrown on.
                if (retCode != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK && disposing)
                {
                    // Thrown only on an explicit Dispose. _disposed is then still false, so
                    // another Dispose repeats the teardown.
                    throw new TelriRioException("Unexpected error received when uninitialize the SAP.", retCode);
                }
                _disposed = true;
            }
        }

        #region PullArchiveRequest class

        /// <summary>
        /// Holds what a pending pull needs later: the task id for matching messages and the folder
        /// for loading the archive.
        /// </summary>
        class PullSapArchiveRequest
        {
            public PullSapArchiveRequest(byte[] plain6BluetoothAddress, string folderPath, Guid requestId)
            {
                this.Plain6BluetoothAddress = plain6BluetoothAddress;
                this.FolderPath = folderPath;
                this.Id = requestId;
            }

            public byte[] Plain6BluetoothAddress { get; private set; }
            public string FolderPath { get; private set; }
            public Guid Id { get; private set; }
        }
        #endregion
    }

    public class PullSapArchiveCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal PullSapArchiveCompletedEventArgs(SapArchive result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            this.Result = result;
        }

        /// <summary>
        /// Null when the pull was rejected; in that case Error holds
        /// PullSapArchiveRejectedException.
        /// </summary>
        public SapArchive Result { get; private set; }
    }

    [Serializable]
    public class PullSapArchiveRejectedException : Exception
    {
        public PullSapArchiveRejectedException() : base()
        {
            
        }
    }
}
