/*
 * Sends one file over the native OPP API to a six-byte Bluetooth address, reporting progress and
 * completion through events on the creating thread's SynchronizationContext. The constructor
 * initializes OPP and registers OnRemoteOppNotify; SendFileAsync starts a push, and PauseAsync and
 * CancelAsync act on it. Each native notification either posts progress, sets IsPausable
 * synchronously, or records a DONE, ERROR or SUSPEND outcome in _completeEvent. The completion
 * event is raised only when a CLIENT_CONNECT notification arrives, using the last recorded
 * outcome. Dispose clears the registration and uninitializes OPP.
 */
using System;
using System.Threading;

namespace CommApiInterop.TelriRio
{
    public sealed class OppClient : IDisposable
    {
        /// <summary>
        /// Marks that no outcome has been recorded; the second switch in OnRemoteOppNotify resets
        /// _completeEvent to this value after each completion.
        /// </summary>
        const UInt32 INVALID_EVENT = 0xffffffff;

        /// <summary>
        /// Kept in a field so the registered delegate stays reachable for as long as native code
        /// may call it.
        /// </summary>
        SafeNativeMethods.OppNotifyAction _action;
        UInt32 _completeEvent = INVALID_EVENT;
        private bool _disposed;

        private SynchronizationContext SynchronizationContext { get; set; }

        public OppClient()
        {
            this.SynchronizationContext = SynchronizationContext.Current;
            // Initialize OPP
            SafeNativeMethods.FUN_RETURN_CODE retCode = SafeNativeMethods.Opp_Initialize();
            if (retCode != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK)
            {
                // Suppressed before throwing so the finalizer never runs Dispose(false) and
                // uninitializes an OPP that never initialized.
                GC.SuppressFinalize(this);
                throw new TelriRioException("Unable to initialize the OPP.", retCode);
            }

            // Register notification
            _action = new SafeNativeMethods.OppNotifyAction(OnRemoteOppNotify);
            retCode = SafeNativeMethods.Opp_RegisterNotification(_action);
            if (retCode != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK)
            {
                // Undoes the successful initialization before failing, because the finalizer is
                // suppressed and Dispose will not run for this instance.
                SafeNativeMethods.Opp_Uninitialize();
                GC.SuppressFinalize(this);
                throw new TelriRioException("Unable to register notification the OPP.", retCode);
            }
        }

        ~OppClient()
        {
            Dispose(false);
        }

        public void SendFileAsync(string path, byte[] plain6BluetoothAddress)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            if (plain6BluetoothAddress == null)
                throw new ArgumentNullException("plain6BluetoothAddress");

            // Only exactly six bytes are accepted; BD_ADDR receives the caller's array as its addr
            // field.
            if (plain6BluetoothAddress.Length != 6)
                throw new ArgumentException("Invalid plain 6 bluetooth address");

            SafeNativeMethods.BD_ADDR address = new SafeNativeMethods.BD_ADDR
                {
                    addr = plain6BluetoothAddress
                };

            SafeNativeMethods.FUN_RETURN_CODE retCode = SafeNativeMethods.Opp_Push(address, path);
            if (retCode != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK)
            {
                throw new TelriRioException("Unable to push file, only one can be sent at a time", retCode);
            }
        }

        public void CancelAsync()
        {
            SafeNativeMethods.FUN_RETURN_CODE retCode = SafeNativeMethods.Opp_Abort();
            if (retCode != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK)
            {
                throw new TelriRioException("Unable to abort the OPP.", retCode);
            }
        }

        /// <summary>
        /// Set true by SYNC_READY and false by SYNC_COMPLETE notifications. It starts false, so
        /// PauseAsync throws until the native side reports ready.
        /// </summary>
        public bool IsPausable { get; private set; }

        public void PauseAsync()
        {
            if (!this.IsPausable)
            {
                throw new InvalidOperationException("Unable the pause the sending.");
            }

            SafeNativeMethods.FUN_RETURN_CODE retCode = SafeNativeMethods.Opp_Pause();
            if (retCode != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK)
            {
                throw new TelriRioException("Unable to pause the OPP.", retCode);
            }
        }

        public event SendFileCompletedEventHandler SendFileCompleted;

        private void RaiseSendFileCompleted(Exception error, bool suspended, bool cancelled, object userState = null)
        {
            // The handler snapshot and the args are built on the notifying thread and then invoked
            // on the captured context, so handlers added after this point miss this completion.
            SendFileCompletedEventHandler handler = this.SendFileCompleted;
            if (handler != null)
            {
                SendFileCompletedEventArgs args = new SendFileCompletedEventArgs(error, suspended, cancelled, userState);
                SynchronizationContextExtension.PostAndExecuteSecure(this.SynchronizationContext, state =>
                {
                    handler(this, args);
                }, null);
            }
        }

        public event SendFileProgressChangedEventHandler SendFileProgressChanged;

        private void RaiseSendFileProgressChanged(UInt64 totalBytesToSend, UInt64 bytesSent, object userState = null)
        {
            SendFileProgressChangedEventHandler handler = this.SendFileProgressChanged;
            if (handler != null)
            {
                SendFileProgressChangedEventArgs args = new SendFileProgressChangedEventArgs(totalBytesToSend, bytesSent, userState);
                SynchronizationContextExtension.PostAndExecuteSecure(this.SynchronizationContext, state =>
                {
                    handler(this, args);
                }, null);
            }
        }

