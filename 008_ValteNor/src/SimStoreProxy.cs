/*
 * Wraps a SIM contact store that is reached over Bluetooth: it pulls an archive from the device,
 * reads contacts from it on a background worker, tracks edits and writes them back. Sync starts an
 * asynchronous pull, and the pull's completion replaces Archive and calls Refresh. Refresh queues
 * a read task that replaces Contacts and raises ContentChanged. Edits to Contacts set IsDirty,
 * which Flush checks before queuing a save task. Sync, Flush, Refresh and Clear all throw while
 * IsBusy is set, and each asynchronous completion path clears it.
 */
using System;
using System.Xml.Serialization;
using CommApiInterop;
using CommApiInterop.TelriRio;

namespace ValteNor
{
    public class SimStoreProxy : IDisposable
    {
        /// <summary>
        /// Only the Contacts setter assigns this field, so the CollectionChanged subscription
        /// always follows the current collection.
        /// </summary>
        private SimContactCollection _contacts;
        private SapClient _sapClient;
        private SapArchive _archive;

        #region Constructors

        /// <summary>
        /// Archive starts as whatever is already stored in the folder derived from the device
        /// address, before any Sync has run; IsEmpty reports whether that archive exists.
        /// </summary>
        public SimStoreProxy(BluetoothDeviceInfo deviceInfo)
        {
            if (deviceInfo == null)
            {
                throw new ArgumentNullException("deviceInfo");
            }

            this.DeviceInfo = deviceInfo;

            string archiveFolder = Folders.GetArchiveFolderForBluetooth(this.DeviceInfo.Raw8Address);
            this.Archive = SapArchive.GetArchive(archiveFolder);

            _sapClient = new SapClient();
            _sapClient.PullArchiveCompleted += OnPullSapArchiveCompleted;
        }

        #endregion

        #region EventHandlers

        public event EventHandler ContentChanged;
        public event EventHandler IsBusyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the information of the Bluetooth device which provides the SIM content.
        /// </summary>
        public BluetoothDeviceInfo DeviceInfo { get; private set; }

        public SapArchive Archive
        {
            get { return _archive; }
            // Rejecting null keeps Archive set once the constructor has finished, so later members
            // use it without a null check.
            private set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                if (_archive != value)
                {
                    _archive = value;
                }
            }
        }

        /// <summary>
        /// Assigning a different collection moves the change handler from the old collection to the
        /// new one and resets IsDirty. Only edits made after the assignment count as unsaved;
        /// assigning the same instance resets nothing.
        /// </summary>
        public SimContactCollection Contacts
        {
            get { return _contacts; }
            private set
            {
                if (_contacts != value)
                {
                    if (_contacts != null)
                    {
                        _contacts.CollectionChanged -= Contacts_CollectionChanged;
                    }

                    _contacts = value;

                    if (_contacts != null)
                    {
                        _contacts.CollectionChanged += Contacts_CollectionChanged;
                    }

                    this.IsDirty = false;
                }
            }
        }

