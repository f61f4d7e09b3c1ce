/*
 * Drives the incoming-call window. It follows the handsfree client's status to show or hide the
 * window, and offers accept and decline commands that are enabled only while a call is incoming.
 * It also looks up the caller's name in the phonebook and SIM contacts. Status changes flow
 * through HandsfreeClient_StatusChanged, which records answered or missed calls in the phonebook
 * history and then updates IsRinging and PhoneNumber. Setting PhoneNumber starts an asynchronous
 * contact search whose result fills Name, and contact-list changes re-run that search while no
 * name is shown. CloseView must be called to detach every handler and close the window for good.
 */
using System;
using System.Windows;
using ValteNor.Tasks;
using ValteNor.Services;
using Pritebex.Contacts;
using CommApiInterop.TelriRio;
using ValteNor.Infrastructure;
using ValteNor.Toolkit.Commands;

namespace ValteNor
{
    public class PhoneAnswerViewModel : ObservableObject
    {
        readonly HandsfreeClient _handsfreeClient;
        readonly PhonebookProxy _phonebookProxy;
        readonly SimStoreProxy _simStoreProxy;

        /// <summary>
        /// The handsfree client and phonebook are required and throw ArgumentNullException when
        /// null, while simStoreProxy is optional and may be null. Handlers attached here stay
        /// attached until CloseView.
        /// </summary>
        public PhoneAnswerViewModel(HandsfreeClient handsfreeClient, PhonebookProxy phonebookProxy, SimStoreProxy simStoreProxy)
        {
            Logging.Info("Begin construct PhoneAnswerViewModel.");

            if (handsfreeClient == null)
            {
                Logging.Info("handsfreeClient is null.");
                throw new ArgumentNullException("handsfreeClient");
            }

            if (phonebookProxy == null)
            {
                Logging.Info("phonebookProxy is null.");
                throw new ArgumentNullException("phonebookProxy");
            }

            _handsfreeClient = handsfreeClient;
            _handsfreeClient.StatusChanged += new HandsfreeStatusChangedEventHandler(HandsfreeClient_StatusChanged);

            _phonebookProxy = phonebookProxy;
            _phonebookProxy.ContentChanged += new EventHandler(PhonebookProxy_ContentChanged);

            _simStoreProxy = simStoreProxy;
            if (_simStoreProxy != null)
            {
                _simStoreProxy.ContentChanged += new EventHandler(SimStoreProxy_ContentChanged);
            }

            AcceptCallCommand = new Toolkit.Commands.DelegateCommand<Object>(AcceptCall, CanAcceptCall);
            DeclineCallCommand = new Toolkit.Commands.DelegateCommand<Object>(DeclineCall, CanDeclineCall);

            // Seeds the ringing state and the caller's number so a window opened while a call is
            // already ringing shows them without waiting for the next status change.
            IsRinging = (_handsfreeClient.Status == HandsfreeStatus.IncomingCall);
            PhoneNumber = _handsfreeClient.PhoneNumber;

            Logging.Info("constructing PhoneAnswerView.");
            // The view is created last, after the state it binds to has been seeded, and this
            // object becomes its DataContext.
            View = new PhoneAnswerView();
            Logging.Info("constructed phoneAnswerView.");
            View.DataContext = this;
            View.Closing += View_Closing;

        }

