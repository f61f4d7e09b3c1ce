/*
 * Converts between the app's phonebook and SIM models and files on disk, and queues files for
 * sending to a device. A PBAP archive keeps a separate vCard file for each category: contacts,
 * dialled, missed and received calls. The read task builds a Phonebook from these files, turning
 * each call vCard into a PhoneCallRecord, and the save task splits the history back into those
 * files. A SIM store is UTF-8 text with the name, a comma and the number on each line. Each
 * constructor takes a snapshot of its input, and Execute does the work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using CommApiInterop.TelriRio;
using Pritebex.Contacts;
using ValteNor.Infrastructure;
using ValteNor.Services;

namespace ValteNor.Tasks
{
    /// <summary>Reads a pulled phonebook: the contacts and the dialled, missed and received calls.</summary>
    public class ReadPbapArchiveTask : UserTask<Phonebook>
    {
        /// <summary>
        /// May be null; Read then yields no entries, so Execute returns an empty phonebook.
        /// </summary>
        private readonly PbapArchive _archive;

        public ReadPbapArchiveTask(PbapArchive archive)
        {
            _archive = archive;
        }

        public override Phonebook Execute()
        {
            // Both collections are created before anything is read, so callers get empty
            // collections, never null ones, when the archive or a category file is absent.
            Phonebook phonebook = new Phonebook { Contacts = new VCardContactCollection(), CallHistory = new PhoneCallRecordCollection() };
            foreach (VCardContact contact in Read(PbapCategory.Contact))
                phonebook.Contacts.Add(contact);
            // The category of each record comes from the file it was read from, not from anything
            // in the vCard itself.
            AddCalls(phonebook, PbapCategory.DialedCall, PhoneCallCategory.Called);
            AddCalls(phonebook, PbapCategory.MissedCall, PhoneCallCategory.Missed);
            AddCalls(phonebook, PbapCategory.ReceivedCall, PhoneCallCategory.Answered);
            return phonebook;
        }

        private IEnumerable<VCardContact> Read(PbapCategory category)
        {
            // A null archive or a missing category file gives an empty sequence instead of an
            // exception.
            return _archive != null && _archive.Exists(category) ? new VCardParser(_archive[category]).Read() : Enumerable.Empty<VCardContact>();
        }

        private void AddCalls(Phonebook phonebook, PbapCategory file, PhoneCallCategory category)
        {
            foreach (VCardContact call in Read(file))
            {
                // Only the name, primary phone and call time carry over; the other vCard fields of
                // a call entry are dropped.
                phonebook.CallHistory.Add(new PhoneCallRecord { Category = category, FirstName = call.FirstName, LastName = call.LastName, PhoneNumber = call.PrimaryPhone, Time = call.CallTime });
            }
        }
    }

    /// <summary>
    /// Writes a phonebook back to its archive: the contacts, and the call history split by
    /// category. A null part is left as it is.
    /// </summary>
    public class SavePbapArchiveTask : UserTask<object>
    {
        private readonly PbapArchive _archive;
        private readonly IEnumerable<VCardContact> _contacts;
        private readonly IEnumerable<PhoneCallRecord> _callHistory;

        public SavePbapArchiveTask(PbapArchive archive, VCardContactCollection contacts, PhoneCallRecordCollection callHistory)
        {
            _archive = archive;
            // ToList takes the entries as they are now, so later changes to the caller's
            // collection do not alter what Execute writes.
            _contacts = contacts == null ? null : contacts.ToList();
            _callHistory = callHistory == null ? null : callHistory.ToList();
        }

        public override object Execute()
        {
            // A null part leaves its files untouched, but an empty collection still goes to Write
            // and rewrites the file.
            if (_contacts != null)
                Write(PbapCategory.Contact, _contacts);
            if (_callHistory != null)
            {
                // All three call files are rewritten whenever a history is given, so a category
                // with no records gets a file with no entries.
                Write(PbapCategory.DialedCall, Calls(PhoneCallCategory.Called));
                Write(PbapCategory.MissedCall, Calls(PhoneCallCategory.Missed));
                Write(PbapCategory.ReceivedCall, Calls(PhoneCallCategory.Answered));
            }
            return null;
        }

        private IEnumerable<VCardContact> Calls(PhoneCallCategory category)
        {
            // This mapping is the reverse of AddCalls in ReadPbapArchiveTask, so a saved archive
            // reads back with the same names, numbers, times and categories.
            return _callHistory.Where(c => c.Category == category).Select(c => new VCardContact { FirstName = c.FirstName, LastName = c.LastName, PrimaryPhone = c.PhoneNumber, CallTime = c.Time });
        }

        private void Write(PbapCategory category, IEnumerable<VCardContact> contacts)
        {
            string path = _archive[category];
            // The folder is created first so the formatter can create the file; GetDirectoryName
            // gives an empty or null result for a bare file name, and then there is nothing to
            // create.
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            new VCardFormatter(path).Write(contacts);
        }
    }

    /// <summary>Reads a SIM store: one "name,number" line a contact.</summary>
    public class ReadSapArchiveTask : UserTask<SimContactCollection>
    {
        private readonly SapArchive _archive;

        public ReadSapArchiveTask(SapArchive archive)
        {
            _archive = archive;
        }

        public override SimContactCollection Execute()
        {
            SimContactCollection contacts = new SimContactCollection();
            // A null or absent store gives an empty collection rather than an error.
            if (_archive == null || !_archive.IsExsit)
                return contacts;
            foreach (string line in File.ReadAllLines(_archive.Store, Encoding.UTF8))
            {
                // The last comma splits the line, so a name may contain commas: "Smith, Ann,0123"
                // gives name "Smith, Ann" and number "0123". The number is trimmed, the name is
                // not, and lines with no comma, such as blank ones, are skipped.
                int comma = line.LastIndexOf(',');
                if (comma < 0)
                    continue;
                contacts.Add(new SimContact { Name = line.Substring(0, comma), Number = line.Substring(comma + 1).Trim() });
            }
            return contacts;
        }
    }

    /// <summary>Writes SIM contacts as a SIM store, which ReadSapArchiveTask reads back.</summary>
    public class SaveSimContactsAsSimStoreTask : UserTask<object>
    {
        private readonly List<SimContact> _contacts;
        private readonly string _path;

        public SaveSimContactsAsSimStoreTask(SimContactCollection contacts, string path)
        {
            // A snapshot, so edits to the caller's collection after construction are not written.
            _contacts = contacts.ToList();
            _path = path;
        }

        public override object Execute()
        {
            // Commas in names become spaces and a null name is written as empty, so "A,B" with 123
            // is stored as "A B,123". The encoding is UTF-8 without a byte order mark, which the
            // UTF-8 read in ReadSapArchiveTask accepts.
            File.WriteAllLines(_path, _contacts.Select(c => (c.Name ?? "").Replace(",", " ") + "," + c.Number), new UTF8Encoding(false));
            return null;
        }
    }

    /// <summary>Saves SIM contacts in the Excel sheet the phonebook export writes.</summary>
    public class SaveSimContactsAsExcelTask : SaveVCardContactsAsExcelTask
    {
        /// <summary>
        /// The SIM name goes into FirstName and the number into PrimaryPhone, so the sheet has only
        /// those two values filled.
        /// </summary>
        public SaveSimContactsAsExcelTask(SimContactCollection contacts, string path)
            : base(contacts.Select(c => new VCardContact { FirstName = c.Name, PrimaryPhone = c.Number }).ToList(), path)
        {
        }
    }

    /// <summary>Queues files for sending to a device, on the UI thread where the service lives.</summary>
    public class ScheduleAddSendingFilesTask : UserTask<object>
    {
        private readonly IFileTransferService _service;
        private readonly List<string> _files;
        private readonly CommApiInterop.BluetoothDeviceInfo _device;
        private readonly bool _deleteFilesAfterComplete;

        public ScheduleAddSendingFilesTask(IFileTransferService service, IEnumerable<string> files, CommApiInterop.BluetoothDeviceInfo device, bool deleteFilesAfterComplete)
        {
            _service = service;
            _files = files.ToList();
            _device = device;
            _deleteFilesAfterComplete = deleteFilesAfterComplete;
        }

        public override object Execute()
        {
            // The dispatcher is taken from the application because the queueing runs there.
            // Execute returns as soon as the posts are made, before any file is queued.
            Dispatcher dispatcher = Application.Current.Dispatcher;
            foreach (string file in _files)
            {
                // Each file is posted separately at ApplicationIdle priority, so it runs only
                // after higher-priority UI work. A failure is logged for that file alone, and the
                // remaining files are still queued.
                dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action<string>)(path =>
                {
                    try
                    {
                        // The device's address and name are read when each post runs on the UI
                        // thread, not when the task is created.
                        _service.Queue(path, _device.Raw8Address, _device.Name, _deleteFilesAfterComplete);
                    }
                    catch (Exception ex)
                    {
                        Logging.Warn("Despatcher Error : Tasks.ScheduleAddSendingFilesTask.Execute : {0}.", ex.Message);
                    }
                }), file);
            }
            return null;
        }
    }
}
