/*
 * Sends one SMS text to several phone numbers over the phone's SPP link. A SendShortMessageEvent
 * for this page's device fills in the recipients and asks for the short message page to be shown.
 * Send queues each recipient and either connects the link first or sends at once. Once the link
 * connects, the queue is drained. A connect error drops the queue, and each completed send reports
 * in StatusText. The view model registers as an observer of the SPP client, and Dispose ends that
 * registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommApiInterop;
using ValteNor.Communication;
using ValteNor.Infrastructure;
using ValteNor.Infrastructure.Events;
using ValteNor.Toolkit.Commands;

namespace ValteNor
{
    /// <summary>
    /// The SMS page: takes the recipients SendShortMessageEvent hands over, and sends the message
    /// to each through the phone's SMS link, connecting it first when it is down.
    /// </summary>
    public class PhoneShortMessageViewModel : ObservableObject, ISppObserver, IDisposable
    {
        private readonly SppClient _sppClient;
        private readonly BluetoothDeviceInfo _device;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDisposable _subscription;
        /// <summary>
        /// Recipients that Send has taken but that have not yet been handed to the SPP client. It
        /// is filled before a connection exists and emptied once one is up.
        /// </summary>
        private readonly Queue<string> _waiting = new Queue<string>();
        private string _recipients = "";
        private string _message = "";
        private string _statusText = "";

        public PhoneShortMessageViewModel(IEventAggregator eventAggregator, SppClient sppClient, BluetoothDeviceInfo device)
        {
            _eventAggregator = eventAggregator;
            _sppClient = sppClient;
            _device = device;
            SendCommand = new DelegateCommand<object>(Send, CanSend);
            if (_sppClient != null)
                _subscription = _sppClient.Subscribe(this);
            if (_eventAggregator != null)
                _eventAggregator.GetEvent<SendShortMessageEvent>().Subscribe(OnSendShortMessage);
        }

        /// <summary>The phone numbers, separated by ';'.</summary>
        public string Recipients
        {
            get { return _recipients; }
            // Null becomes an empty string. Raising CanExecuteChanged makes the send button check
            // CanSend again after every edit.
            set { _recipients = value ?? ""; RaisePropertyChanged("Recipients"); SendCommand.RaiseCanExecuteChanged(); }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value ?? ""; RaisePropertyChanged("Message"); SendCommand.RaiseCanExecuteChanged(); }
        }

        public string StatusText
        {
            get { return _statusText; }
            private set { _statusText = value; RaisePropertyChanged("StatusText"); }
        }

        public DelegateCommand<object> SendCommand { get; private set; }

        public IList<string> RecipientList
        {
            // Built anew on each read, with blanks dropped. For example, "123; ;456 " gives "123"
            // and "456".
            get { return _recipients.Split(';').Select(r => r.Trim()).Where(r => r.Length > 0).ToList(); }
        }

        private void OnSendShortMessage(SendShortMessageEventArgs e)
        {
            // Events for other devices are ignored. With no device, every event is taken.
            if (_device != null && e.Target != CommApi.ToBloothAddress(_device.Raw8Address))
                return;
            // Joined with "; ", which RecipientList splits and trims back into the same numbers.
            Recipients = string.Join("; ", e.PhoneNumber);
            if (_eventAggregator != null)
                _eventAggregator.GetEvent<ActivatePhoneFeatureEvent>().Publish(new ActivatePhoneFeatureEventArgs(e.Target, "ShortMessage"));
        }

        private bool CanSend(object parameter)
        {
            // Sending needs a client, a message of 1 to MAX_SMS_DATA_LENGTH characters, and at
            // least one recipient. No recipient may be longer than MAX_PHONE_NUMBER_LENGTH.
            return _sppClient != null && _message.Length > 0 && _message.Length <= SppClient.MAX_SMS_DATA_LENGTH
                && RecipientList.Count > 0 && RecipientList.All(r => r.Length <= SppClient.MAX_PHONE_NUMBER_LENGTH);
        }

        private void Send(object parameter)
        {
            foreach (string recipient in RecipientList)
                _waiting.Enqueue(recipient);
            // In any status other than NotConnected or Waiting, the recipients stay queued until
            // OnSppConnected drains them.
            if (_sppClient.Status == SppStatus.NotConnected)
            {
                StatusText = "Connecting...";
                _sppClient.Connect();
            }
            else if (_sppClient.Status == SppStatus.Waiting)
                SendWaiting();
        }

        private void SendWaiting()
        {
            // Sends the message text as it is at drain time, one recipient after another. Each
            // completion later replaces the "Sending..." status.
            while (_waiting.Count > 0)
            {
                StatusText = "Sending...";
                _sppClient.SendShortMessage(_waiting.Dequeue(), _message);
            }
        }

        public void OnSppConnected()
        {
            SendWaiting();
        }

        public void OnSppConnectError(Exception error)
        {
            // Nothing queued survives a failed connect, so the user has to press Send again.
            _waiting.Clear();
            StatusText = "The phone cannot be reached.";
        }

        public void OnSppDisconnected()
        {
        }

        public void OnSppDisconnectError(Exception error)
        {
        }

        public void OnSendShortMessageCompleted(SendShortMessageCompletedEvent e)
        {
            // Reports only the last recipient that completed; an earlier result is overwritten.
            StatusText = e.Error == null ? "Sent to " + e.Recipient + "." : "Not sent to " + e.Recipient + ".";
        }

        public void Dispose()
        {
            if (_subscription != null)
                _subscription.Dispose();
        }
    }
}
