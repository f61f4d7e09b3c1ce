/*
 * Pulls a phonebook from a Bluetooth device through a native PBAP service and reports the outcome
 * through PullArchiveCompleted. The constructor captures the creating thread's synchronization
 * context, initializes the service and registers a notification callback. PullArchiveAsync starts
 * one native pull and records its task id. Native notifications are posted back to the captured
 * context, matched against that id, and turned into a completion event that carries either the
 * archive or a rejection error.
 */
using System;
using System.Threading;

namespace CommApiInterop.TelriRio
{
    public class PbapClient : IDisposable
    {
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays reachable while it is
        /// registered.
        /// </summary>
        private SafeNativeMethods.PbapNotifyAction _action;
        /// <summary>
        /// The single pending pull, or null when idle; it is set only after the native call
        /// succeeds and cleared just before the completion event is raised.
        /// </summary>
        private PullPbapArchiveRequest _pullArchiveRequest;
        public event PullPbapArchiveCompletedEventHandler PullArchiveCompleted;
        private bool _disposed = false;
        private SynchronizationContext SynchronizationContext
        {
            get;
            set;
        }

        public PbapClient()
        {
            // Captured here so completion handling is posted to the constructing thread's context
            // rather than run on the native notification thread.
            SynchronizationContext = SynchronizationContext.Current; 

            var code = SafeNativeMethods.Pbap_Initialize();
            if (code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK)
            {
                // Nothing to release: the finalizer must not undo what never happened.
                GC.SuppressFinalize(this);
                throw new TelriRioException("Unable to initialize the PBAP.", code);
            }

            _action = OnRemotePbapPhonebookMsg;
         
            code = SafeNativeMethods.Pbap_RegisterNotification(_action);
            
            if (code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK)
            {
                // Undoes the successful initialization before throwing, since the caller never
                // gets an instance to dispose.
                SafeNativeMethods.Pbap_UnInitialize();
                GC.SuppressFinalize(this);
                throw new TelriRioException("Unable to register notification the PBAP.", code);
            }
        }

        ~PbapClient()
        {
            Dispose(false);
        }

        public void PullArchiveAsync(byte[] plain6BluetoothAddress, string folderPath)
        {
            if (plain6BluetoothAddress == null)
            {
                throw new ArgumentNullException("plain6BluetoothAddress");
            }

            if (folderPath == null)
            {
                throw new ArgumentNullException("folderPath");
            }

            if (plain6BluetoothAddress.Length != 6)
            {
                throw new ArgumentException("Invalid plain 6 bluetooth address.");
            }

            // only one request is allowed
            if (_pullArchiveRequest != null)
            {
                throw new InvalidOperationException("Only a request is allowed at the same time.");
            }

            var requestId = Guid.Empty;
            var addr = new SafeNativeMethods.BD_ADDR { addr = plain6BluetoothAddress };
            // requestId starts as Guid.Empty and is filled in by the native call; later
            // notifications carry it to identify the task.
            var code = SafeNativeMethods.Pbap_PullPhoneBook(addr, folderPath, ref requestId);

            if (code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK)
            {
                throw new TelriRioException("Unable to pull achive, only one can be sent at a time", code);
            }

            // Recorded only on success, so a failed native call leaves the client idle and a retry
            // is possible.
            _pullArchiveRequest = new PullPbapArchiveRequest(plain6BluetoothAddress, folderPath, requestId);
        }

        public bool IsBusy
        {
            get
            {
                return _pullArchiveRequest != null;
            }
        }

        private void OnRemotePbapPhonebookMsg(ref SafeNativeMethods.PBAP_PHONEBOOK_MSG msg)
        {
            // in other thread
            // synchronized to the creating thread
            SynchronizationContext.PostAndExecuteSecure((obj) => OnPbapPhonebookMsg((SafeNativeMethods.PBAP_PHONEBOOK_MSG)obj), msg);
        }

        private void OnPbapPhonebookMsg(SafeNativeMethods.PBAP_PHONEBOOK_MSG msg)
        {
            // Notifications for other tasks, or those that arrive while nothing is pending, are
            // ignored.
            if (_pullArchiveRequest == null || msg.guidTask != _pullArchiveRequest.Id)
            {
                return;
            }

            // Any other message falls through, leaving the request pending and IsBusy true.
            switch (msg.message)
            {
                case SafeNativeMethods.PHONEBOOKTASKMSG.PULL_PBAP_COMPLETE:
                    {
                        // The archive is built from the fixed file layout under the request's
                        // folder, and its paths are not checked here, so callers use Exists.
                        var archive = PbapArchive.GetArchive(_pullArchiveRequest.FolderPath);
                        RaisePullArchiveCompleted(archive, null, false, null);
                    }
                    break;
                case SafeNativeMethods.PHONEBOOKTASKMSG.PULL_PBAP_REJECT:
                    {
                        Exception ex = new PullPbapArchiveRejectedException();
                        RaisePullArchiveCompleted(null, ex, false, null);
                    }
                    break;
            }
        }

        private void RaisePullArchiveCompleted(PbapArchive result, Exception error, bool cancelled, object userState)
        {
            // task completes
            _pullArchiveRequest = null;

            var eve = PullArchiveCompleted;
            if (eve != null)
            {
                eve(this, new PullPbapArchiveCompletedEventArgs(result, error, cancelled, userState));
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
                    // Free other state (managed object).
                    PullArchiveCompleted = null;
                }

                // Release unmanaged resource.
                var code = SafeNativeMethods.Pbap_UnRegisterNotification(_action);

                if (code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK && disposing)
                {
                    // A failure here throws before _disposed is set, so a later Dispose attempts
                    // the release again. The finalizer thread is never thrown on.
                    throw new TelriRioException("Unexpected error received when unregister notification for PBAP.", code);
                }

                code = SafeNativeMethods.Pbap_UnInitialize();
                // Like the unregister failure, this throws only on an explicit Dispose; on the
                // finalizer path failure codes are ignored and the object is marked disposed.
                if (code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK && disposing)
                {
                    throw new TelriRioException("Unexpected error received when uninitialize the PBAP.", code);
                }

                _disposed = true;
             }
        }

        private class PullPbapArchiveRequest
        {
            public PullPbapArchiveRequest(byte[] plain6BluetoothAddress, string folderPath, Guid requestId)
            {
                Plain6BluetoothAddress = plain6BluetoothAddress;
                FolderPath = folderPath;
                Id = requestId;
            }


            public byte[] Plain6BluetoothAddress
            {
                get;
                private set;
            }

            public string FolderPath
            {
                get;
                private set;
            }

            public Guid Id
            {
                get;
                private set;
            }
        }
    }
}
