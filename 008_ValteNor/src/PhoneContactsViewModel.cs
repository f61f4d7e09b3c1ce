/*
 * Presents a connected phone's contacts from two optional sources, a phonebook proxy and a SIM
 * store proxy, as one bindable list, and points every command at whichever source
 * VisibleCollectionId selects. When a proxy raises ContentChanged, its handler resets the filter
 * text, puts a name sort on the collection's default view and republishes the collection. Commands
 * work in one of three ways: they call the proxy directly (sync, clear), queue tasks on EchoWorker
 * (save, send, remove items), or publish dial and short message events through the event
 * aggregator. The comparer and filter classes at the end provide the sorting and text filtering
 * for those collection views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Data;

using Pritebex.Contacts;
using ValteNor.Infrastructure;
using ValteNor.Infrastructure.Events;
using ValteNor.Services;
using ValteNor.Tasks;
using CommApiInterop;
using ValteNor.Commands;
using ValteNor.Toolkit.Commands;

namespace ValteNor
{
    /// <summary>
    /// Nearly every property and command first checks which source is visible and whether that
    /// source's proxy exists. As a result each action reaches at most one source.
    /// </summary>
    public class PhoneContactsViewModel : ObservableObject
    {
        /// <summary>
        /// Values of VisibleCollectionId: 0 selects the phonebook and 1 the SIM store. The
        /// constructor uses -1 when neither proxy was supplied, and then every IsOn... check is
        /// false.
        /// </summary>
        private const int PHONE_COLLECTION = 0;
        private const int SIMCARD_COLLECTION = 1;

        /// <summary>
        /// Carries the dial and short message events that this class publishes.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The connected device. Its address feeds FriendlyTarget and the Send file transfer, and
        /// its service checks gate CanSend and CanSendShortMessage.
        /// </summary>
        private readonly BluetoothDeviceInfo _deviceInfo;

        /// <summary>
        /// Null when no phonebook proxy was supplied. IsPhonebookAvailable and
        /// IsOnPhoneContactsView test this before any use.
        /// </summary>
        private readonly PhonebookProxy _phonebookProxy;

        /// <summary>
        /// Same rule as the phonebook proxy: null means no SIM store, and IsSimStoreAvailable and
        /// IsOnSimContactsView guard every use.
        /// </summary>
        private readonly SimStoreProxy _simStoreProxy;

        private string _filterText = string.Empty;

        /// <summary>
        /// Holds the phonebook proxy's current collection, which PhonebookProxy_ContentChanged
        /// replaces. It stays null until the proxy first reports content, and while it is null
        /// AddContact is disabled on the phone view.
        /// </summary>
        private VCardContactCollection _phoneContacts;

        private SimContactCollection _simContacts;

        /// <summary>
        /// Starts at the int default of 0. So the constructor's assignment of PHONE_COLLECTION
        /// raises no change, while assigning 1 or -1 does.
        /// </summary>
        private int _visibleCollectionId;

        private DelegateCommand<object> _syncCommand;

        private DelegateCommand<object> _deleteCommand;

        private DelegateCommand<object> _saveAsCommand;

        private DelegateCommand<object> _sendCommand;

        private DelegateCommand<object> _addContactCommand;

        private DelegateCommand<IList> _deleteContactsCommand;

        private DelegateCommand<object> _callCommand;

        private DelegateCommand<object> _sendShortMessageCommand;

        private DelegateCommand<SendingContactsSnap> _sendContactsCommand;

        /// <summary>
        /// phonebookProxy and simStoreProxy may each be null; only deviceInfo and eventAggregator
        /// are required. Event handlers are attached only to the proxies that were supplied.
        /// </summary>
        public PhoneContactsViewModel(BluetoothDeviceInfo deviceInfo, PhonebookProxy phonebookProxy, SimStoreProxy simStoreProxy, IEventAggregator eventAggregator)
        {
            if (deviceInfo == null) { throw new ArgumentNullException("deviceInfo"); }
            if (eventAggregator == null) { throw new ArgumentNullException("eventAggregator"); }

            this._deviceInfo = deviceInfo;
            if (phonebookProxy != null)
            {
                this._phonebookProxy = phonebookProxy;
                _phonebookProxy.ContentChanged += PhonebookProxy_ContentChanged;
                _phonebookProxy.IsBusyChanged += PhonebookProxy_IsBusyChanged;
            }

            if (simStoreProxy != null)
            {
                this._simStoreProxy = simStoreProxy;
                _simStoreProxy.ContentChanged += SimStoreProxy_ContentChanged;
                _simStoreProxy.IsBusyChanged += SimStoreProxy_IsBusyChanged;
            }

            this._eventAggregator = eventAggregator;

            // Initialize Commands.
            this.SyncCommand = new DelegateCommand<object>(this.Sync, this.CanSync);
            this.DeleteCommand = new DelegateCommand<object>(this.Delete, this.CanDelete);
            this.SaveAsCommand = new DelegateCommand<object>(this.SaveAs, this.CanSaveAs);
            this.SendCommand = new DelegateCommand<object>(this.Send, this.CanSend);
            this.AddContactCommand = new DelegateCommand<object>(this.AddContact, this.CanAddContact);
            this.DeleteContactsCommand = new DelegateCommand<IList>(this.DeleteContacts, this.CanDeleteContacts);
            this.CallCommand = new DelegateCommand<object>(this.Call, this.CanCall);
            this.SendShortMessageCommand = new DelegateCommand<object>(this.SendShortMessage, this.CanSendShortMessage);
            this.SendContactsCommand = new DelegateCommand<SendingContactsSnap>(this.SendContacts, this.CanSendContacts);

            // The commands must exist before this point. When only the SIM store is present,
            // moving the id from 0 to 1 runs the setter, and its RaiseContentCommandsChanged calls
            // RaiseCanExecuteChanged on SaveAsCommand and DeleteCommand.
            if (IsPhonebookAvailable)
            {
                VisibleCollectionId = PHONE_COLLECTION;
            }
            else if (IsSimStoreAvailable)
            {
                VisibleCollectionId = SIMCARD_COLLECTION;
            }
            else
            {
                VisibleCollectionId = -1;
            }
        }

        /// <summary>
        /// A change rebuilds the filter predicate on the default view of both collections, so the
        /// same filter applies to each list when views are switched. An empty string removes
        /// filtering, because the filter factories return null for it.
        /// </summary>
        public string FilterText
        {
            get { return this._filterText; }
            set
            {
                if (this._filterText != value)
                {
                    this._filterText = value;
                    RaisePropertyChanged("FilterText");

                    // Each helper returns early while its collection is null. Text set before a
                    // collection loads is not applied to it later, because the ContentChanged
                    // handlers reset FilterText to empty.
                    FilterPhoneContacts();
                    FilterSimContacts();
                }
            }
        }

        public VCardContactCollection PhoneContacts
        {
            get { return this._phoneContacts; }

            set
            {
                if (this._phoneContacts != value)
                {
                    this._phoneContacts = value;
                    RaisePropertyChanged("PhoneContacts");
                }
            }
        }

        public SimContactCollection SimContacts
        {
            get { return this._simContacts; }
            set
            {
                if (this._simContacts != value)
                {
                    this._simContacts = value;
                    RaisePropertyChanged("SimContacts");
                }
            }
        }

        /// <summary>
        /// Switching views changes which proxy IsBusy and the content-dependent commands read, so
        /// both are announced again after the new id is stored.
        /// </summary>
        public int VisibleCollectionId
        {
            get { return this._visibleCollectionId; }
            set
            {
                if (this._visibleCollectionId != value)
                {
                    this._visibleCollectionId = value;
                    RaisePropertyChanged("VisibleCollectionId");
                    RaiseContentCommandsChanged();
                    RaisePropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// Both conditions are needed, because the id alone could name a source whose proxy was not
        /// supplied.
        /// </summary>
        public bool IsOnPhoneContactsView
        {
            get { return this._phonebookProxy != null && this.VisibleCollectionId == PHONE_COLLECTION; }
        }

        public bool IsOnSimContactsView
        {
            get { return this._simStoreProxy != null && this.VisibleCollectionId == SIMCARD_COLLECTION; }
        }

        public bool IsPhonebookAvailable
        {
            get { return this._phonebookProxy != null; }
        }

        public bool IsSimStoreAvailable
        {
            get { return this._simStoreProxy != null; }
        }

        /// <summary>
        /// Reports the busy state of the visible source only, and false when no source is visible.
        /// Notifications come from the proxies' IsBusyChanged events and from view switches.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                if (IsOnPhoneContactsView) { return this._phonebookProxy.IsBusy; }
                if (IsOnSimContactsView) { return this._simStoreProxy.IsBusy; }
                return false;
            }
        }

        // for any acceptable devices to send.
        public IList<BluetoothDeviceInfo> AcceptableDevices
        {
            // Each read runs a new device search with service id 4357, the same id CanSend checks,
            // and returns a new list. A binding that reads it repeatedly therefore searches
            // repeatedly.
            get
            {
                IList<BluetoothDeviceInfo> devices = CommApi.SearchBluetoothDevice(new int[] { 4357 });
                // The trailing null entry stands for "Others...". SendContactsToDevice treats a null
                // Target as a request to pick a device interactively.
                devices.Add(null); // Add "Others..." choice.

                return devices;
            }
        }


        /// <summary>
        /// Address string of the connected device, built from its raw address bytes. It is the
        /// target of the dial and short message events.
        /// </summary>
        private string FriendlyTarget
        {
            get { return CommApi.ToBloothAddress(_deviceInfo.Raw8Address); }
        }

        public DelegateCommand<object> SyncCommand
        {
            get { return this._syncCommand; }
            private set
            {
                if (this._syncCommand != value)
                {
                    this._syncCommand = value;
                    RaisePropertyChanged("SyncCommand");
                }
            }
        }

        /// <summary>
        /// Acts only on the visible source and does nothing when no view is active. CanSync keeps
        /// the command disabled while that source's proxy is busy.
        /// </summary>
        private void Sync(object parameter)
        {
            if (IsOnPhoneContactsView)
            {
                _phonebookProxy.Sync();
            }
            else if (IsOnSimContactsView)
            {
                _simStoreProxy.Sync();
            }
        }

        private bool CanSync(object parameter)
        {
            if (IsOnPhoneContactsView)
            {
                return !_phonebookProxy.IsBusy;
            }
            else if (IsOnSimContactsView)
            {
                return !_simStoreProxy.IsBusy;
            }

            return false;
        }

        public DelegateCommand<object> DeleteCommand
        {
            get { return this._deleteCommand; }
            private set
            {
                if (this._deleteCommand != value)
                {
                    this._deleteCommand = value;
                    RaisePropertyChanged("DeleteCommand");
                }
            }
        }

        /// <summary>
        /// Clears the whole visible store, not a selection. Removing selected contacts goes through
        /// DeleteContacts instead.
        /// </summary>
        private void Delete(object parameter)
        {
            if (IsOnPhoneContactsView)
            {
                _phonebookProxy.Clear();
            }
            else if (IsOnSimContactsView)
            {
                _simStoreProxy.Clear();
            }
        }

        /// <summary>
        /// Requires the visible proxy to be idle and non-empty. It is re-evaluated through
        /// RaiseContentCommandsChanged after content or view changes.
        /// </summary>
        private bool CanDelete(object parameter)
        {
            if (IsOnPhoneContactsView)
            {
                return !_phonebookProxy.IsBusy && !_phonebookProxy.IsEmpty;
            }
            else if (IsOnSimContactsView)
            {
                return !_simStoreProxy.IsBusy && !_simStoreProxy.IsEmpty;
            }

            return false;
        }

        public DelegateCommand<object> SaveAsCommand
        {
            get { return this._saveAsCommand; }
            private set
            {
                if (this._saveAsCommand != value)
                {
                    this._saveAsCommand = value;
                    RaisePropertyChanged("SaveAsCommand");
                }
            }
        }

        /// <summary>
        /// The source is chosen by the view that is visible when the dialog closes, and the format
        /// by the extension of the chosen file name. The save is queued on EchoWorker, so this
        /// returns before the file is written. A cancelled dialog does nothing.
        /// </summary>
        private void SaveAs(object parameter)
        {
            using (SaveFileDialog openPhonebook = new SaveFileDialog())
            {
                ResourceManager resManager = ResourceManager.Current;
                string filter = resManager.GetLocalizationResource<string>("PhoneFeature", "SaveAsFilter");
                openPhonebook.Filter = filter;
                DialogResult result = openPhonebook.ShowDialog();

                if (result == DialogResult.OK)
                {
                    string phonebookPath = openPhonebook.FileName;

                    if (IsOnPhoneContactsView)
                    {
                        SavePhoneContactsAsync(phonebookPath);
                    }
                    else if (IsOnSimContactsView)
                    {
                        SaveSimContactsAsync(phonebookPath);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike CanDelete, this reads the proxy's Contacts collection directly, so it needs a
        /// loaded collection with at least one contact.
        /// </summary>
        private bool CanSaveAs(object parameter)
        {
            if (IsOnPhoneContactsView)
            {
                return !_phonebookProxy.IsBusy && _phonebookProxy.Contacts != null && _phonebookProxy.Contacts.Count > 0;
            }
            else if (IsOnSimContactsView)
            {
                return !_simStoreProxy.IsBusy && _simStoreProxy.Contacts != null && _simStoreProxy.Contacts.Count > 0;
            }

            return false;
        }

        public DelegateCommand<object> SendCommand
        {
            get { return this._sendCommand; }
            private set
            {
                if (this._sendCommand != value)
                {
                    this._sendCommand = value;
                    RaisePropertyChanged("SendCommand");
                }
            }
        }

        /// <summary>
        /// Sends a phonebook file picked from disk to the connected device, not to a device the
        /// user chooses. Neither the visible view nor the loaded contacts affect this command.
        /// </summary>
        private void Send(object parameter)
        {
            using (OpenFileDialog openPhonebook = new OpenFileDialog())
            {
                ResourceManager resManager = ResourceManager.Current;
                string filter = resManager.GetLocalizationResource<string>("PhoneFeature", "OpenPhonebookFilter");
                openPhonebook.Filter = filter;
                DialogResult result = openPhonebook.ShowDialog();

                if (result == DialogResult.OK)
                {
                    string phonebookPath = openPhonebook.FileName;
                    SendVCardsToDeviceAsync(phonebookPath);
                }
            }
        }

        /// <summary>
        /// Depends only on the device. It is not among the commands that
        /// RaiseContentCommandsChanged refreshes.
        /// </summary>
        private bool CanSend(object parameter)
        {
            return _deviceInfo.IsServiceSupported(4357);
        }

        /// <summary>
        /// Same test as CanSend, exposed as a plain property for binding.
        /// </summary>
        public bool isSendtoEnable { get { return _deviceInfo.IsServiceSupported(4357); } }

        public DelegateCommand<object> AddContactCommand
        {
            get { return this._addContactCommand; }

            set
            {
                if (this._addContactCommand != value)
                {
                    this._addContactCommand = value;
                    RaisePropertyChanged("AddContactCommand");
                }
            }
        }

        /// <summary>
        /// The new contact is added directly to the bound collection; CanAddContact waits until that
        /// source has loaded its contacts.
        /// </summary>
        private void AddContact(object parameter)
        {
            // The new contact has no fields set. Under the view's custom sort its missing names
            // count as empty, so it sorts before every named contact.
            if (IsOnPhoneContactsView)
            {
                VCardContact newContact = new VCardContact();
                PhoneContacts.Add(newContact);
            }
            else if (IsOnSimContactsView)
            {
                SimContact newContact = new SimContact();
                SimContacts.Add(newContact);
            }
        }

        /// <summary>
        /// On the phone view only PhoneContacts is checked. Otherwise the command needs the SIM
        /// view and a loaded SimContacts. With no visible view this is false.
        /// </summary>
        private bool CanAddContact(object parameter)
        {
            return IsOnPhoneContactsView ? PhoneContacts != null : IsOnSimContactsView && SimContacts != null;
        }

        public DelegateCommand<IList> DeleteContactsCommand
        {
            get { return this._deleteContactsCommand; }

            set
            {
                if (this._deleteContactsCommand != value && this._deleteContactsCommand != value)
                {
                    this._deleteContactsCommand = value;
                    RaisePropertyChanged("DeleteContactsCommand");
                }
            }
        }

        /// <summary>
        /// Queues removal of the selected items from the visible collection on EchoWorker, so the
        /// removal runs after this returns. Nothing happens when no view is visible.
        /// </summary>
        private void DeleteContacts(IList contacts)
        {
            if (IsOnPhoneContactsView)
            {
                EchoWorker.Queue<ScheduleRemovingCollectionItemsTask>(PhoneContacts, contacts);
            }
            else if (IsOnSimContactsView)
            {
                EchoWorker.Queue<ScheduleRemovingCollectionItemsTask>(SimContacts, contacts);
            }
        }

        /// <summary>
        /// Does not check which view is visible; only an empty or missing selection disables the
        /// command.
        /// </summary>
        private bool CanDeleteContacts(IList contacts)
        {
            return contacts != null && contacts.Count > 0;
        }

        public DelegateCommand<object> CallCommand
        {
            get { return this._callCommand; }

            set
            {
                if (this._callCommand != value && this._callCommand != value)
                {
                    this._callCommand = value;
                    RaisePropertyChanged("CallCommand");
                }
            }
        }

        /// <summary>
        /// The parameter is expected to be the selection list, and only its first item is dialled.
        /// CanCall limits the selection to exactly one item, but this method does not check that
        /// again. The item is cast to the visible view's contact type, so a list of the other type
        /// throws InvalidCastException.
        /// </summary>
        private void Call(object contact)
        {
            IList selectedItems = contact as IList;
            if (selectedItems == null || selectedItems.Count < 1) { return; }

            if (IsOnPhoneContactsView)
            {
                VCardContact selectedContact = (VCardContact)selectedItems[0];
                if (selectedContact != null)
                {
                    // For a vCard the number comes from GetVcardPhoneNumber's priority order and
                    // may be empty. A SIM contact's single Number is used as it is.
                    string number = GetVcardPhoneNumber(selectedContact);
                    DialPhoneEventArgs dialPhoneEventArgs = new DialPhoneEventArgs(this.FriendlyTarget, number);
                    this._eventAggregator.GetEvent<DialPhoneEvent>().Publish(dialPhoneEventArgs);
                }
            }
            else if (IsOnSimContactsView)
            {
                SimContact selectedContact = (SimContact)selectedItems[0];
                if (selectedContact != null)
                {
                    DialPhoneEventArgs dialPhoneEventArgs = new DialPhoneEventArgs(this.FriendlyTarget, selectedContact.Number);
                    this._eventAggregator.GetEvent<DialPhoneEvent>().Publish(dialPhoneEventArgs);
                }
            }
        }

        /// <summary>
        /// Returns the first non-empty value of PrimaryPhone, MobilePhone, BusinessPhone1 and
        /// HomePhone1, in that order. For example, a contact with PrimaryPhone empty and both
        /// MobilePhone and HomePhone1 set yields MobilePhone. With none set it returns an empty
        /// string, not null.
        /// </summary>
        string GetVcardPhoneNumber(VCardContact contact)
        {
            if (contact.PrimaryPhone != null && contact.PrimaryPhone != string.Empty)
                return contact.PrimaryPhone;
            if (contact.MobilePhone != null && contact.MobilePhone != string.Empty)
                return contact.MobilePhone;
            if (contact.BusinessPhone1 != null && contact.BusinessPhone1 != string.Empty)
                return contact.BusinessPhone1;
            if (contact.HomePhone1 != null && contact.HomePhone1 != string.Empty)
                return contact.HomePhone1;
            return ("");
        }

        /// <summary>
        /// Enabled only for a selection of exactly one item.
        /// </summary>
        private bool CanCall(object contact)
        {
            IList selectedItems = contact as IList;

            return selectedItems != null && selectedItems.Count == 1;
        }

        public DelegateCommand<object> SendShortMessageCommand
        {
            get { return this._sendShortMessageCommand; }

            set
            {
                if (this._sendShortMessageCommand != value && this._sendShortMessageCommand != value)
                {
                    this._sendShortMessageCommand = value;
                    RaisePropertyChanged("SendShortMessageCommand");
                }
            }
        }

        /// <summary>
        /// Collects one number per non-null selected contact, in selection order, and publishes
        /// them all in a single short message event. A vCard without any number contributes an
        /// empty string, so the list can hold empty entries.
        /// </summary>
        private void SendShortMessage(object contact)
        {
            IList selectedItems = contact as IList;
            if (selectedItems == null || selectedItems.Count < 1) { return; }

            if (IsOnPhoneContactsView)
            {
                IList<string> target = new List<string>();
                foreach (VCardContact selectedContact in selectedItems)
                {
                    if (selectedContact != null)
                    {
                        target.Add(GetVcardPhoneNumber(selectedContact));
                    }
                }

                SendShortMessageEventArgs sendShortMessageEventArgs = new SendShortMessageEventArgs(this.FriendlyTarget, target);
                this._eventAggregator.GetEvent<SendShortMessageEvent>().Publish(sendShortMessageEventArgs);
            }
            else if (IsOnSimContactsView)
            {
                IList<string> target = new List<string>();
                foreach (SimContact selectedContact in selectedItems)
                {
                    if (selectedContact != null)
                    {
                        target.Add(selectedContact.Number);
                    }
                }

                SendShortMessageEventArgs sendShortMessageEventArgs = new SendShortMessageEventArgs(this.FriendlyTarget, target);
                this._eventAggregator.GetEvent<SendShortMessageEvent>().Publish(sendShortMessageEventArgs);
            }
        }

        /// <summary>
        /// Checks only that a parameter exists and that the device supports PhoneMessaging. An
        /// empty selection passes this check, and SendShortMessage's early return then ignores it.
        /// </summary>
        private bool CanSendShortMessage(object contact)
        {
            return contact != null && _deviceInfo.IsServiceSupported(Service.PhoneMessaging);
        }

        public DelegateCommand<SendingContactsSnap> SendContactsCommand
        {
            get { return this._sendContactsCommand; }

            set
            {
                if (this._sendContactsCommand != value)
                {
                    this._sendContactsCommand = value;
                    RaisePropertyChanged("SendContactsCommand");
                }
            }
        }

        /// <summary>
        /// The work moves to the thread pool because SendContactsToDevice may open a blocking device
        /// picker. It runs with the UI thread's context, so the tasks it queues run the send
        /// command, which shows the transfer window, back on the UI thread.
        /// </summary>
        private void SendContacts(SendingContactsSnap snap)
        {
            // Captured on the invoking thread before queueing, because the pool thread has no
            // context of its own.
            SynchronizationContext context = SynchronizationContext.Current;
            WaitCallback wc = state =>
            {
                // Installs the captured context for this work item only and removes it in finally,
                // so the pool thread does not carry it into later, unrelated work.
                SynchronizationContext.SetSynchronizationContext(context);
                try { SendContactsToDevice(state); }
                finally { SynchronizationContext.SetSynchronizationContext(null); }
            };
            ThreadPool.QueueUserWorkItem(wc, snap);
        }

        /// <summary>
        /// Runs on a pool thread. The visible view is read when this runs, not when the command was
        /// invoked. A null Target leads to the device picker before anything is built.
        /// </summary>
        private void SendContactsToDevice(object para)
        {
            SendingContactsSnap sendRec = para as SendingContactsSnap;
            
            if (sendRec.Target == null)
            {
                // select a bluetooth device
                Win32.BLUETOOTH_DEVICE_INFO deviceInfo = new Win32.BLUETOOTH_DEVICE_INFO();
                // If the picker returns false, nothing is sent and nothing is logged.
                if (!CommApi.SelectBluetoothDevice(ref deviceInfo))
                {
                    return;
                }
                // The picked device is wrapped in a new snap that keeps the original contacts;
                // only its raw address is used below.
                BluetoothDeviceInfo pickedDevice = new BluetoothDeviceInfo(deviceInfo.Address.rgBytes, deviceInfo.szName, deviceInfo.ulClassofDevice, null);
                sendRec = new SendingContactsSnap(pickedDevice, sendRec.Contacts);
            }
            
            if (IsOnPhoneContactsView)
            {
                // The task only builds a send command. Its Completed handler logs any error and
                // then runs the built command if one was produced. The two checks are independent,
                // so a result is still executed when an error is also reported.
                MakeSendVCardsCommandTask makeSendTask = MakeSendVCardsCommandTask.FromVCardContacts(sendRec.Contacts, sendRec.Target.Raw8Address);
                makeSendTask.Completed +=
                    (s, e) =>
                    {
                        if (e.Error != null)
                        {
                            Logging.Error(e.Error.ToString());
                        }

                        if (e.Result != null)
                        {
                            e.Result.Execute();
                        }

                    };

                EchoWorker.QueueUserTask(makeSendTask);
            }
            else if (IsOnSimContactsView)
            {
                // Same flow as the phonebook branch, built from SIM contacts.
                MakeSendVCardsCommandTask makeSendTask = MakeSendVCardsCommandTask.FromSimContacts(sendRec.Contacts, sendRec.Target.Raw8Address);
                makeSendTask.Completed +=
                    (s, e) =>
                    {
                        if (e.Error != null)
                        {
                            Logging.Error(e.Error.ToString());
                        }

                        if (e.Result != null)
                        {
                            e.Result.Execute();
                        }

                    };

                EchoWorker.QueueUserTask(makeSendTask);
            }

        }

        /// <summary>
        /// An empty or missing contact list disables sending. A null target is allowed and leads to
        /// the device picker later.
        /// </summary>
        private bool CanSendContacts(SendingContactsSnap snap)
        {
            return snap != null && snap.Contacts != null && snap.Contacts.Count > 0;
        }

        /// <summary>
        /// Resetting FilterText first clears the filter on the collection still held, before that
        /// collection is replaced. The new collection's default view then gets the name sort, and
        /// that is the view the filter helpers change later.
        /// </summary>
        private void PhonebookProxy_ContentChanged(object sender, EventArgs e)
        {
            FilterText = string.Empty;

            VCardContactCollection collection = _phonebookProxy.Contacts;
            if (collection == null)
            {
                this.PhoneContacts = null;
            }
            else
            {
                ListCollectionView view = CollectionViewSource.GetDefaultView(collection) as ListCollectionView;
                view.CustomSort = new VCardContactComparer();
                this.PhoneContacts = collection;
            }

            RaiseContentCommandsChanged();
        }

        /// <summary>
        /// Relayed for every change; IsBusy itself decides whether the change belongs to the
        /// visible source.
        /// </summary>
        private void PhonebookProxy_IsBusyChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("IsBusy");
        }

        private void SimStoreProxy_ContentChanged(object sender, EventArgs e)
        {
            FilterText = string.Empty;

            SimContactCollection collection = _simStoreProxy.Contacts;
            if (collection == null)
            {
                this.SimContacts = null;
            }
            else
            {
                ListCollectionView view = CollectionViewSource.GetDefaultView(collection) as ListCollectionView;
                view.CustomSort = new SimContactComparer();
                this.SimContacts = collection;
            }

            RaiseContentCommandsChanged();
        }

        private void SimStoreProxy_IsBusyChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("IsBusy");
        }

        /// <summary>
        /// Only ".xls", compared after lower-casing, selects the spreadsheet task, so "list.XLS" is
        /// saved as a spreadsheet. Any other extension, or none at all, uses the phonebook task.
        /// Errors are only logged as warnings.
        /// </summary>
        private void SavePhoneContactsAsync(string path)
        {
            string extName = Path.GetExtension(path).ToLower();

            if (extName == ".xls")
            {
                SaveVCardContactsAsExcelTask task = new SaveVCardContactsAsExcelTask(_phonebookProxy.Contacts, path);
                task.Completed +=
                    (s, e) =>
                    {
                        if (e.Error != null)
                        {
                            Logging.Warn(e.Error.ToString());
                        }
                    };

                EchoWorker.QueueUserTask(task);
            }
            else
            {
                SaveVCardContactsAsPhonebookTask task = new SaveVCardContactsAsPhonebookTask(_phonebookProxy.Contacts, path);
                task.Completed +=
                    (s, e) =>
                    {
                        if (e.Error != null)
                        {
                            Logging.Warn(e.Error.ToString());
                        }
                    };

                EchoWorker.QueueUserTask(task);
            }
        }

        /// <summary>
        /// Same extension rule and logging as SavePhoneContactsAsync, applied to the SIM store's
        /// contacts.
        /// </summary>
        private void SaveSimContactsAsync(string path)
        {
            string extName = Path.GetExtension(path).ToLower();

            if (extName == ".xls")
            {
                SaveSimContactsAsExcelTask task = new SaveSimContactsAsExcelTask(_simStoreProxy.Contacts, path);
                task.Completed +=
                    (s, e) =>
                    {
                        if (e.Error != null)
                        {
                            Logging.Warn(e.Error.ToString());
                        }
                    };

                EchoWorker.QueueUserTask(task);
            }
            else
            {
                SaveSimContactsAsPhonebookTask task = new SaveSimContactsAsPhonebookTask(_simStoreProxy.Contacts, path);
                task.Completed +=
                    (s, e) =>
                    {
                        if (e.Error != null)
                        {
                            Logging.Warn(e.Error.ToString());
                        }
                    };

                EchoWorker.QueueUserTask(task);
            }
        }

        /// <summary>
        /// Follows the same pattern as the contact sends: the task builds a command, any error is
        /// logged, and a produced command is executed in the Completed handler.
        /// </summary>
        private void SendVCardsToDeviceAsync(string phonebookPath)
        {
            MakeSendPhonebookCommandTask makeSendTask = new MakeSendPhonebookCommandTask(phonebookPath, _deviceInfo.Raw8Address);
            makeSendTask.Completed +=
                (s, e) =>
                {
                    if (e.Error != null)
                    {
                        Logging.Error(e.Error.ToString());
                    }

                    if (e.Result != null)
                    {
                        e.Result.Execute();
                    }

                };

            EchoWorker.QueueUserTask(makeSendTask);
        }

        /// <summary>
        /// Rebuilds the predicate from the current FilterText. Empty text gives a null predicate,
        /// and the view then shows every item.
        /// </summary>
        private void FilterPhoneContacts()
        {
            if (this.PhoneContacts == null) { return; }

            ListCollectionView view = CollectionViewSource.GetDefaultView(this.PhoneContacts) as ListCollectionView;
            view.Filter = VCardContactFilter.FromFilterText(this.FilterText);
        }

        private void FilterSimContacts()
        {
            if (this.SimContacts == null) { return; }

            ListCollectionView view = CollectionViewSource.GetDefaultView(this.SimContacts) as ListCollectionView;
            view.Filter = SimContactFilter.FromFilterText(this.FilterText);
        }

        /// <summary>
        /// Re-evaluates only the Save As and Delete commands, whose CanExecute depends on proxy
        /// content. It is called after content changes and view switches.
        /// </summary>
        private void RaiseContentCommandsChanged()
        {
            this.SaveAsCommand.RaiseCanExecuteChanged();
            this.DeleteCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Sorts null and non-vCard items after all vCards. Names are compared as LastName followed by
    /// FirstName with no separator, ignoring case. For example, LastName "Ab" with FirstName "C"
    /// gives "AbC", which equals a contact with LastName "Abc" and no first name, so Compare
    /// returns 0.
    /// </summary>
    class VCardContactComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            VCardContact contactX = x as VCardContact;
            VCardContact contactY = y as VCardContact;
            if (contactX == null) { return contactY == null ? 0 : 1; }
            if (contactY == null) { return -1; }

            string nameX = (contactX.LastName ?? string.Empty) + (contactX.FirstName ?? string.Empty);
            string nameY = (contactY.LastName ?? string.Empty) + (contactY.FirstName ?? string.Empty);
            return string.Compare(nameX, nameY, true);
        }
    }

    class VCardContactFilter
    {
        public static Predicate<object> FromFilterText(string filterText)
        {
            // Returns null rather than a predicate that accepts everything, so the view drops
            // filtering entirely.
            if (filterText == null || filterText.Length == 0) { return null; }

            VCardContactFilter filter = new VCardContactFilter(filterText);
            return filter.Involve;
        }

        public VCardContactFilter(string filterText)
        {
            this.LowerFilterText = filterText.ToLower();
        }

        string LowerFilterText
        {
            get;
            set;
        }

        /// <summary>
        /// Matches when the lower-cased text occurs anywhere in the last name or in the first name,
        /// each checked on its own. Text spanning both does not match: "bc" fails for LastName "Ab"
        /// with FirstName "Cd". Items that are not vCards are hidden.
        /// </summary>
        public bool Involve(object o)
        {
            VCardContact contact = o as VCardContact;
            if (contact == null) { return false; }

            string lowerLastName = (contact.LastName ?? string.Empty).ToLower();
            string lowerFirstName = (contact.FirstName ?? string.Empty).ToLower();

            return lowerLastName.Contains(LowerFilterText) || lowerFirstName.Contains(LowerFilterText);
        }
    }

    /// <summary>
    /// Uses the same null rule as VCardContactComparer and orders by Name alone, ignoring case. A
    /// missing Name counts as empty and sorts before any named contact.
    /// </summary>
    class SimContactComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            SimContact contactX = x as SimContact;
            SimContact contactY = y as SimContact;
            if (contactX == null) { return contactY == null ? 0 : 1; }
            if (contactY == null) { return -1; }

            string nameX = contactX.Name ?? string.Empty;
            string nameY = contactY.Name ?? string.Empty;
            return string.Compare(nameX, nameY, true);
        }
    }

    /// <summary>
    /// SIM counterpart of VCardContactFilter; empty text again yields a null predicate.
    /// </summary>
    class SimContactFilter
    {
        public static Predicate<object> FromFilterText(string filterText)
        {
            if (filterText == null || filterText.Length == 0) { return null; }

            SimContactFilter filter = new SimContactFilter(filterText);
            return filter.Involve;
        }

        public SimContactFilter(string filterText)
        {
            this.LowerFilterText = filterText.ToLower();
        }

        string LowerFilterText
        {
            get;
            set;
        }

        /// <summary>
        /// Substring match of the lower-cased filter text against the lower-cased Name. For
        /// example, the filter "AB" becomes "ab" and matches Name "Cab". Non-SIM items and contacts
        /// without a Name never match a non-empty filter.
        /// </summary>
        public bool Involve(object o)
        {
            SimContact contact = o as SimContact;
            if (contact == null) { return false; }

            string lowerName = (contact.Name ?? string.Empty).ToLower();

            return lowerName.Contains(LowerFilterText);
        }
    }
}
