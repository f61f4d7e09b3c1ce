// Part of the stand-in for the Bluetooth stack's native side: the message access (MAP) agent. It
// walks the simulated phone's folders and writes folder listings, message listings and messages
// as the files a MAP client receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;

namespace BluetoothStack
{
    public static class MapAgent
    {
        public const int NoConnection = 0, Connecting = 1, Connected = 2, Disconnecting = 3, InProgress = 4;
        public const int IndicatorConnect = 0, IndicatorSuccess = 1;
        public const byte SetFolderDone = 1, MessageListingDone = 2, FolderListingDone = 3, MessageDone = 4, StatusDone = 5, DeleteDone = 6;
        public const int FolderRoot = 0, FolderDown = 1, FolderUp = 2;

        private static Action<int, int, byte, string> _notify;
        private static RemoteDevice _device;
        private static readonly List<string> _path = new List<string>();

        public static void Register(Action<int, int, byte, string> notify) { _notify = notify; }

        /// <summary>The folder the client is in, "" at the root.</summary>
        public static string CurrentFolder { get { return string.Join("/", _path); } }

        public static bool Connect(byte[] plain6)
        {
            RemoteDevice device = Stack.Find(plain6);
            if (device == null || !device.Offers(RemoteDevice.Map)) return false;
            _device = device;
            _path.Clear();
            Later(Connected, IndicatorConnect, 0, null);
            return true;
        }

        public static bool Disconnect(byte[] plain6)
        {
            if (_device == null) return false;
            _device = null;
            Later(NoConnection, IndicatorSuccess, 0, null);
            return true;
        }

        public static bool SetFolder(int flag, string name)
        {
            if (_device == null) return false;
            switch (flag)
            {
                case FolderRoot: _path.Clear(); break;
                case FolderDown: if (!Children().Contains(name)) return false; _path.Add(name); break;
                case FolderUp: if (_path.Count == 0) return false; _path.RemoveAt(_path.Count - 1); break;
                default: return false;
            }
            Later(Connected, IndicatorSuccess, SetFolderDone, null);
            return true;
        }

        /// <summary>
        /// The folders under the current one: telecom, telecom/msg, then the message folders, whose
        /// names in Folders are paths under telecom/msg ("inbox", "archive/old").
        /// </summary>
        private static IEnumerable<string> Children()
        {
            switch (CurrentFolder)
            {
                case "": return new[] { "telecom" };
                case "telecom": return new[] { "msg" };
                default:
                    if (_path.Count < 2) return new string[0];
                    string prefix = MessageFolder.Length == 0 ? "" : MessageFolder + "/";
                    lock (Stack.Lock)
                        return _device.Folders.Keys.Where(k => k.StartsWith(prefix) && k.Length > prefix.Length)
                            .Select(k => k.Substring(prefix.Length).Split('/')[0]).Distinct().ToList();
            }
        }

        /// <summary>The current folder's path under telecom/msg.</summary>
        private static string MessageFolder { get { return string.Join("/", _path.Skip(2)); } }

        private static List<StoredMessage> Messages()
        {
            List<StoredMessage> messages;
            if (_path.Count > 2 && _device.Folders.TryGetValue(MessageFolder, out messages)) return messages;
            return new List<StoredMessage>();
        }

        public static bool GetFolderListing(string path, int offset, int maxCount)
        {
            if (_device == null) return false;
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\"?>\r\n<folder-listing version=\"1.0\">\r\n");
            foreach (string folder in Children().Skip(offset).Take(maxCount))
                xml.Append("  <folder name=\"").Append(SecurityElement.Escape(folder)).Append("\"/>\r\n");
            xml.Append("</folder-listing>\r\n");
            return Write(path, "Mapgetfolderlisting.xml", xml.ToString(), FolderListingDone);
        }

