using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Pritebex.Contacts;
using ValteNor.Infrastructure.Events;
using ValteNor.Services;
using ValteNor.Tasks;
using ValteNor.Toolkit.Commands;
using CommApiInterop;
using CommApiInterop.TelriRio;

using ValteNor.Infrastructure;

namespace ValteNor
{
    /// <summary>
    /// The UI logic for the Phone dial dialog.
    /// </summary>
    public class PhoneDialViewModel : ObservableObject
    {
        #region Private members
        /// <summary>
        /// We will dial a call via invoking the methods on this <see cref="HandsfreeClient"/>.
        /// </summary>
        private readonly CommApiInterop.TelriRio.HandsfreeClient _handsfreeClient;

        /// <summary>
        /// We may read/update the phonebook from/to this <see cref="PhonebookProxy"/>.
        /// </summary>
        private readonly PhonebookProxy _phonebookProxy;

        /// <summary>
        /// Sim store proxy.
        /// </summary>
        private readonly SimStoreProxy _simStoreProxy;

        /// <summary>
        /// My event aggregator.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The <see cref="BluetoothDeviceInfo"/> whose paired phone is this remote mobile device.
        /// </summary>
        /// <remarks>
        /// By <see cref="HandsfreeClient"/> and <see cref="PhonebookProxy"/>, we know whose mobile device 
        /// we are talking to but don't the device information. While some operations require this infomation, 
        /// for example, sending short message via bluetooth but not via GSM.
        /// </remarks>
        private readonly BluetoothDeviceInfo _deviceInfo;

        /// <summary>The status referring to the calling or talking between remote mobile and me.</summary>
        public enum WorkingStatus { Idle, Calling, Ringing, Talking, HangingUp }

        /// <summary>
        /// Current working status.
        /// </summary>
        private WorkingStatus _status;


        /// <summary>
        /// Records the talking time.
        /// </summary>
        private readonly Timer _timer = new Timer();


        /// <summary>
        /// Representing the input number from "PhoneDialWindow".
        /// </summary>
        private string _inputNumber = string.Empty;
        #endregion

        #region Constructor
        /// <summary>
        /// Instantiate an <see cref="PhoneDialViewModel"/> instance.
        /// </summary>
        /// <param name="deviceInfo">Bluetooth device information <see cref="BluetoothDeviceInfo"/></param>
        /// <param name="handsfreeClient">Handsfree client</param>
        /// <param name="phonebookProxy">
        /// Phonebook proxy <see cref="PhonebookProxy"/>.
        /// </param>
        /// <param name="simStoreProxy">
        /// The Sim Card Store proxy.
        /// </param>
        /// <param name="eventAggregator">The shared event aggregator.</param>
        public PhoneDialViewModel(BluetoothDeviceInfo deviceInfo, HandsfreeClient handsfreeClient, PhonebookProxy phonebookProxy, SimStoreProxy simStoreProxy, IEventAggregator eventAggregator)
        {
            // Only deviceInfo, handsfreeClient and eventAggregator are required; the phonebook and
            // SIM store proxies may be null, and SearchContactAsync tolerates that when it reads
            // their contacts.
            if (deviceInfo == null)
                throw new ArgumentNullException("deviceInfo");

            if (handsfreeClient == null)
                throw new ArgumentNullException("handsfreeClient");

            if (eventAggregator == null)
                throw new ArgumentNullException("eventAggregator");

            _deviceInfo = deviceInfo;
            _handsfreeClient = handsfreeClient;
            _eventAggregator = eventAggregator;
            _phonebookProxy = phonebookProxy;
            _simStoreProxy = simStoreProxy;

            // The commands must exist before StatusChanged is hooked, because the Status setter
            // and the status handler call RaiseCanExecuteChanged on them.
            ClearInputNumberCommand = new DelegateCommand<object>(ClearInputNumber, CanClearInputNumber);
            SendShortMessageCommand = new DelegateCommand<object>(SendShortMessage, CanSendShortMessage);
            CallPhoneCommand = new DelegateCommand<object>(CallPhone, CanCallPhone);
            EndPhoneCallCommand = new DelegateCommand<object>(EndPhoneCall, CanEndPhoneCall);

            // Hook up the StatusChanged event (from the Handsfree layer) so that we can notify the UI
            // we are ready to dial new call.
            _handsfreeClient.StatusChanged += HandsfreeClient_StatusChanged;

            // Hook up event 
            _eventAggregator.GetEvent<DialPhoneEvent>().Subscribe(OnDialPhoneEvent);
        }
        #endregion


