/*
 * Wraps the native sync functions: the constructor initializes them and registers a callback that
 * forwards each SYNC_STATUS to OnSyncEvent, and SendSyncCommand maps codes to start, abort or
 * backup for an address. Dispose, also run by the finalizer, unregisters and uninitializes just
 * once.
 */
using System;

namespace CommApiInterop.TelriRio
{
    public sealed class SyncClient : IDisposable
    {
        /// <summary>
        /// Held so the registered delegate stays reachable while native code may call it.
        /// </summary>
        private SafeNativeMethods.SyncNotifyAction _action;
        public event OnSyncEventDelegate OnSyncEvent;

        public SyncClient()
        {
            SafeNativeMethods.Sync_Initialize();
            _action = this.OnSyncAgentEvent;
            SafeNativeMethods.Sync_RegisterNotification(_action);
        }

        ~SyncClient()
        {
            Dispose();
        }

        public void SendSyncCommand(int cmd, CommApi.BD_ADDR addr)
        {
            // Code 1 starts, 211 aborts and 28 backs up; any other code does nothing, and no
            // result is returned.
            switch (cmd)
            {
                case 1:
                    {
                        SafeNativeMethods.Sync_Start(addr);
                    }
                    break;
                case 211:
                    {
                        SafeNativeMethods.Sync_Abort(addr);
                    }
                    break;
                case 28:
                    {
                        SafeNativeMethods.Sync_Backup(addr);
                    }
                    break;
            }
        }
        #region the native handle methods
        private void OnSyncAgentEvent(CommApi.SYNC_STATUS eventType)
        {
            if (OnSyncEvent != null)
            {
                OnSyncEvent(eventType);
            }
        }
        #endregion

        bool _dispose;
        public void Dispose()
        {
            if (!_dispose)
            {
                SafeNativeMethods.Sync_RegisterNotification(null);
                SafeNativeMethods.Sync_UnInitialize();

                _dispose = true;
            }
        }
    }
}
