/*
 * Keeps an in-memory phonebook for one Bluetooth device in step with an on-disk PBAP archive and
 * with the device. Sync starts an asynchronous pull from the device. When the pull completes, the
 * archive is replaced and Refresh reads it on a worker task into a new Phonebook, then raises
 * ContentChanged. Edits mark contacts or call history dirty, and Flush writes only the dirty parts
 * back through a save task. IsBusy guards Sync, Flush, Refresh and Clear, which throw while it is
 * set. Call records that arrive before a phonebook exists are held and merged at the end of the
 * next Refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using CommApiInterop;
using CommApiInterop.TelriRio;
using ValteNor.Tasks;
using ValteNor.Services;
using ValteNor.Infrastructure;

namespace ValteNor {
	public class PhonebookProxy : IDisposable{
		private Phonebook _phonebook;
        private PbapArchive _archive;
		private PbapClient _pbapClient;
        /// <summary>
        /// Holds call records received while no phonebook or call history is loaded.
        /// MergeTmpHistory drains it once a Refresh completes.
        /// </summary>
        List<PhoneCallRecord> _tmpCallHistory = new List<PhoneCallRecord>();


        /// <summary>
        /// Only the archive is set up here. No phonebook is loaded until Refresh or a Sync
        /// completes, so Contacts and CallHistory are null until then.
        /// </summary>
        public PhonebookProxy(BluetoothDeviceInfo deviceInfo) {
			if(null == deviceInfo) throw new ArgumentNullException("deviceInfo");
            DeviceInfo = deviceInfo;

            string archiveFolder = Folders.GetArchiveFolderForBluetooth(DeviceInfo.Raw8Address);
            Archive = PbapArchive.GetArchive(archiveFolder);

			_pbapClient = new PbapClient();
			_pbapClient.PullArchiveCompleted += OnPullPbapArchiveCompleted;
		}

  		public event EventHandler ContentChanged;
        public event EventHandler IsBusyChanged;

        // Properties
        public BluetoothDeviceInfo DeviceInfo { get; private set; }


        public PbapArchive Archive {
            get {
                return _archive;
            }
            private set {
                // Because null is rejected, a null result from PbapArchive.GetArchive makes the
                // constructor throw.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (_archive != value)
                {
                    _archive = value;
                }
            }
        }

        public VCardContactCollection Contacts {
			get {
				if (null == Phonebook)
					return null;
				return Phonebook.Contacts;
			}
		}

		public PhoneCallRecordCollection CallHistory {
			get {
				if (null == Phonebook)
					return null;
				return Phonebook.CallHistory;
			}
		}

		private bool _isBusy;
		public bool IsBusy {
			get {
				return _isBusy;
			}
			set {
				if (_isBusy != value) {
					_isBusy = value;
					RaiseIsBusyChanged();
				}
			}
		}

		public bool IsEmpty {
			get {
				return Archive == null ||  Archive.IsEmpty;
			}
		}


        // Internal Implementation
        private Phonebook Phonebook {
			get {
				return _phonebook;
			}
			// Moves the CollectionChanged subscription from the old contact list to the new one,
			// so only the current list marks contacts dirty. Both dirty flags reset on every
			// replacement, so edits to a previous phonebook are never flushed.
			set {
				if (_phonebook != value) {
					if (_phonebook != null && _phonebook.Contacts != null)
						_phonebook.Contacts.CollectionChanged -= Contacts_CollectionChanged;
					_phonebook = value;
					if (_phonebook != null && _phonebook.Contacts != null)
						_phonebook.Contacts.CollectionChanged += Contacts_CollectionChanged;

					_isContactsDirty = false;
					_isCallHistoryDirty = false;
				}
			}
		}

		#region IsDirty
		private bool _isContactsDirty;
		/// <summary>
		/// Set only by UpdateHistory. Direct edits to the CallHistory collection do not mark it
		/// dirty.
		/// </summary>
		private bool _isCallHistoryDirty;

		void Contacts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			_isContactsDirty = true;
		}

		public bool IsDirty {
			get {
				return _isContactsDirty || _isCallHistoryDirty ;
			}
		}
		#endregion

		#region Methods

		public void Sync() {
			if (IsBusy) throw new InvalidOperationException("The PhonebookProxy is busy for this operation");

            IsBusy = true;

            string folder = Folders.GetArchiveFolderForBluetooth(DeviceInfo.Raw8Address);
			byte[] plain6Address = CommApi.ToPlain6BluetoothAddress(DeviceInfo.Raw8Address);

            _pbapClient.PullArchiveAsync(plain6Address, folder);
		}

		/// <summary>
		/// When nothing is dirty, the callback runs at once on the caller's thread with a null
		/// result and null error.
		/// </summary>
		public void Flush(AsyncUserCallback callback = null)
		{
			if (IsBusy) throw new InvalidOperationException("The PhonebookProxy is busy for this operation");

			if (IsDirty) {
				IsBusy = true;

                // A clean part is passed as null, so the save task receives only what changed.
                VCardContactCollection contacts = _isContactsDirty ? Contacts : null;
                PhoneCallRecordCollection callHistory = _isCallHistoryDirty ? CallHistory : null;
				SavePbapArchiveTask task = new SavePbapArchiveTask(Archive, contacts, callHistory);
				// Busy is cleared before the callback runs, so the callback can start another
				// operation.
				task.Completed += delegate(object s, UserTaskCompletedEventArgs<object> e) {
					IsBusy = false;
					if (e.Error != null) {
						Logging.Error(e.Error.ToString());
					}
					if (callback != null) {
						callback(e.Result, e.Error);
					}
				};
				EchoWorker.QueueUserTask(task);
			}
			else {
				if (callback != null)
					callback(null, null);
			}
			
		}

		public void Refresh() {
			if (IsBusy) throw new InvalidOperationException("The PhonebookProxy is busy to perform this operation");

			IsBusy = true;
			ReadPbapArchiveTask task = new ReadPbapArchiveTask(Archive);
			task.Completed += delegate(object s, UserTaskCompletedEventArgs<Phonebook> e) {
				// The result is taken before the error is checked, so a failed read still replaces
				// the phonebook with whatever Result holds. The merge comes next so that held
				// records land in the new history.
				Phonebook = e.Result;	
                MergeTmpHistory();
				IsBusy = false;
				RaiseContentChanged();

				if (e.Error != null) {
					Logging.Error(e.Error.ToString());
				}
            };
			EchoWorker.QueueUserTask(task);
        }

        private void UpdateHistoryTemporarily(PhoneCallRecord record) {
            _tmpCallHistory.Add(record);
        }
        private void MergeTmpHistory() {
            // Taken out first: with no call history yet, UpdateHistory holds a record again.
            PhoneCallRecord[] records = _tmpCallHistory.ToArray();
            _tmpCallHistory.Clear();
            foreach (var record in records) {
                UpdateHistory(record);
            }
        }
        
        /// <summary>
        /// Keeps at most one record per phone number and category: a matching record is removed and
        /// the new one is inserted at the front. For example, with history [A/missed, B/dialed],
        /// adding B/dialed gives [new B/dialed, A/missed]. Adding C/missed just prepends it.
        /// </summary>
        public void UpdateHistory(PhoneCallRecord record)
        {
            if (record == null) throw new ArgumentNullException("record");

            if (_phonebook == null || _phonebook.CallHistory == null) {
                UpdateHistoryTemporarily(record);
                return;
            }
 
            PhoneCallRecordCollection callHistory = _phonebook.CallHistory;
            int i = 0;
            for (; i < callHistory.Count; i++ )
            {
                var item = callHistory[i];
                if (item.PhoneNumber == record.PhoneNumber && item.Category == record.Category) {
                    break;
                }
            }
            if (i < callHistory.Count) {
                callHistory.RemoveAt(i);
            }
            callHistory.Insert(0, record);
            _isCallHistoryDirty = true;
        }

        public void Clear() {
			if (IsBusy) throw new InvalidOperationException("The PhonebookProxy is busy to perform this operation");

			Archive.Clear();
			// The setter resets both dirty flags, so a Flush right after Clear writes nothing.
			Phonebook = new Phonebook();
            RaiseContentChanged();
        }


		#endregion

		#region RaiseEvent

		private void RaiseContentChanged() {
			// The handler is copied to a local so that an unsubscribe between the null check and
			// the call cannot lead to calling null.
			EventHandler h = ContentChanged;
			if (h != null) {
				h(this, EventArgs.Empty);
			}
		}

		private void RaiseIsBusyChanged() {
			EventHandler h = IsBusyChanged;
			if (h != null) {
				h(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Pull Archive Completed
		private void OnPullPbapArchiveCompleted(object sender, PullPbapArchiveCompletedEventArgs e) {
			// A rejected or failed pull has no result: the proxy is no longer busy and keeps its
			// archive.
			if (e.Result == null) {
				if (e.Error != null) {
					Logging.Error(e.Error.ToString());
				}
				IsBusy = false;
			}
			else {
				Archive = e.Result;
				// Cleared through the field so Refresh's busy check passes without raising
				// IsBusyChanged. Listeners then see a change event with IsBusy still true, and no
				// false value in between.
				_isBusy = false;
				Refresh();
			}
		}
        #endregion

        #region IDisposable Members
        public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the disposing path does work: it disposes the client, drops all handlers and nulls
		/// the client, so a second Dispose does nothing.
		/// </summary>
		private void Dispose(bool disposing) {
			if (_pbapClient != null) {
				if (disposing) {
					_pbapClient.Dispose();
					ContentChanged = null;
                    IsBusyChanged = null;
					_pbapClient = null;
				}
			}
		}
		#endregion
	}
}