        #region Public data members

        /// <summary>
        /// The phone number to dial out.
        /// </summary>
        public string InputNumber
        {
            get { return _inputNumber; }
            set
            {
                // Assigning the same value raises nothing, so DTMF is never sent for a no-op
                // change.
                if (_inputNumber != value)
                {
                    // Used for raising event later.
                    string oldNumber = _inputNumber;

                    // The field is updated before OnInputNumberChanged runs, so handlers that read
                    // InputNumber already see the new value.
                    _inputNumber = value;
                    RaisePropertyChanged("InputNumber");

                    // Hook this later to avoid exception thrown for user code (because we are in an property setter).
                    OnInputNumberChanged(oldNumber, _inputNumber);
                }
            }
        }

        /// <summary>
        /// Can the <see cref="PhoneDialViewModel.InputNumber"/> property be changed?
        /// </summary>
        /// <remarks>
        /// We don't allow the user to change the <see cref="PhoneDialViewModel.InputNumber"/> when 
        /// there is a hand-free phone call dialed out or come in.
        /// </remarks>
        public bool IsInputable
        {
            // Input stays editable while talking so the user can type digits that
            // OnInputNumberChanged turns into DTMF tones.
            get { return Status == WorkingStatus.Idle || Status == WorkingStatus.Talking; }
        }

        public Timer TalkingTime
        {
            get { return _timer; }
        }

