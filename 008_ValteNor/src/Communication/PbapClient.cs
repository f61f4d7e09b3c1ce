/*
 * Runs one PBAP phonebook pull at a time and reports the outcome through the PullArchiveCompleted
 * event. The constructor captures the current SynchronizationContext and subscribes to CommApi
 * dispatcher notifications. Notifications for the PBAP service are turned into phonebook messages
 * and posted to that context, where they are matched against the pending request's id. A COMPLETE
 * message loads the default archive for the requested address. A REJECTED message reports an
 * exception instead. Both clear the pending request so that a new pull can start. Dispose ends the
 * subscription and drops all event handlers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using CommApiInterop;
using ValteNor.Infrastructure;
using System.Collections.Concurrent;

namespace ValteNor.Communication
{
    public class PbapClient : IDisposable
    {
        /// <summary>
        /// Subscription token from the dispatcher; disposing it stops notifications, and a null
        /// value tells Dispose that cleanup already ran.
        /// </summary>
        private IDisposable _unsubscriber;
        /// <summary>
        /// The one outstanding pull; it is set by PullArchiveAsync and cleared only when a COMPLETE
        /// or REJECTED message reaches RaisePullArchiveCompleted, and IsBusy reports whether it is
        /// set.
        /// </summary>
        private IdentifiedCommApiRequest _pullArchiveRequest;

        // Properties
        private SynchronizationContext SynchronizationContext
        {
            get;
            set;
        }

        // Methods
        public PbapClient()
        {
            // The context is captured here so that notification handling is posted back to the
            // thread that built the client.
            this.SynchronizationContext = SynchronizationContext.Current;
            _unsubscriber = CommApi.Dispatcher.Subscribe(OnCommApiNotify);
        }

        // Events
        public event PullPbapArchiveCompletedEventHandler PullArchiveCompleted;
        public void PullArchiveAsync(BluetoothDeviceInfo deviceInfo)
        {
            // A second call while a pull is pending throws instead of replacing the request,
            // because replies are matched against the stored id.
            if (_pullArchiveRequest != null)
            {
                throw new InvalidOperationException("Only a request is allowed at the same time.");
            }

            // The request is stored before the invoke, so its id is already in place when replies
            // are matched.
            _pullArchiveRequest = new IdentifiedCommApiRequest(deviceInfo.Raw8Address);
            CommApi.Dispatcher.InvokePbapPullPhonebook(_pullArchiveRequest.Id, _pullArchiveRequest.Raw8BluetoothAddress);
        }

        // Properties
        public bool IsBusy
        {
            get
            {
                return (_pullArchiveRequest != null);
            }
        }

        private void OnCommApiNotify(Guid serviceId, uint eventType, IntPtr data, uint dataSize)
        {
            if (serviceId == CommApi.PbapServiceId)
            {
                // Only PBAP-service notifications are read as phonebook messages; notifications
                // for any other service are ignored.
                var msg = CommApi.ToStructure<CommApi.PBAP_PHONEBOOK_MSG>(data, dataSize);
                // Handling is posted to the captured context, so the id check and the event run
                // there rather than on the notifying thread.
                SynchronizationContext.PostAndExecuteSecure(obj =>
                    OnPbapPhonebookMsg((CommApi.PBAP_PHONEBOOK_MSG) obj)
                    , msg);
            }
        }

        private void OnPbapPhonebookMsg(CommApi.PBAP_PHONEBOOK_MSG msg)
        {
            // A message that arrives with no pull pending, or that carries another task's id, is
            // only logged and leaves the pending request untouched.
            if (_pullArchiveRequest == null || msg.guidTask != _pullArchiveRequest.Id)
            {
                Logging.Warn("Unexpected pbap mesage received!");
            }
            else if (msg.message == CommApi.PHONEBOOKTASKMSG.APPROVED)
            {
                // Approval only logs; the request stays pending until COMPLETE or REJECTED.
                Logging.Info("Pull pbap approved.");
            }
            else if (msg.message == CommApi.PHONEBOOKTASKMSG.COMPLETE)
            {
                Logging.Info("Pull pbap completed.");
                // The archive is looked up before RaisePullArchiveCompleted clears the request
                // whose address it needs.
                var result = PbapArchive.GetDefaultArchive(_pullArchiveRequest.Raw8BluetoothAddress);

                RaisePullArchiveCompleted(result, null, false, null);
            }
            else if (msg.message == CommApi.PHONEBOOKTASKMSG.REJECTED)
            {
                Logging.Info("Pull pbap rejected.");

                var reason = new PullPbapArchiveRejectedException();
                // A rejection is delivered as the event's Error with a null Result, not thrown.
                RaisePullArchiveCompleted(null, reason, false, null);
            }
            else
            {
                // Any other message type is logged, and the pull stays pending.
                Logging.Warn("Unexpected pbap messages received.");
            }
        }

        /// <summary>
        /// Raises the PullArchiveCompleted event.
        /// </summary>
        private void RaisePullArchiveCompleted(PbapArchive result, Exception error, bool cancelled, object userState)
        {
            // The request is cleared before handlers run, so a handler can start another pull
            // without hitting the busy guard.
            _pullArchiveRequest = null;

            //get a local copy of the event so that if it changes
            //between the null check and the actual event raising, 
            //we won't get an exception. 
            PullPbapArchiveCompletedEventHandler completedEvent = PullArchiveCompleted;
            if (completedEvent != null)
            {
                completedEvent(this,
                    new PullPbapArchiveCompletedEventArgs(result, error, cancelled, userState));
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="ValteNor.Communication.PbapClient"/> instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            // The null check makes every Dispose call after the first do nothing.
            if (disposing && _unsubscriber != null)
            {
                // get rid of managed resources
                _unsubscriber.Dispose();
                _unsubscriber = null;
                // Dropping the handlers means no completion is delivered after disposal.
                PullArchiveCompleted = null;
            }
        }
    }
}
