/*
 * Drives a Bluetooth serial-port (SPP) link to one phone and sends short messages over it,
 * reporting each outcome to registered observers. Connect, Disconnect and SendShortMessage only
 * start work through CommApi.Dispatcher; results arrive later through the dispatcher subscription
 * made in the constructor. Those results are decoded, handed to the SynchronizationContext
 * captured at construction, filtered by source and device address, and mapped by phone event to
 * Status changes and observer callbacks. Status gates which commands are allowed, and the
 * _messages queue pairs each send with its completion in arrival order. Dispose ends the
 * dispatcher subscription and drops all observers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ValteNor.Infrastructure;
using CommApiInterop;

namespace ValteNor.Communication
{
    public class SppClient : IDisposable
    {
        public const int MAX_SMS_DATA_LENGTH = 70;
        public const int MAX_PHONE_NUMBER_LENGTH = 64;

        /// <summary>The SMS client of the phone with this plain 6-byte address.</summary>
        public SppClient(byte[] plain6BluetoothAddress)
            : this(CommApi.GetBluetoothDeviceInfo(CommApi.ToRaw8BloothAddress(plain6BluetoothAddress)))
        {
        }

        /// <summary>
        /// Captures SynchronizationContext.Current, so construct this on the thread whose context
        /// should receive observer callbacks. A null deviceInfo throws before anything is
        /// subscribed.
        /// </summary>
        public SppClient(BluetoothDeviceInfo deviceInfo)
        {
            if (deviceInfo == null)
            {
                throw new ArgumentNullException("deviceInfo");
            }

            this.SynchronizationContext = SynchronizationContext.Current;
            this.Target = deviceInfo;
            // The token is kept so Dispose can stop dispatcher notifications reaching
            // OnCommApiNotify.
            this._unsubscriber = CommApi.Dispatcher.Subscribe(this.OnCommApiNotify);
        }

        public BluetoothDeviceInfo Target
        {
            get;
            private set;
        }

        public SppStatus Status
        {
            get;
            private set;
        }

        /// <summary>
        /// Set once in the constructor; every notification is run through it, so Status changes and
        /// observer callbacks happen on that context rather than on the dispatcher's calling
        /// thread.
        /// </summary>
        private SynchronizationContext SynchronizationContext
        {
            get;
            set;
        }

        private IDisposable _unsubscriber;

        /// <summary>
        /// Observers are called in insertion order; this list instance is shared with every
        /// Unsubscriber handed out.
        /// </summary>
        private readonly IList<ISppObserver> _observers = new List<ISppObserver>();

        /// <summary>
        /// Subscribing the same observer twice adds it once, yet each call returns its own
        /// Unsubscriber, and disposing any one of them removes the observer.
        /// </summary>
        public IDisposable Subscribe(ISppObserver observer)
        {
            if (observer == null)
            {
                throw new ArgumentNullException("observer");
            }

            if (!this._observers.Contains(observer))
            {
                this._observers.Add(observer);
            }

            return new Unsubscriber(this._observers, observer);
        }

        /// <summary>
        /// Allowed only from NotConnected. Status becomes Connecting before the call so a later
        /// failure event is read as a connect error rather than a send error.
        /// </summary>
        public void Connect()
        {
            if (this.Status != SppStatus.NotConnected)
            {
                throw new InvalidOperationException("Please disconnet the SPP before you connect again.");
            }

            this.Status = SppStatus.Connecting;
            CommApi.Dispatcher.InvokeSppConnect(this.Target.Raw8Address);
        }

        /// <summary>
        /// Allowed from any status but NotConnected, including Connecting and Executing; queued
        /// messages are failed only if an SPP_ABORTED event later arrives.
        /// </summary>
        public void Disconnect()
        {
            if (this.Status == SppStatus.NotConnected)
            {
                throw new InvalidOperationException("The SppClient is not connected.");
            }

            this.Status = SppStatus.Disconnecting;
            CommApi.Dispatcher.InvokeSppDisconnect(this.Target.Raw8Address);
        }

        /// <summary>
        /// Completion events carry no message identity, so each result is matched to the oldest
        /// entry. Example: send A then B, and the first SPP_SEND_MESSAGE_SUCCEEDED reports A.
        /// </summary>
        private readonly Queue<ShortMessage> _messages = new Queue<ShortMessage>();

        /// <summary>
        /// Passes while Waiting or Executing, so several messages can be in flight at once. Each
        /// message is queued before the dispatcher call so that its completion finds it there; no
        /// length check is made here.
        /// </summary>
        public void SendShortMessage(string recipient, string message)
        {
            if (this.Status == SppStatus.NotConnected
                || this.Status == SppStatus.Connecting
                || this.Status == SppStatus.Disconnecting)
            {
                throw new InvalidOperationException("The SppClient is busy to perform this operation");
            }

            var msg = new ShortMessage(recipient, message);
            this._messages.Enqueue(msg);

            this.Status = SppStatus.Executing;
            CommApi.Dispatcher.InvokeSppSendShortMessage(msg.Recipient, msg.Message, this.Target.Raw8Address);
        }

        /// <summary>
        /// Runs on the dispatcher's calling thread. The payload is read into a managed structure
        /// before posting, so the posted work uses that copy and not the data pointer.
        /// </summary>
        private void OnCommApiNotify(Guid serviceId, uint eventType, IntPtr data, uint dataSize)
        {
            if (serviceId == CommApi.SppServiceId)
            {
                var msg = CommApi.ToStructure<CommApi.phoneIPC2UIMSGBase>(data, dataSize);
                this.SynchronizationContext.PostAndExecuteSecure(obj =>
                {
                    OnSppPhoneIpcUIMessage((CommApi.phoneIPC2UIMSGBase)obj);
                }, msg);
            }
        }

        /// <summary>
        /// Non-Bluetooth sources and other devices are ignored. Failure events are read by the
        /// current Status: Executing means a send failed, Connecting a connect failed, and
        /// Disconnecting a disconnect failed.
        /// </summary>
        private void OnSppPhoneIpcUIMessage(CommApi.phoneIPC2UIMSGBase msg)
        {
            if (msg.msgSource != CommApi.PHONE_MESSAGE_SOURCE.PHONE_MESSAGE_SOURCE_BLUETOOTH)
            {
                Logging.Info("SppClient received message from other source: {0}", msg.msgSource);
                return;
            }

            // btaddr is copied into a new 8-byte array so it can be compared with the target's raw
            // 8-byte address.
            byte[] btAddr = new byte[8];
            msg.btaddr.CopyTo(btAddr, 0);
            if (!btAddr.SequenceEqual(this.Target.Raw8Address))
            {
                Logging.Info("SppClient received message from other bluetooth");
                return;
            }

            switch (msg.phoneEvent)
            {
                case CommApi.ADV_PHONE_EVENT.SPP_SEND_MESSAGE_SUCCEEDED:
                    this.OnSendShortMessageCompleted(null);
                    break;
                case CommApi.ADV_PHONE_EVENT.SPP_SEND_MESSAGE_ABORTED:
                    this.OnSendShortMessageCompleted(new SendShortMessageAbortedException());
                    break;
                case CommApi.ADV_PHONE_EVENT.SPP_SEND_MESSAGE_ABORTED_COM_PORT_CONNECTION_MADE:
                    // A failed connect leaves Status at Pending and a failed disconnect leaves it
                    // at Waiting; in any other status the event is dropped.
                    if (this.Status == SppStatus.Executing)
                    {
                        this.OnSendShortMessageCompleted(new SppComNotAvailableException());
                    }
                    else if (this.Status == SppStatus.Connecting)
                    {
                        this.Status = SppStatus.Pending;
                        this.OnConnectCompleted(new SppCommandErrorException());
                    }
                    else if (this.Status == SppStatus.Disconnecting)
                    {
                        this.Status = SppStatus.Waiting;
                        this.OnDisconnectCompleted(new SppComNotAvailableException());
                    }
                    break;
                case CommApi.ADV_PHONE_EVENT.SPP_SEND_MESSAGE_FAILED:
                    if (this.Status == SppStatus.Executing)
                    {
                        this.OnSendShortMessageCompleted(new SppCommandErrorException());
                    }
                    else if (this.Status == SppStatus.Connecting)
                    {
                        this.Status = SppStatus.Pending;
                        this.OnConnectCompleted(new SppCommandErrorException());
                    }
                    else if (this.Status == SppStatus.Disconnecting)
                    {
                        this.Status = SppStatus.Waiting;
                        this.OnDisconnectCompleted(new SppCommandErrorException());
                    }
                    break;
                // Each OnSendShortMessageCompleted call dequeues one message, so this loop fails
                // every pending send before the disconnect is reported. Example: two queued
                // messages give two aborted results, then one OnSppDisconnected.
                case CommApi.ADV_PHONE_EVENT.SPP_ABORTED:
                    if (this._messages.Count > 0)
                    {
                        while (this._messages.Count > 0)
                        {
                            this.OnSendShortMessageCompleted(new SendShortMessageAbortedException());
                        }
                    }
                    this.Status = SppStatus.Pending;
                    this.OnDisconnectCompleted(null);
                    break;
                case CommApi.ADV_PHONE_EVENT.SPP_CONNECT_COMPLETED:
                    // Waiting is the status that lets SendShortMessage proceed.
                    this.Status = SppStatus.Waiting;
                    this.OnConnectCompleted(null);
                    break;
                default:
                    Logging.Warn("Unexpected spp messages received.");
                    break;
            }
        }

        /// <summary>
        /// A null error means success; otherwise every observer gets the same exception instance.
        /// </summary>
        private void OnConnectCompleted(Exception error)
        {
            if (error == null)
            {
                foreach (var observer in this._observers)
                {
                    observer.OnSppConnected();
                }
            }
            else
            {
                foreach (var observer in this._observers)
                {
                    observer.OnSppConnectError(error);
                }
            }
        }

        private void OnDisconnectCompleted(Exception error)
        {
            if (error == null)
            {
                foreach (var observer in this._observers)
                {
                    observer.OnSppDisconnected();
                }
            }
            else
            {
                foreach (var observer in this._observers)
                {
                    observer.OnSppDisconnectError(error);
                }
            }
        }

        /// <summary>
        /// Dequeues the oldest pending message. Status falls back to Waiting only once the queue
        /// empties: with A and B pending, A's result leaves it at Executing. An empty queue throws
        /// before any observer is called.
        /// </summary>
        private void OnSendShortMessageCompleted(Exception error)
        {
            if (this._messages.Count == 0)
            {
                throw new Exception("Oops, this should not happend!");
            }

            var message = this._messages.Dequeue();
            if (this._messages.Count == 0)
            {
                this.Status = SppStatus.Waiting;
            }

            var e = new SendShortMessageCompletedEvent(message.Recipient, message.Message, error);
            foreach (var observer in this._observers)
            {
                observer.OnSendShortMessageCompleted(e);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does any work. A second Dispose is harmless because
        /// _unsubscriber is set to null after its first disposal.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._unsubscriber != null)
                {
                    this._unsubscriber.Dispose();
                    this._unsubscriber = null;
                }

                this._observers.Clear();
            }
        }

        /// <summary>
        /// Removes its observer from the shared list; a second dispose, or one after the client has
        /// cleared the list, changes nothing.
        /// </summary>
        private class Unsubscriber : IDisposable
        {
            public Unsubscriber(IList<ISppObserver> observers, ISppObserver observer)
            {
                this._observers = observers;
                this._observer = observer;
            }

            private IList<ISppObserver> _observers;
            private ISppObserver _observer;
            public void Dispose()
            {
                if (_observer != null && _observers.Contains(_observer))
                {
                    _observers.Remove(_observer);
                }
            }
        }

        /// <summary>
        /// Recipient and text are kept in the queue so the completion event can report what was
        /// sent.
        /// </summary>
        private class ShortMessage
        {
            public ShortMessage(string recipient, string message)
            {
                this.Recipient = recipient;
                this.Message = message;
            }

            public string Recipient { get; private set; }

            public string Message { get; private set; }
        }

    }
}
