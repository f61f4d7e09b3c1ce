/*
 * Runs one SIM-contacts pull over SAP for a Bluetooth device at a time and reports the outcome
 * through PullArchiveCompleted. The constructor captures the current SynchronizationContext and
 * subscribes to the CommApi dispatcher. PullArchiveAsync records the pending request and sends it.
 * SAP notifications are posted to the captured context, where OnSapTaskMsg matches them by task
 * Id: Completed or Rejected raises the event and clears the request, while Approved only logs.
 */
using System;
using System.ComponentModel;
using System.Threading;
using ValteNor.Infrastructure;
using CommApiInterop;

namespace ValteNor.Communication
{
    public class SapClient : IDisposable
    {
        /// <summary>
        /// Captured once at construction, so OnSapTaskMsg and PullArchiveCompleted handlers run on
        /// this context, not on the dispatcher's thread.
        /// </summary>
        private SynchronizationContext SynchronizationContext { get; set; }

        public SapClient()
        {
            SynchronizationContext = SynchronizationContext.Current;
            _unsubscriber = CommApi.Dispatcher.Subscribe(OnCommApiNotify);
        }

        private IDisposable _unsubscriber;
        private IdentifiedCommApiRequest _pullArchiveRequest;

        /// <summary>
        /// True from PullArchiveAsync until a Completed or Rejected message for the same Id is
        /// handled; an Approved message leaves it true.
        /// </summary>
        public bool IsBusy => _pullArchiveRequest != null;

        public event PullSapArchiveCompletedEventHandler PullArchiveCompleted;

        public void PullArchiveAsync(BluetoothDeviceInfo deviceInfo)
        {
            if (this._pullArchiveRequest != null)
            {
                throw new InvalidOperationException("Only a request is allowed at the same time.");
            }

            // Stored before the dispatcher call so that later replies can be matched by this Id.
            this._pullArchiveRequest = new IdentifiedCommApiRequest(deviceInfo.Raw8Address);
            CommApi.Dispatcher.InvokeSapGetSimContacts(_pullArchiveRequest.Id, _pullArchiveRequest.Raw8BluetoothAddress);   
        }

        private void OnCommApiNotify(Guid serviceId, uint eventType, IntPtr data, uint dataSize)
        {
            // Notifications from other services are ignored without logging; for SAP ones, the
            // struct is copied out of data here and the copy is posted.
            if (serviceId == CommApi.SapServiceId)
            {
                var msg = CommApi.ToStructure<CommApi.SAP_TASK_MSG>(data, dataSize);
                SynchronizationContext.PostAndExecuteSecure(obj => OnSapTaskMsg((CommApi.SAP_TASK_MSG) obj), msg);
            }
        }

        private void OnSapTaskMsg(CommApi.SAP_TASK_MSG msg)
        {
            // Drops messages that arrive with no pull pending or that belong to another task Id,
            // including late ones after completion.
            if (_pullArchiveRequest == null || msg.guidTask != _pullArchiveRequest.Id)
            {
                Logging.Warn("Unexpected SAP mesage received!");
                return;
            }

            switch (msg.message)
            {
                case CommApi.SAPTASKMSG.Approved:
                    Logging.Info("Pull sap approved.");
                    break;
                case CommApi.SAPTASKMSG.Completed:
                    Logging.Info("Pull sap completed.");
                    // The archive comes from SapArchive.GetDefaultArchive for the stored device
                    // address, not from the message.
                    var result = SapArchive.GetDefaultArchive(_pullArchiveRequest.Raw8BluetoothAddress);
                    RaisePullCompleted(result, null, false, null);
                    break;
                case CommApi.SAPTASKMSG.Rejected:
                    Logging.Info("Pull sap rejected.");
                    var error = new PullSapArchiveRejectedException();
                    RaisePullCompleted(null,error,false,null);
                    break;
                default:
                    Logging.Warn("Unexpected SAP messages received.");
                    break;
            }
        }

        private void RaisePullCompleted(SapArchive result, Exception error, bool cancelled, object  userState)
        {
            // Cleared before handlers run, so a handler may call PullArchiveAsync again without
            // getting the InvalidOperationException.
            _pullArchiveRequest = null;
            var handler = PullArchiveCompleted;
            handler?.Invoke(this, new PullSapArchiveCompletedEventArgs(result, error, cancelled, userState));
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The null check makes repeated Dispose calls do nothing; clearing the event drops
            // subscriber references.
            if (disposing && _unsubscriber != null)
            {
                _unsubscriber.Dispose();
                _unsubscriber = null;
                PullArchiveCompleted = null;
            }
        }
        #endregion
    }

    /// <summary>
    /// Result is the archive on completion and null on rejection, where Error holds
    /// PullSapArchiveRejectedException; SapClient always passes Cancelled false and UserState null.
    /// </summary>
    public class PullSapArchiveCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal PullSapArchiveCompletedEventArgs(SapArchive result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            Result = result;
        }

        public SapArchive Result { get; private set; }
    }

    [Serializable]
    public class PullSapArchiveRejectedException : Exception
    {
    }
}