        private void Contacts_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.IsDirty = true;
        }

        public bool IsDirty { get; private set; }

        public bool IsEmpty
        {
            get { return this.Archive == null || !this.Archive.IsExsit; }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            // IsBusyChanged fires only when the value actually changes.
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    RaiseIsBusyChanged();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// IsBusy stays set until OnPullSapArchiveCompleted runs. The raw 8-byte address is
        /// converted to the plain 6-byte form for the pull, and the target folder is the same one
        /// the constructor read from.
        /// </summary>
        public void Sync()
        {
            if (this.IsBusy)
            {
                throw new InvalidOperationException("The SimStoreProxy is busy to perform this operation.");
            }

            // Set IsBusy = true until 
            // the PullArchive procedure completed or fault.
            this.IsBusy = true;

            string archiveFolder = Folders.GetArchiveFolderForBluetooth(this.DeviceInfo.Raw8Address);
            byte[] plainAddress = CommApi.ToPlain6BluetoothAddress(this.DeviceInfo.Raw8Address);
            _sapClient.PullArchiveAsync(plainAddress, archiveFolder);
        }

        /// <summary>
        /// The save runs only when there are unsaved edits and the archive has a store. Otherwise
        /// the callback runs at once, on the calling thread, with a null result and a null error.
        /// </summary>
        public void Flush(Services.AsyncUserCallback callback = null)
        {
            if (this.IsBusy)
            {
                throw new InvalidOperationException("The SimStoreProxy is busy to perform this operation.");
            }

            if (this.IsDirty && this.Archive.Store != null)
            {
                this.IsBusy = true;

                Tasks.SaveSimContactsAsSimStoreTask task =
                    new Tasks.SaveSimContactsAsSimStoreTask(this.Contacts, this.Archive.Store);
                // IsBusy is cleared before the callback, so the callback can start another
                // operation. Any error is logged and also passed on to the callback.
                task.Completed += (object s, Services.UserTaskCompletedEventArgs<object> e) =>
                {
                    this.IsBusy = false;
                    if (e.Error != null)
                    {
                        Infrastructure.Logging.Error(e.Error.ToString());
                    }

                    if (callback != null)
                    {
                        callback(e.Result, e.Error);
                    }
                };
                Services.EchoWorker.QueueUserTask(task);
            }
            else
            {
                if (callback != null)
                {
                    callback(null, null);
                }
            }
        }

        public void Refresh()
        {
            if (this.IsBusy)
            {
                throw new InvalidOperationException("The SimStoreProxy is busy to perform this operation.");
            }

            this.IsBusy = true;

            Tasks.ReadSapArchiveTask readArchiveTask = new Tasks.ReadSapArchiveTask(this.Archive);
            // Contacts is assigned the task result even when an error is reported. ContentChanged
            // is raised after IsBusy is cleared, so handlers can call other operations.
            readArchiveTask.Completed += (object s, Services.UserTaskCompletedEventArgs<SimContactCollection> e) =>
            {
                this.Contacts = e.Result;
                this.IsBusy = false;
                this.RaiseContentChanged();

                if (e.Error != null)
                {
                    Infrastructure.Logging.Error(e.Error.ToString());
                }
            };
            Services.EchoWorker.QueueUserTask(readArchiveTask);
        }

        /// <summary>
        /// Clear runs synchronously and never sets IsBusy. Assigning a new empty collection also
        /// resets IsDirty.
        /// </summary>
        public void Clear()
        {
            if (this.IsBusy)
            {
                throw new InvalidOperationException("The SimStoreProxy is busy to perform this operation.");
            }

            this.Archive.Clear();
            this.Contacts = new SimContactCollection();
            this.RaiseContentChanged();
        }

        private void RaiseContentChanged()
        {
            // Copying the delegate to a local means a handler that unsubscribes between the check
            // and the call cannot leave a null to invoke.
            EventHandler handler = this.ContentChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseIsBusyChanged()
        {
            EventHandler handler = this.IsBusyChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnPullSapArchiveCompleted(object sender, PullSapArchiveCompletedEventArgs e)
        {
            // Only a non-null result replaces the archive and starts the contact read. A rejected
            // pull has none: the archive stays as it was and the proxy is no longer busy.
            if (e.Result == null)
            {
                this.IsBusy = false;
            }
            else
            {
                this.Archive = e.Result;
                // Clearing the field rather than the property lets Refresh's busy check pass
                // without announcing a not-busy state between the pull and the read. Refresh then
                // sets IsBusy again, which raises IsBusyChanged while the value stays true.
                _isBusy = false;
                this.Refresh();
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nulling _sapClient makes any later call a no-op. Clearing the events drops subscriber
        /// references, and the non-disposing path does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_sapClient != null)
            {
                if (disposing)
                {
                    _sapClient.Dispose();
                    this.ContentChanged = null;
                    this.IsBusyChanged = null;

                    _sapClient = null;
                }
            }
        }

        #endregion
    }
}
