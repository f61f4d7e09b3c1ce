// Part of the stand-in for the Bluetooth stack's native side: the simulated local adapter and the
// remote devices it knows, kept in memory. Its public members are the control surface a test or
// an example uses to play the remote devices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BluetoothStack
{
    public class Contact
    {
        public Contact(string name, string number, DateTime? callTime = null) { Name = name; Number = number; CallTime = callTime; }
        public string Name { get; }
        public string Number { get; }

        /// <summary>When the call was made, for an entry of a call history.</summary>
        public DateTime? CallTime { get; }
    }

    public class StoredMessage
    {
        public string Handle, Subject, Sender, SenderNumber, Body, DateTime;
        public bool Read, HighPriority;
    }

    public class ReceivedFile
    {
        public string Profile, Name;
        public byte[] Data;
    }

    /// <summary>One remote device: its identity, its services and the data it holds.</summary>
    public class RemoteDevice
    {
        public const int Opp = 0x1105, Bip = 0x111B, Pbap = 0x112F, Map = 0x1132, HandsfreeGateway = 0x111F, Sap = 0x112D, Spp = 0x1101, Hid = 0x1124;

        /// <summary>The low-energy profiles: find me, proximity and time.</summary>
        public const int FindMe = 0x1802, Proximity = 0x1803, Time = 0x1805;

        /// <summary>The address in text order: "00:11:22:33:44:55" is { 0x00, 0x11, ... }.</summary>
        public byte[] Address;
        public string Name;
        public uint ClassOfDevice;
        public List<int> Services = new List<int>();
        public bool Connected = true;
        public bool RejectsPulls;

        public List<Contact> Phonebook = new List<Contact>();
        public List<Contact> SimContacts = new List<Contact>();
        public List<Contact> DialedCalls = new List<Contact>();
        public List<Contact> MissedCalls = new List<Contact>();
        public List<Contact> ReceivedCalls = new List<Contact>();
        public Dictionary<string, List<StoredMessage>> Folders = new Dictionary<string, List<StoredMessage>>();
        public List<ReceivedFile> ReceivedFiles = new List<ReceivedFile>();
        public List<Contact> SentShortMessages = new List<Contact>();

        public int BatteryLevel = 4, SignalLevel = 4;
        public string NetworkOperator = "Stand-in Mobile";
        public string Dtmf = "";
        public bool HidRemoteMode;
        public bool HidConnected;

        public string Text { get { return string.Join(":", Address.Select(b => b.ToString("x2"))); } }

        public bool Offers(int uuid16) { return Services.Contains(uuid16); }
    }

    public static class Stack
    {
        internal static readonly object Lock = new object();
        private static readonly List<RemoteDevice> _devices = new List<RemoteDevice>();

        static Stack()
        {
            DeviceTable.Publish();
        }

        /// <summary>The local adapter's address, in text order.</summary>
        public static byte[] LocalAddress = { 0x00, 0x1A, 0x7D, 0xDA, 0x71, 0x0A };
        public static string LocalName = "Stand-in adapter";
        public static bool RadioOn = true;

        /// <summary>How long each transfer step takes, so that progress, pause and cancel can be seen.</summary>
        public static int StepDelay = 20;
        public static int ChunkSize = 4096;

        /// <summary>Raised when the device list changes, with the device and whether it was added.</summary>
        public static event Action<RemoteDevice, bool> DevicesChanged;

        public static RemoteDevice[] Devices { get { lock (Lock) return _devices.ToArray(); } }

        public static RemoteDevice Find(byte[] plain6)
        {
            if (plain6 == null || plain6.Length < 6) return null;
            lock (Lock) return _devices.FirstOrDefault(d => d.Address.Take(6).SequenceEqual(plain6.Take(6)));
        }

        /// <summary>The device with this address in the Windows form (reversed, 8 bytes).</summary>
        public static RemoteDevice FindRaw8(byte[] raw8)
        {
            if (raw8 == null || raw8.Length < 6) return null;
            return Find(ToPlain6(raw8));
        }

        public static byte[] ToPlain6(byte[] raw8) { return raw8.Take(6).Reverse().ToArray(); }

        public static byte[] ToRaw8(byte[] plain6) { return plain6.Reverse().Concat(new byte[2]).ToArray(); }

        public static byte[] Parse(string text) { return text.Split(':').Select(p => Convert.ToByte(p, 16)).ToArray(); }

        /// <summary>A phone with every service this stack talks to and a small phonebook, SIM and message store.</summary>
        public static RemoteDevice AddPhone(string address, string name)
        {
            RemoteDevice phone = new RemoteDevice { Address = Parse(address), Name = name, ClassOfDevice = 0x5A020C };
            phone.Services.AddRange(new[] { RemoteDevice.Opp, RemoteDevice.Bip, RemoteDevice.Pbap, RemoteDevice.Map, RemoteDevice.HandsfreeGateway, RemoteDevice.Sap, RemoteDevice.Spp, RemoteDevice.FindMe, RemoteDevice.Proximity });
            phone.Phonebook.Add(new Contact("Ann Example", "+15550100"));
            phone.Phonebook.Add(new Contact("Bob Example", "+15550101"));
            phone.SimContacts.Add(new Contact("Carol Sim", "+15550102"));
            phone.DialedCalls.Add(new Contact("Ann Example", "+15550100", new DateTime(2026, 12, 1, 9, 30, 0)));
            phone.MissedCalls.Add(new Contact("Bob Example", "+15550101", new DateTime(2026, 12, 2, 12, 5, 0)));
            phone.ReceivedCalls.Add(new Contact("Carol Sim", "+15550102", new DateTime(2026, 12, 3, 18, 45, 0)));
            phone.Folders["inbox"] = new List<StoredMessage>
            {
                new StoredMessage { Handle = "20000100001", Subject = "Hello", Sender = "Ann Example", SenderNumber = "+15550100", Body = "Hello from Ann", DateTime = "20261201T101500" },
                new StoredMessage { Handle = "20000100002", Subject = "Meeting", Sender = "Bob Example", SenderNumber = "+15550101", Body = "See you at ten", DateTime = "20261202T090000", Read = true },
            };
            phone.Folders["outbox"] = new List<StoredMessage>();
            phone.Folders["sent"] = new List<StoredMessage>();
            phone.Folders["deleted"] = new List<StoredMessage>();
            Add(phone);
            return phone;
        }

        public static RemoteDevice Add(RemoteDevice device)
        {
            lock (Lock) _devices.Add(device);
            DeviceTable.Publish();
            DevicesChanged?.Invoke(device, true);
            AppSvrAgent.Raise(AppSvrAgent.AddDevice, ToRaw8(device.Address));
            return device;
        }

        public static void Remove(RemoteDevice device)
        {
            lock (Lock) _devices.Remove(device);
            DeviceTable.Publish();
            DevicesChanged?.Invoke(device, false);
            AppSvrAgent.Raise(AppSvrAgent.RemoveDevice, ToRaw8(device.Address));
        }

        public static void SetRadio(bool on)
        {
            RadioOn = on;
            DeviceTable.Publish();
            AppSvrAgent.Raise(on ? AppSvrAgent.RadioOn : AppSvrAgent.RadioOff, LocalAddress);
        }

        /// <summary>Forgets every device and every registration, for a fresh start.</summary>
        public static void Reset()
        {
            lock (Lock) _devices.Clear();
            DeviceTable.Publish();
            RadioOn = true;
        }

        private static readonly System.Collections.Concurrent.BlockingCollection<Action> _work = StartWorker();

        private static System.Collections.Concurrent.BlockingCollection<Action> StartWorker()
        {
            var work = new System.Collections.Concurrent.BlockingCollection<Action>();
            new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Console.Error.WriteLine("Stack stand-in: " + e); }
                }
            }) { IsBackground = true, Name = "stack agent" }.Start();
            return work;
        }

        /// <summary>
        /// Runs work on the stack's own thread, as the native agents call back from theirs; the
        /// work runs in the order it was given.
        /// </summary>
        internal static void Run(Action work)
        {
            _work.Add(work);
        }
    }
}