        /// <summary>
        /// Called on whatever thread native code uses. Only CLIENT_CONNECT breaks out of the first
        /// switch; every other event returns there, so the completion event is raised only from a
        /// connect notification.
        /// </summary>
        private void OnRemoteOppNotify(uint eventType, ref SafeNativeMethods.Opp_EventData data)
        {
            Logging.Info("Opp notify received eventType = {0}", eventType);
            switch (eventType)
            {
                case SafeNativeMethods.SYS_NOTIFY_EVENT.NID_OPP_CLIENT_PROGRESS:
                    {
                        this.RaiseSendFileProgressChanged(data.total, data.current);
                        return;
                    }
                case SafeNativeMethods.SYS_NOTIFY_EVENT.NID_OPP_CLIENT_CONNECT:
                    {
                        break;
                    }
                case SafeNativeMethods.SYS_NOTIFY_EVENT.NID_OPP_CLIENT_DONE:
                    {
                        // DONE, ERROR and SUSPEND only record the outcome; a later one overwrites
                        // an earlier one until the next connect notification arrives.
                        _completeEvent = eventType;
                        return;
                    }
                case SafeNativeMethods.SYS_NOTIFY_EVENT.NID_OPP_CLIENT_ERROR:
                    {
                        _completeEvent = eventType;
                        return;
                    }
                case SafeNativeMethods.SYS_NOTIFY_EVENT.NID_OPP_CLIENT_SUSPEND:
                    {
                        _completeEvent = eventType;
                        return;
                    }
                case SafeNativeMethods.SYS_NOTIFY_EVENT.NID_OPP_CLIENT_SYNC_COMPLETE:
                    {
                        // Send is used rather than Post, so IsPausable holds its new value before
                        // this callback returns.
                        SynchronizationContextExtension.SendAndExecuteSecure(
                            this.SynchronizationContext,
                            state => { this.IsPausable = false; }, null);

                        return;
                    }
                case SafeNativeMethods.SYS_NOTIFY_EVENT.NID_OPP_CLIENT_SYNC_READY:
                    {
                        SynchronizationContextExtension.SendAndExecuteSecure(
                            this.SynchronizationContext,
                            state => { this.IsPausable = true; }, null);

                        return;
                    }
                case SafeNativeMethods.SYS_NOTIFY_EVENT.NID_OPP_SERVER_REQCONNECT:
                case SafeNativeMethods.SYS_NOTIFY_EVENT.NID_OPP_SERVER_FILERECEIVED:
                case SafeNativeMethods.SYS_NOTIFY_EVENT.NID_OPP_SERVER_PROGRESS:
                default:
                    {
                        return;
                    }
            }

            // Maps the recorded outcome: DONE gives success, SUSPEND gives Suspended true with no
            // error, and ERROR gives SendFileAbortedException. If nothing was recorded,
            // INVALID_EVENT falls to default and is also reported as aborted.
            switch (_completeEvent)
            {
                case SafeNativeMethods.SYS_NOTIFY_EVENT.NID_OPP_CLIENT_DONE:
                    {
                        _completeEvent = INVALID_EVENT;
                        RaiseSendFileCompleted(null, false, false);
                        break;
                    }
                case SafeNativeMethods.SYS_NOTIFY_EVENT.NID_OPP_CLIENT_ERROR:
                    {
                        _completeEvent = INVALID_EVENT;
                        RaiseSendFileCompleted(new SendFileAbortedException(), false, false);
                        break;
                    }
                case SafeNativeMethods.SYS_NOTIFY_EVENT.NID_OPP_CLIENT_SUSPEND:
                    {
                        _completeEvent = INVALID_EVENT;
                        RaiseSendFileCompleted(null, true, false);
                        break;
                    }
                default:
                    {
                        _completeEvent = INVALID_EVENT;
                        RaiseSendFileCompleted(new SendFileAbortedException(), false, false);
                        break;
                    }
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
                    // Event lists are cleared only on an explicit Dispose; callbacks already
                    // posted still use the handler copy they captured.
                    this.SendFileCompleted = null;
                    this.SendFileProgressChanged = null;
                }

                // Reset notification
                SafeNativeMethods.Opp_RegisterNotification(null);
                // Unitialize OPP
                SafeNativeMethods.FUN_RETURN_CODE retCode = SafeNativeMethods.Opp_Uninitialize();
                // The finalizer thread is never thrown on.
                if (retCode != SafeNativeMethods.FUN_RETURN_CODE.FUN_RET_OK && disposing)
                {
                    // Thrown only on an explicit Dispose. In that case _disposed stays false, so a
                    // later Dispose attempts the teardown again.
                    throw new TelriRioException("Unexpected error received when uninitialize the OPP.", retCode);
                }
                _disposed = true;
            }
            else
            {
                // A second Dispose only logs, and only in DEBUG builds.
                Logging.Error("OPP client is disposed already!");
            }
        }
    }
}