        /// <summary>priority: 0 lists the messages that are not of high priority, 1 those that are, 2 all.</summary>
        public static bool GetMessageListing(string path, int offset, int maxCount, int priority)
        {
            if (_device == null) return false;
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\"?>\r\n<MAP-msg-listing version=\"1.0\">\r\n");
            lock (Stack.Lock)
            {
                foreach (StoredMessage m in Messages().Where(m => priority == 2 || m.HighPriority == (priority == 1)).Skip(offset).Take(maxCount))
                {
                    xml.AppendFormat("  <msg handle=\"{0}\" subject=\"{1}\" datetime=\"{2}\" sender_name=\"{3}\" sender_addressing=\"{4}\" type=\"SMS_GSM\" size=\"{5}\" read=\"{6}\"/>\r\n",
                        m.Handle, SecurityElement.Escape(m.Subject), m.DateTime, SecurityElement.Escape(m.Sender), SecurityElement.Escape(m.SenderNumber), m.Body.Length, m.Read ? "yes" : "no");
                }
            }
            xml.Append("</MAP-msg-listing>\r\n");
            return Write(path, "Mapgetmsglisting.xml", xml.ToString(), MessageListingDone);
        }

        /// <summary>Writes the message as a bMessage; reading it marks it read, as a phone does.</summary>
        public static bool GetMessage(string handle, string path)
        {
            if (_device == null) return false;
            StoredMessage m;
            lock (Stack.Lock) m = Messages().FirstOrDefault(x => x.Handle == handle);
            if (m == null) return false;
            string text = "BEGIN:BMSG\r\nVERSION:1.0\r\nSTATUS:" + (m.Read ? "READ" : "UNREAD") + "\r\nTYPE:SMS_GSM\r\nFOLDER:" + CurrentFolder + "\r\n" +
                "BEGIN:VCARD\r\nVERSION:2.1\r\nN:" + m.Sender + "\r\nTEL:" + m.SenderNumber + "\r\nEND:VCARD\r\n" +
                "BEGIN:BENV\r\nBEGIN:BBODY\r\nCHARSET:UTF-8\r\nLENGTH:" + (m.Body.Length + 22) + "\r\nBEGIN:MSG\r\n" + m.Body + "\r\nEND:MSG\r\nEND:BBODY\r\nEND:BENV\r\nEND:BMSG\r\n";
            m.Read = true;
            return Write(path, handle, text, MessageDone);
        }

        /// <summary>Sets the read flag: a value of 1 marks the message read, 0 unread.</summary>
        public static bool SetMessageStatus(string handle, int value)
        {
            if (_device == null) return false;
            lock (Stack.Lock)
            {
                StoredMessage m = Messages().FirstOrDefault(x => x.Handle == handle);
                if (m == null) return false;
                m.Read = value == 1;
            }
            Later(Connected, IndicatorSuccess, StatusDone, null);
            return true;
        }

        public static bool DeleteMessage(string handle)
        {
            if (_device == null) return false;
            lock (Stack.Lock)
            {
                List<StoredMessage> messages = Messages();
                StoredMessage m = messages.FirstOrDefault(x => x.Handle == handle);
                if (m == null) return false;
                messages.Remove(m);
                List<StoredMessage> deleted;
                if (MessageFolder != "deleted" && _device.Folders.TryGetValue("deleted", out deleted)) deleted.Add(m);
            }
            Later(Connected, IndicatorSuccess, DeleteDone, null);
            return true;
        }

        /// <summary>Writes a result to the path the client asked for, or to a file of its own when it gave none.</summary>
        private static bool Write(string path, string defaultName, string text, byte opcode)
        {
            if (string.IsNullOrEmpty(path) || path.EndsWith("\\") || path.EndsWith("/"))
                path = Path.Combine(Path.Combine(Path.GetTempPath(), "BluetoothStack-MAP"), defaultName);
            VCard.WriteFile(path, text);
            Later(Connected, IndicatorSuccess, opcode, path);
            return true;
        }

        private static void Later(int state, int indicator, byte opcode, string name)
        {
            Stack.Run(() =>
            {
                System.Threading.Thread.Sleep(Stack.StepDelay);
                _notify?.Invoke(state, indicator, opcode, name);
            });
        }
    }
}