        /// <summary>
        /// A close by the user only hides the window; the binding of its Visibility to IsRinging
        /// stays, so the next ring shows it again. SetCurrentValue keeps the binding, where a local
        /// value would replace it. CloseView detaches this handler and closes for good.
        /// </summary>
        void View_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            View.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Hidden);
        }

        public Window View { get; private set; }

        bool _isRinging;
        public bool IsRinging
        {
            get
            {
                return _isRinging;
            }
            private set
            {
                if (_isRinging != value)
                {
                    _isRinging = value;
                    RaisePropertyChanged("IsRinging");

                    // Clearing PhoneNumber already empties Name through UpdateNameWithPhoneNumber,
                    // so the Name assignment after it usually changes nothing.
                    if (!_isRinging)
                    {
                        PhoneNumber = string.Empty;
                        Name = string.Empty;
                    }
                }
            }
        }

        string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            private set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        string _phoneNumber;
        public string PhoneNumber
        {
            get
            {
                return _phoneNumber;
            }
            private set
            {
                if (_phoneNumber != value)
                {
                    _phoneNumber = value;
                    RaisePropertyChanged("PhoneNumber");

                    // Every change of number, including a change to empty, refreshes Name: an
                    // empty number clears it at once, and any other number starts a lookup.
                    UpdateNameWithPhoneNumber();
                }
            }
        }

        public void CloseView()
        {
            if (View != null)
            {
                // Closing is detached first so View_Closing does not cancel this close.
                // Unsubscribing with new delegate instances works because delegates compare equal
                // by target and method.
                View.Closing -= View_Closing;
                View.Close();
                // DataContext is cleared after closing so the window's bindings no longer point at
                // this view model.
                View.DataContext = null;

                if (_simStoreProxy != null)
                {
                    _simStoreProxy.ContentChanged -= new EventHandler(SimStoreProxy_ContentChanged);
                }

                _phonebookProxy.ContentChanged -= new EventHandler(PhonebookProxy_ContentChanged);
                _handsfreeClient.StatusChanged -= new HandsfreeStatusChangedEventHandler(HandsfreeClient_StatusChanged);
            }
        }

        #region AcceptCallCommand
        DelegateCommand<Object> _acceptCallCommand;
        public DelegateCommand<Object> AcceptCallCommand
        {
            get
            {
                return _acceptCallCommand;
            }
            private set
            {
                if (_acceptCallCommand != value)
                {
                    _acceptCallCommand = value;
                    RaisePropertyChanged("AcceptCallCommand");
                }
            }
        }

        void AcceptCall(Object parameter)
        {
            _handsfreeClient.AnswerCall();
        }

        /// <summary>
        /// Accept and decline share this rule, so both commands are enabled together only while the
        /// client reports an incoming call.
        /// </summary>
        bool CanAcceptCall(Object parameter)
        {
            return (_handsfreeClient.Status == HandsfreeStatus.IncomingCall);
        }
        #endregion

        #region DeclineCallCommand
        DelegateCommand<Object> _declineCallCommand;
        public DelegateCommand<Object> DeclineCallCommand
        {
            get
            {
                return _declineCallCommand;
            }
            private set
            {
                if (_declineCallCommand != value)
                {
                    _declineCallCommand = value;
                    RaisePropertyChanged("DeclineCallCommand");
                }
            }
        }

        void DeclineCall(Object parameter)
        {
            // Declining an incoming call is done by hanging up.
            _handsfreeClient.HangUp();
        }

        bool CanDeclineCall(Object parameter)
        {
            return (_handsfreeClient.Status == HandsfreeStatus.IncomingCall);
        }
        #endregion

        /// <summary>The caller of a call that rang and is not logged yet.</summary>
        string _rangNumber;

        /// <summary>
        /// The caller is kept before IsRinging is updated, because ringing stops before the call
        /// is settled: a call that rang and then reaches talking is an answered one, a call that
        /// rang and ends without talking (back to connected, or disconnected) is a missed one.
        /// </summary>
        void HandsfreeClient_StatusChanged(object sender, HandsfreeStatusChangedEventArgs e)
        {
            // For example, with IsRinging true and PhoneNumber 555, a change to Talking stores
            // 555, records it as answered and clears it. IsRinging then becomes false and
            // PhoneNumber takes the client's current number.
            if (IsRinging)
            {
                _rangNumber = PhoneNumber;
            }

            if (_rangNumber != null && _handsfreeClient.Status == HandsfreeStatus.Talking)
            {
                RecordPhoneCallAsync(_rangNumber, PhoneCallCategory.Answered);
                _rangNumber = null;
            }
            else if (_rangNumber != null && (_handsfreeClient.Status == HandsfreeStatus.Disconnected
                || _handsfreeClient.Status == HandsfreeStatus.Connected))
            {
                RecordPhoneCallAsync(_rangNumber, PhoneCallCategory.Missed);
                _rangNumber = null;
            }


            // IsRinging is set before PhoneNumber: when ringing stops, its setter clears the
            // number, and only then is the client's current number applied.
            IsRinging = (_handsfreeClient.Status == HandsfreeStatus.IncomingCall);
            PhoneNumber = _handsfreeClient.PhoneNumber;
        }

        void SimStoreProxy_ContentChanged(object sender, EventArgs e)
        {
            // Only a blank name triggers a new lookup. A name already found is not replaced when
            // contacts change, but a contact added after the call began can still fill an empty
            // one.
            if ((Name == null) || (Name.Length == 0))
            {
                UpdateNameWithPhoneNumber();
            }
        }

        void PhonebookProxy_ContentChanged(object sender, EventArgs e)
        {
            // Same rule as the SIM store handler, applied to phonebook changes.
            if ((Name == null) || (Name.Length == 0))
            {
                UpdateNameWithPhoneNumber();
            }
        }

        void UpdateNameWithPhoneNumber()
        {
            // A null or empty number clears Name without starting a search.
            if ((PhoneNumber == null) || (PhoneNumber.Length == 0))
            {
                Name = string.Empty;
                return;
            }
            // The lookup result arrives through the task's completion callback; a result that is
            // neither kind of contact, or that comes after the number changed, leaves the name
            // unchanged.
            string number = PhoneNumber;
            SearchContactAsync(number, new Action<Object>(delegate(Object c)
            {
                if (number != PhoneNumber)
                {
                    return;
                }

                VCardContact vcardContact = c as VCardContact;
                if (vcardContact != null)
                {
                    // Last and first names are joined with no separator; string concatenation
                    // treats a null part as empty.
                    Name = vcardContact.LastName + vcardContact.FirstName;
                    return;
                }

                SimContact simContact = c as SimContact;
                if (simContact != null)
                {
                    Name = simContact.Name;
                }
            }));
        }

        /// <summary>
        /// When a proxy is null, the search task receives null for its contact list. The task is
        /// queued on EchoWorker, and the callback gets the task's Result object as is; callers test
        /// it against VCardContact and SimContact.
        /// </summary>
        void SearchContactAsync(string phoneNumber, Action<Object> callback)
        {
            var pc = (_phonebookProxy == null) ? null : _phonebookProxy.Contacts;
            var sc = (_simStoreProxy == null) ? null : _simStoreProxy.Contacts;

            var task = new SearchContactWithPhoneNumberTask(phoneNumber, pc, sc);
            task.Completed += new UserTaskCompletedEventArgsEventHandler<Object>(delegate(Object s, UserTaskCompletedEventArgs<Object> e)
            {
                callback(e.Result);
            });
            EchoWorker.QueueUserTask(task);
        }

        void RecordPhoneCallAsync(string phoneNumber, PhoneCallCategory category)
        {
            PhoneCallRecord record = new PhoneCallRecord();
            record.PhoneNumber = phoneNumber;
            // The time is taken when the status change is handled, before the name lookup runs.
            record.Time = DateTime.Now;
            record.Category = category;

            SearchContactAsync(phoneNumber, new Action<Object>(delegate(Object c)
            {
                VCardContact vcard = c as VCardContact;
                if (vcard != null)
                {
                    record.FirstName = vcard.FirstName;
                    record.LastName = vcard.LastName;
                }
                else
                {
                    SimContact sim = c as SimContact;
                    if (sim != null)
                    {
                        record.FirstName = sim.Name;
                    }
                }

                // The history entry is written whether or not a contact was found, and a SIM
                // contact fills only FirstName.
                _phonebookProxy.UpdateHistory(record);

            }));
        }
    }
}
