// Part of the stand-in for the Bluetooth stack's native side: the object push (OPP) and image
// push (BIP) agents, which really read the pushed file and report its progress, and the phonebook
// (PBAP) and SIM (SAP) agents, which write the simulated phone's data as files.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace BluetoothStack
{
    public static class OppAgent
    {
        public const uint Connect = 1, Progress = 2, Done = 3, Error = 4, Suspend = 5, SyncComplete = 6, SyncReady = 7,
            ServerRequestConnect = 8, ServerFileReceived = 9, ServerProgress = 10;

        private static Action<uint, ulong, ulong> _notify;
        private static volatile bool _busy, _abort, _pause;

        public static void Register(Action<uint, ulong, ulong> notify) { _notify = notify; }

        public static bool Busy { get { return _busy; } }

        /// <summary>Starts the push; false when one is running already.</summary>
        public static bool Push(byte[] plain6, string path)
        {
            if (_busy) return false;
            _busy = true;
            _abort = _pause = false;
            RemoteDevice device = Stack.Find(plain6);
            Stack.Run(() =>
            {
                try { Send(device, path); }
                finally { _busy = false; }
            });
            return true;
        }

        public static void Abort() { _abort = true; }

        public static void Pause() { _pause = true; }

        private static void Send(RemoteDevice device, string path)
        {
            if (device == null || !device.Offers(RemoteDevice.Opp) || !File.Exists(path))
            {
                Raise(Error, 0, 0);
                Raise(Connect, 0, 0);
                return;
            }
            byte[] data = File.ReadAllBytes(path);
            Raise(SyncReady, 0, 0);
            ulong sent = 0, total = (ulong)data.Length;
            while (sent < total || total == 0)
            {
                Thread.Sleep(Stack.StepDelay);
                if (_abort) { Raise(Error, total, sent); Raise(Connect, 0, 0); return; }
                if (_pause) { Raise(Suspend, total, sent); Raise(Connect, 0, 0); return; }
                sent = Math.Min(total, sent + (ulong)Stack.ChunkSize);
                Raise(Progress, total, sent);
                if (total == 0) break;
            }
            Raise(SyncComplete, 0, 0);
            lock (Stack.Lock) device.ReceivedFiles.Add(new ReceivedFile { Profile = "OPP", Name = Path.GetFileName(path), Data = data });
            Raise(Done, total, sent);
            Raise(Connect, 0, 0);
        }

        private static void Raise(uint eventType, ulong total, ulong current) { _notify?.Invoke(eventType, total, current); }
    }

    public static class BipAgent
    {
        public const uint Progress = 0, Complete = 1, Aborted = 2, FatalError = 3;

        private static Action<uint, ulong, ulong> _notify;
        private static volatile bool _busy, _abort;

        public static void Register(Action<uint, ulong, ulong> notify) { _notify = notify; }

        public static bool Send(string path, byte[] plain6)
        {
            if (_busy) return false;
            _busy = true;
            _abort = false;
            RemoteDevice device = Stack.Find(plain6);
            Stack.Run(() =>
            {
                try { Push(device, path); }
                finally { _busy = false; }
            });
            return true;
        }

        public static void Abort() { _abort = true; }

        private static void Push(RemoteDevice device, string path)
        {
            if (device == null || !device.Offers(RemoteDevice.Bip) || !File.Exists(path))
            {
                Raise(FatalError, 0, 0);
                Raise(Complete, 0, 0);
                return;
            }
            byte[] data = File.ReadAllBytes(path);
            ulong sent = 0, total = (ulong)data.Length;
            do
            {
                Thread.Sleep(Stack.StepDelay);
                if (_abort) { Raise(Aborted, total, sent); Raise(Complete, total, sent); return; }
                sent = Math.Min(total, sent + (ulong)Stack.ChunkSize);
                Raise(Progress, total, sent);
            }
            while (sent < total);
            lock (Stack.Lock) device.ReceivedFiles.Add(new ReceivedFile { Profile = "BIP", Name = Path.GetFileName(path), Data = data });
            Raise(Complete, total, sent);
        }

        private static void Raise(uint eventType, ulong total, ulong current) { _notify?.Invoke(eventType, total, current); }
    }

    /// <summary>Writes contacts as vCard 2.1, as a phone answers a phonebook pull.</summary>
    public static class VCard
    {
        public static string Write(System.Collections.Generic.IEnumerable<Contact> contacts)
        {
            StringBuilder text = new StringBuilder();
            foreach (Contact contact in contacts)
            {
                string[] names = contact.Name.Split(new[] { ' ' }, 2);
                text.Append("BEGIN:VCARD\r\nVERSION:2.1\r\n");
                text.Append("N:").Append(names.Length > 1 ? names[1] : "").Append(';').Append(names[0]).Append("\r\n");
                text.Append("FN:").Append(contact.Name).Append("\r\n");
                text.Append("TEL;CELL:").Append(contact.Number).Append("\r\n");
                if (contact.CallTime.HasValue)
                    text.Append("X-IRMC-CALL-DATETIME:").Append(contact.CallTime.Value.ToString("yyyyMMdd'T'HHmmss", System.Globalization.CultureInfo.InvariantCulture)).Append("\r\n");
                text.Append("END:VCARD\r\n");
            }
            return text.ToString();
        }

        /// <summary>Creates the folders a path needs, whether a backslash in it is a separator or not.</summary>
        internal static void WriteFile(string path, string text)
        {
            foreach (string candidate in new[] { path, path.Replace('\\', Path.DirectorySeparatorChar) })
            {
                string folder = Path.GetDirectoryName(candidate);
                if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            }
            File.WriteAllText(path, text, Encoding.UTF8);
        }
    }

    /// <summary>
    /// The task callbacks of the clients of one agent, each kept until it is unregistered, and the
    /// agent's one pull at a time.
    /// </summary>
    internal sealed class Notifications
    {
        private readonly System.Collections.Generic.Dictionary<object, Action<int, Guid>> _callbacks = new System.Collections.Generic.Dictionary<object, Action<int, Guid>>();
        private volatile bool _busy;

        public void Add(object key, Action<int, Guid> callback) { lock (_callbacks) _callbacks[key] = callback; }

        public void Remove(object key) { lock (_callbacks) _callbacks.Remove(key); }

        public void Invoke(int message, Guid task)
        {
            Action<int, Guid>[] callbacks;
            lock (_callbacks) callbacks = _callbacks.Values.ToArray();
            foreach (var callback in callbacks) callback(message, task);
        }

        /// <summary>
        /// Runs the pull on the stack's thread and answers complete after it, or reject for a
        /// device that does not offer the service or rejects pulls; false when one is running already.
        /// </summary>
        public bool Pull(byte[] plain6, int service, int complete, int reject, out Guid task, Action<RemoteDevice, Guid> pull)
        {
            task = Guid.NewGuid();
            if (_busy) return false;
            _busy = true;
            Guid id = task;
            RemoteDevice device = Stack.Find(plain6);
            Stack.Run(() =>
            {
                Thread.Sleep(Stack.StepDelay);
                try
                {
                    if (device == null || !device.Offers(service) || device.RejectsPulls)
                    {
                        _busy = false;
                        Invoke(reject, id);
                        return;
                    }
                    pull(device, id);
                    _busy = false;
                    Invoke(complete, id);
                }
                finally { _busy = false; }
            });
            return true;
        }
    }

    public static class PbapAgent
    {
        public const int Complete = 0, Reject = 1;

        private static readonly Notifications _notify = new Notifications();

        /// <summary>Adds a client's callback under its key; every registered client hears each task.</summary>
        public static void Register(object key, Action<int, Guid> notify) { _notify.Add(key, notify); }

        public static void Unregister(object key) { _notify.Remove(key); }

        /// <summary>Starts the pull into the folder; false when one is running already.</summary>
        public static bool Pull(byte[] plain6, string folder, out Guid task)
        {
            return _notify.Pull(plain6, RemoteDevice.Pbap, Complete, Reject, out task, (device, id) =>
            {
                lock (Stack.Lock)
                {
                    VCard.WriteFile(Path.Combine(folder, @"telecom\pb.vcf"), VCard.Write(device.Phonebook));
                    VCard.WriteFile(Path.Combine(folder, @"telecom\och.vcf"), VCard.Write(device.DialedCalls));
                    VCard.WriteFile(Path.Combine(folder, @"telecom\mch.vcf"), VCard.Write(device.MissedCalls));
                    VCard.WriteFile(Path.Combine(folder, @"telecom\ich.vcf"), VCard.Write(device.ReceivedCalls));
                    VCard.WriteFile(Path.Combine(folder, @"SIM1\telecom\pb.vcf"), VCard.Write(device.SimContacts));
                    VCard.WriteFile(Path.Combine(folder, @"SIM1\telecom\och.vcf"), VCard.Write(Enumerable.Empty<Contact>()));
                    VCard.WriteFile(Path.Combine(folder, @"SIM1\telecom\mch.vcf"), VCard.Write(Enumerable.Empty<Contact>()));
                    VCard.WriteFile(Path.Combine(folder, @"SIM1\telecom\ich.vcf"), VCard.Write(Enumerable.Empty<Contact>()));
                }
            });
        }
    }

    public static class SapAgent
    {
        public const int Approve = 0, Complete = 1, Reject = 2;

        private static readonly Notifications _notify = new Notifications();

        /// <summary>Adds a client's callback under its key; every registered client hears each task.</summary>
        public static void Register(object key, Action<int, Guid> notify) { _notify.Add(key, notify); }

        public static void Unregister(object key) { _notify.Remove(key); }

        /// <summary>Reads the SIM into folder\SIMStore.txt, one "name,number" line a contact.</summary>
        public static bool GetSimContacts(byte[] plain6, string folder, out Guid task)
        {
            return _notify.Pull(plain6, RemoteDevice.Sap, Complete, Reject, out task, (device, id) =>
            {
                _notify.Invoke(Approve, id);
                lock (Stack.Lock)
                    VCard.WriteFile(Path.Combine(folder, "SIMStore.txt"), string.Concat(device.SimContacts.Select(c => c.Name + "," + c.Number + "\r\n")));
            });
        }
    }
}