        public WorkingStatus Status
        {
            get { return _status; }
            private set
            {
                // Status changes also move IsInputable, so both names are raised together along
                // with the dependent commands.
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged("Status", "IsInputable");

                    CallPhoneCommand.RaiseCanExecuteChanged();
                    ClearInputNumberCommand.RaiseCanExecuteChanged();
                    SendShortMessageCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The remote phone number whose rings I am answering.
        /// </summary>
        public string PhoneNumber
        {
            get { return _handsfreeClient.PhoneNumber; }
        }

        /// <summary>
        /// The target device.
        /// </summary>
        private string FriendlyTarget
        {
            // Events carry the target as the printable address text, so this string is what
            // OnDialPhoneEvent compares against.
            get { return global::CommApiInterop.CommApi.ToBloothAddress(_handsfreeClient.Raw8Target); }
        }
        #endregion


        #region Clear input command
        /// <summary>
        /// Command to clear all inputted numbers
        /// </summary>
        public DelegateCommand<object> ClearInputNumberCommand
        {
            get;
            private set;
        }

        void ClearInputNumber(object parameter)
        {
            InputNumber = string.Empty;
        }

        bool CanClearInputNumber(object parameter)
        {
            // Clearing is allowed only when idle, so the number cannot be wiped during a call.
            return Status == WorkingStatus.Idle && InputNumber != null && InputNumber.Length != 0;
        }
        #endregion


        #region SMS and Phone Call Commands

        /// <summary>
        /// Command to send Short Message.
        /// </summary>
        public DelegateCommand<object> SendShortMessageCommand
        {
            get;
            private set;
        }

        void SendShortMessage(object parameter)
        {
            // The short message event takes a list of recipients; the dial pad supplies exactly
            // one.
            List<string> phones = new List<string>();
            phones.Add(InputNumber);

            // Raise the event for sending short message.
            SendShortMessageEventArgs eventArgs = new SendShortMessageEventArgs(FriendlyTarget, phones);
            _eventAggregator.GetEvent<SendShortMessageEvent>().Publish(eventArgs);
        }

        bool CanSendShortMessage(object parameter)
        {
            // We must ensure InputNumber inputted, no phone or other bluetooth call,
            // and the serial port service supported.
            return Status == WorkingStatus.Idle && InputNumber != null && InputNumber.Length != 0
                && _deviceInfo.IsServiceSupported(Service.PhoneMessaging);
        }

        /// <summary>
        /// Command to call phone.
        /// </summary>
        public DelegateCommand<object> CallPhoneCommand
        {
            get;
            private set;
        }

        void CallPhone(object parameter)
        {
            // Status is set before dialing so the commands disable at once; a failed dial leaves
            // it at Calling until the handsfree status reports back.
            Status = WorkingStatus.Calling;

            // Just dial out the new number.
            try
            {
                // A failure is only logged and the call is still recorded in the history below.
                _handsfreeClient.DialPhoneNumber(InputNumber);
            }
            catch (Exception ex)
            {
                // We just log the error.
                Logging.Warn("CallPhone Failed with error : {0}.", ex.Message);
            }

            // Raise event to record this new number.
            RecordPhoneCallAsync(InputNumber, PhoneCallCategory.Called);
        }

        /// <summary>
        /// Dialing needs a non-empty number and no call in progress.
        /// </summary>
        bool CanCallPhone(object parameter)
        {
            // We must ensure InputNumber inputted and no phone or other bluetooth call.
            return Status == WorkingStatus.Idle && InputNumber != null && InputNumber.Length != 0;
        }

        /// <summary>
        /// Command to end the current phone call 
        /// </summary>
        public DelegateCommand<object> EndPhoneCallCommand
        {
            get;
            private set;
        }


        void EndPhoneCall(object parameter)
        {
            try
            {
                _handsfreeClient.HangUp();
            }
            catch (Exception ex)
            {
                Logging.Warn("EndPhoneCall Failed with error : {0}.", ex.Message);
            }
        }

        bool CanEndPhoneCall(object parameter)
        {
            // Hanging up depends on the handsfree link, not on Status, so a call started on the
            // phone itself can still be ended here.
            return _handsfreeClient.IsCommunicating;
        }
        #endregion


        /// <summary>
        /// Called to handle the <see cref="DialPhoneEvent"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        void OnDialPhoneEvent(DialPhoneEventArgs e)
        {
            // We have the same reason about only handling events for my remote machine.
            if (e.Target != FriendlyTarget)
                return;

            // Copy the phone number if the InputNumber could be changed.
            if (IsInputable)
            {
                // During a ringing or outgoing call the incoming number is dropped, but the dialog
                // is still activated below.
                InputNumber = e.PhoneNumber;
            }

            // Hook up this later to avoid exception thrown for user code.
            // Raise event for activating the phone feature dialog.
            ActivatePhoneFeatureEventArgs eventArgs = new ActivatePhoneFeatureEventArgs(e.Target, "Dial");
            _eventAggregator.GetEvent<ActivatePhoneFeatureEvent>().Publish(eventArgs);
        }

        /// <summary>
        /// The aggregation of the status changed from <see cref="Status"/> to <see cref="HandsfreeStatus"/>.
        /// </summary>
        /// <param name="sender">Who raised this event</param>
        /// <param name="e">Event arguments</param>
        void HandsfreeClient_StatusChanged(object sender, HandsfreeStatusChangedEventArgs e)
        {
            // We want the UI to "feel" the change of current Handsfree status. 
            CallPhoneCommand.RaiseCanExecuteChanged();
            // The handsfree status drives IsInputable and PhoneNumber, so bindings are refreshed
            // before Status itself is updated.
            EndPhoneCallCommand.RaiseCanExecuteChanged();
            this.RaisePropertyChanged(
                Misc.PropertyNameUtility.GetPropertyName(() => this.IsInputable),
                Misc.PropertyNameUtility.GetPropertyName(() => this.PhoneNumber)
                );


            switch (e.NewStatus)
            {
                // The handsfree Calling status means the call is established, so the view model
                // moves to Talking and starts counting the talk time; Talking follows at once and
                // keeps the timer running.
                case HandsfreeStatus.Calling:
                case HandsfreeStatus.Talking:
                    Status = WorkingStatus.Talking;

                    // A stopped timer's elapsed time is MinValue; a running one refuses a second
                    // Start.
                    if (_timer.ElapsedTime != TimeSpan.MinValue)
                        return;

                    // The tick runs once a second on the dispatcher; a throw from a
                    // property-changed handler is logged so the timer keeps running.
                    _timer.Start((o1,e1) =>
                                     {
                                         try
                                         {
                                             this.RaisePropertyChanged(
                                             Misc.PropertyNameUtility.GetPropertyName(() => this.TalkingTime));

                                         }
                                         catch(Exception ex)
                                         {

                                             Logging.Error("Error happened while TalkingTime propertyChanged with error : {0}.", ex.Message);
                                         }
                                     });

                    // Return skips the Stop call below, which would otherwise halt the timer just
                    // started.
                    return;
                case HandsfreeStatus.Ringing:
                    Status = WorkingStatus.Ringing;
                    // The input is cleared on an incoming ring so an old number is not shown next
                    // to the caller.
                    InputNumber = string.Empty;


                    // Raise event for activating the phone feature dialog.
                    ActivatePhoneFeatureEventArgs eventArgs = new ActivatePhoneFeatureEventArgs(FriendlyTarget, "Dial");
                    _eventAggregator.GetEvent<ActivatePhoneFeatureEvent>().Publish(eventArgs);

                    // Ringing also returns early; the timer has not been started for this call,
                    // and Stop is a no-op anyway when idle.
                    return;
                case HandsfreeStatus.Disconnected:
                case HandsfreeStatus.Connected:
                    // Any other status falls through to stop the timer and refresh the shown talk
                    // time, which then shows as empty.
                    Status = WorkingStatus.Idle;
                    break;
            }

            _timer.Stop();
            this.RaisePropertyChanged(
                Misc.PropertyNameUtility.GetPropertyName(() => this.TalkingTime));


        }

        /// <summary>
        /// Called when <see cref="PhoneDialViewModel.InputNumber"/> is changed.
        /// </summary>
        /// <param name="oldNumber">Old phone number.</param>
        /// <param name="newNumber">New phone number.</param>
        /// <remarks>
        /// The method will invoke the <see cref="CommApiInterop.TelriRio.HandsfreeClient.SendDtmf"/> to send the DTMF code 
        /// to a phone conversation if the call is established (we are in the <see cref="HandsfreeStatus.Calling"/> or <see cref="HandsfreeStatus.Talking"/> Handsfree status).
        /// </remarks>
        void OnInputNumberChanged(string oldNumber, string newNumber)
        {
            CallPhoneCommand.RaiseCanExecuteChanged();
            ClearInputNumberCommand.RaiseCanExecuteChanged();
            SendShortMessageCommand.RaiseCanExecuteChanged();


            // Only in the establised communication, we send DTMF code to the Handsfree device.
            if (_handsfreeClient.Status == HandsfreeStatus.Calling || _handsfreeClient.Status == HandsfreeStatus.Talking)
            {
                // The difference between the new and old text gives the typed characters. For
                // example "12" to "123" yields "3"; deleting "3" yields an empty string and sends
                // nothing.
                string neoWord = newNumber.RoughMinus(oldNumber);
                if (neoWord != null && neoWord.Length > 0)
                {
                    byte[] buffer = System.Text.Encoding.ASCII.GetBytes(neoWord);
                    // Only the first character is sent as a tone; a paste of several characters
                    // sends one and logs a warning.
                    if (buffer.Length > 0)
                        _handsfreeClient.SendDtmf(buffer[0]);
                    if (buffer.Length > 1)
                        Logging.Warn("Wrong input Handsfree DTMF.");
                }
            }
        }


        /// <summary>
        /// Record this new phone call with contact information in the <see cref="PhonebookProxy"/> history.
        /// </summary>
        /// <param name="phoneNumber">The phone number.</param>
        /// <param name="category">The category, it should be <see cref="PhoneCallCategory.Called"/> or <see cref="PhoneCallCategory.Missed"/>.</param>
        void RecordPhoneCallAsync(string phoneNumber, PhoneCallCategory category)
        {
            // First, create a proper temporary instance.
            PhoneCallRecord record = new PhoneCallRecord
            {
                PhoneNumber = phoneNumber,
                Time = DateTime.Now,
                Category = category
            };

            // Whether contacts are found or not, we always update the history by calling the PhonebookProxy.UpdateHistory() method
            // in the following callback.
            SearchContactAsync(phoneNumber, delegate(object c)
            {
                // The search result may be a vCard contact, a SIM contact, or neither; the history
                // is updated in every case, with names filled only when found.
                VCardContact vcardContact = c as VCardContact;
                if (vcardContact != null)
                {
                    record.FirstName = vcardContact.FirstName;
                    record.LastName = vcardContact.LastName;
                }
                else
                {
                    SimContact simContact = c as SimContact;
                    if (simContact != null)
                        record.FirstName = simContact.Name;
                }

                // Grand the shining moment of updating the history to the PhonebookProxy, when
                // there is one.
                if (_phonebookProxy != null)
                {
                    _phonebookProxy.UpdateHistory(record);
                }
            });
        }

        /// <summary>
        /// Search the contact associated with a specified phone number.
        /// </summary>
        /// <param name="phoneNumber">The phone number of a contact.</param>
        /// <param name="callback">The callback when the search is completed.</param>
        void SearchContactAsync(string phoneNumber, Action<object> callback)
        {
            var vcards = _phonebookProxy != null ? _phonebookProxy.Contacts : null;
            var simcards = _simStoreProxy != null ? _simStoreProxy.Contacts : null;

            var task = new SearchContactWithPhoneNumberTask(phoneNumber, 
                vcards,
                simcards);

            // Callback.
            task.Completed += (s, e) =>
            {
                callback.Invoke(e.Result);
            };

            // Run it in background.
            EchoWorker.QueueUserTask(task);
        }
    }
}
