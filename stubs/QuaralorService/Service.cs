// Part of the stand-in for the bandwidth-control service: the TCP server speaking the client's
// framing and opcodes. It announces the devices and applications its source reports, pushes
// their stats about once a second, stores the set commands a client sends and sends the new
// state back. Public members let a test play the machine (add a Wi-Fi device, change a signal).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QuaralorService
{
    public enum Op
    {
        Ping, Hello, Version, RegisterDeviceStat, UnRegisterDeviceStat, DeviceStat, NewEvent,
        RegisterBwcStats, UnRegisterBwcStats, BwcStats, RegisterBwcApps, UnRegisterBwcApps,
        BwcAppList, BwcAddApp, BwcDelApp, BwcModApp, BwcAppStats, BwcSetGlobalStats, BwcSetAppStats,
        Top5Apps, ResetAppData, ApClearList, ApAdd, ApUpdate, ApRemove, ApRename,
    }

    /// <summary>The device stat kinds the service sends, with the client's numbering.</summary>
    public enum Stat { AddressIPV4 = 2, MaskIPV4 = 3, GatewayIPV4 = 4, SignalStrength = 19, LinkTx = 23, LinkRx = 24 }

    public class AppState
    {
        public string Key, Description;
        public int Priority = 2, UpLimit = -2, DownLimit = -2, CurrentUp, CurrentDown;
        public bool Blocked, Online = true;
        public ulong TotalUp, TotalDown, LastWritten, LastRead;
    }

    public class AccessPointState
    {
        public string Name;
        public bool Online;
        public int UpLimit, DownLimit;
    }

    public class Service : IDisposable
    {
        public const int DefaultPort = 7790;
        private const uint Version = 1;

        private class Device
        {
            public ulong Id;
            public InterfaceSnapshot Snapshot;
            public bool Simulated;
        }

        private class Client
        {
            public TcpClient Connection;
            public Stream Stream;
        }

        private readonly ISource m_kSource;
        private readonly object m_kLock = new object();
        private readonly Dictionary<string, Device> m_kDevices = new Dictionary<string, Device>();
        private readonly Dictionary<string, AppState> m_kApps = new Dictionary<string, AppState>();
        private readonly Dictionary<string, AccessPointState> m_kAccessPoints = new Dictionary<string, AccessPointState>();
        private readonly List<Client> m_kClients = new List<Client>();
        private ulong m_uNextId = 1, m_uLastSent, m_uLastReceived;
        private int m_iCurrentUp, m_iCurrentDown;
        private TcpListener m_kListener;
        private Timer m_kTimer;

        public Service(ISource _kSource)
        {
            m_kSource = _kSource;
            UpLimit = 581250;
            DownLimit = 1162500;
            Enabled = true;
        }

        public int UpLimit { get; private set; }
        public int DownLimit { get; private set; }
        public bool Enabled { get; private set; }
        public int Port { get; private set; }

        public int ClientCount { get { lock (m_kLock) return m_kClients.Count; } }

        public AppState App(string _sKey) { lock (m_kLock) { AppState k; return m_kApps.TryGetValue(_sKey, out k) ? k : null; } }

        public List<string> AppKeys() { lock (m_kLock) return m_kApps.Keys.ToList(); }

        public List<string> AccessPointKeys() { lock (m_kLock) return m_kAccessPoints.Keys.ToList(); }

        public ulong DeviceId(string _sName) { lock (m_kLock) { Device k; return m_kDevices.TryGetValue(_sName, out k) ? k.Id : 0; } }

        public void Start(int _iPort)
        {
            Port = _iPort;
            Refresh(false);
            m_kListener = new TcpListener(IPAddress.Loopback, _iPort);
            m_kListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_kListener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "accept" }.Start();
            m_kTimer = new Timer(s => Tick(), null, 1000, 1000);
        }

        public void Stop()
        {
            if (m_kTimer != null) { m_kTimer.Dispose(); m_kTimer = null; }
            if (m_kListener != null) { m_kListener.Stop(); m_kListener = null; }
            lock (m_kLock)
            {
                foreach (Client kClient in m_kClients) kClient.Connection.Close();
                m_kClients.Clear();
            }
        }

        public void Dispose() { Stop(); }

        /// <summary>Adds a device that is not on this machine (a Wi-Fi adapter, say); it is announced at once.</summary>
        public ulong AddSimulatedDevice(string _sName, bool _bWireless)
        {
            lock (m_kLock)
            {
                var kSnap = new InterfaceSnapshot { Name = _sName, Wireless = _bWireless, Address = 0x0A000002 + (uint)m_uNextId, Mask = 0xFFFFFF00, Gateway = 0x0A000001, LinkMbps = _bWireless ? 300 : 1000, Signal = _bWireless ? 80 : 0 };
                Device kDevice = new Device { Id = m_uNextId++, Snapshot = kSnap, Simulated = true };
                m_kDevices[_sName] = kDevice;
                if (_bWireless) m_kAccessPoints[_sName + "-ap"] = new AccessPointState { Name = _sName + " network", Online = true, UpLimit = UpLimit, DownLimit = DownLimit };
                Broadcast(NewEvent(kDevice, 0));
                Broadcast(DeviceStats(kDevice));
                if (_bWireless) Broadcast(AccessPointList());
                return kDevice.Id;
            }
        }

        public void RemoveSimulatedDevice(string _sName)
        {
            lock (m_kLock)
            {
                Device kDevice;
                if (!m_kDevices.TryGetValue(_sName, out kDevice) || !kDevice.Simulated) return;
                m_kDevices.Remove(_sName);
                Broadcast(NewEvent(kDevice, 1));
            }
        }

        public void SetSignal(string _sName, int _iSignal)
        {
            lock (m_kLock)
            {
                Device kDevice;
                if (!m_kDevices.TryGetValue(_sName, out kDevice)) return;
                kDevice.Snapshot.Signal = _iSignal;
                Broadcast(DeviceStats(kDevice));
            }
        }

        private void AcceptLoop()
        {
            TcpListener kListener = m_kListener;
            while (true)
            {
                TcpClient kConnection;
                try { kConnection = kListener.AcceptTcpClient(); }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                Client kClient = new Client { Connection = kConnection, Stream = kConnection.GetStream() };
                lock (m_kLock)
                {
                    m_kClients.Add(kClient);
                    Send(kClient, Frame(Op.Hello, w => w.Write(Version)));
                    Send(kClient, FullState());
                }
                new Thread(() => ReadLoop(kClient)) { IsBackground = true, Name = "client" }.Start();
            }
        }

        private void ReadLoop(Client _kClient)
        {
            try
            {
                BinaryReader kReader = new BinaryReader(_kClient.Stream, Encoding.Unicode);
                while (true)
                {
                    Op eOp = (Op)kReader.ReadUInt32();
                    lock (m_kLock) Handle(eOp, kReader);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidDataException) { }
            finally
            {
                lock (m_kLock) m_kClients.Remove(_kClient);
                _kClient.Connection.Close();
            }
        }

        /// <summary>One client command; the reads happen under the lock, so the bodies arrive whole.</summary>
        private void Handle(Op _eOp, BinaryReader _kReader)
        {
            switch (_eOp)
            {
                case Op.Ping:
                case Op.RegisterBwcStats:
                case Op.UnRegisterBwcStats:
                case Op.RegisterBwcApps:
                case Op.UnRegisterBwcApps:
                    break;
                case Op.Version:
                    _kReader.ReadUInt32();
                    break;
                case Op.RegisterDeviceStat:
                case Op.UnRegisterDeviceStat:
                    _kReader.ReadInt32();
                    _kReader.ReadUInt64();
                    _kReader.ReadInt32();
                    break;
                case Op.BwcSetGlobalStats:
                    UpLimit = _kReader.ReadInt32();
                    DownLimit = _kReader.ReadInt32();
                    Enabled = _kReader.ReadInt32() != 0;
                    Broadcast(GlobalStats());
                    break;
                case Op.BwcSetAppStats:
                {
                    string sKey = _kReader.ReadString();
                    int iPriority = _kReader.ReadInt32(), iBlocked = _kReader.ReadInt32(), iUp = _kReader.ReadInt32(), iDown = _kReader.ReadInt32();
                    AppState kApp;
                    if (!m_kApps.TryGetValue(sKey, out kApp)) break;
                    kApp.Priority = iPriority;
                    kApp.Blocked = iBlocked != 0;
                    kApp.UpLimit = iUp;
                    kApp.DownLimit = iDown;
                    Broadcast(AddApp(kApp));
                    break;
                }
                case Op.ResetAppData:
                    foreach (AppState kApp in m_kApps.Values) kApp.TotalUp = kApp.TotalDown = 0;
                    Broadcast(AppList());
                    break;
                case Op.ApRemove:
                    if (m_kAccessPoints.Remove(_kReader.ReadString())) Broadcast(AccessPointList());
                    break;
                default:
                    throw new InvalidDataException("Unknown command " + _eOp);
            }
        }

        private void Tick()
        {
            try { Refresh(true); }
            catch (Exception e) { Console.Error.WriteLine(e); }
        }

        /// <summary>Reads the source again, announces what came and went, and pushes the stats.</summary>
        private void Refresh(bool _bPush)
        {
            List<InterfaceSnapshot> kInterfaces = m_kSource.Interfaces();
            List<ProcessSnapshot> kProcesses = m_kSource.Processes();
            lock (m_kLock)
            {
                var kFrames = new List<byte[]>();
                foreach (InterfaceSnapshot kSnap in kInterfaces)
                {
                    Device kDevice;
                    if (m_kDevices.TryGetValue(kSnap.Name, out kDevice)) { kDevice.Snapshot = kSnap; continue; }
                    m_kDevices[kSnap.Name] = kDevice = new Device { Id = m_uNextId++, Snapshot = kSnap };
                    if (kSnap.Wireless) m_kAccessPoints[kSnap.Name + "-ap"] = new AccessPointState { Name = kSnap.Name + " network", Online = kSnap.Address != 0, UpLimit = UpLimit, DownLimit = DownLimit };
                    kFrames.Add(NewEvent(kDevice, 0));
                }
                foreach (Device kGone in m_kDevices.Values.Where(d => !d.Simulated && !kInterfaces.Any(i => i.Name == d.Snapshot.Name)).ToList())
                {
                    m_kDevices.Remove(kGone.Snapshot.Name);
                    kFrames.Add(NewEvent(kGone, 1));
                }

                ulong uSent = (ulong)kInterfaces.Sum(i => (double)i.BytesSent), uReceived = (ulong)kInterfaces.Sum(i => (double)i.BytesReceived);
                m_iCurrentUp = m_uLastSent == 0 || uSent < m_uLastSent ? 0 : (int)Math.Min(int.MaxValue, uSent - m_uLastSent);
                m_iCurrentDown = m_uLastReceived == 0 || uReceived < m_uLastReceived ? 0 : (int)Math.Min(int.MaxValue, uReceived - m_uLastReceived);
                m_uLastSent = uSent;
                m_uLastReceived = uReceived;

                foreach (ProcessSnapshot kProcess in kProcesses)
                {
                    AppState kApp;
                    if (!m_kApps.TryGetValue(kProcess.Key, out kApp))
                    {
                        m_kApps[kProcess.Key] = kApp = new AppState { Key = kProcess.Key, Description = kProcess.Description, LastWritten = kProcess.BytesWritten, LastRead = kProcess.BytesRead };
                        kFrames.Add(AddApp(kApp));
                    }
                    else if (!kApp.Online)
                    {
                        // The program runs again: online, its counters read afresh from the new process.
                        kApp.Online = true;
                        kApp.LastWritten = kProcess.BytesWritten;
                        kApp.LastRead = kProcess.BytesRead;
                        kFrames.Add(AddApp(kApp));
                    }
                    kApp.CurrentUp = kProcess.BytesWritten < kApp.LastWritten ? 0 : (int)Math.Min(int.MaxValue, kProcess.BytesWritten - kApp.LastWritten);
                    kApp.CurrentDown = kProcess.BytesRead < kApp.LastRead ? 0 : (int)Math.Min(int.MaxValue, kProcess.BytesRead - kApp.LastRead);
                    kApp.TotalUp += (ulong)kApp.CurrentUp;
                    kApp.TotalDown += (ulong)kApp.CurrentDown;
                    kApp.LastWritten = kProcess.BytesWritten;
                    kApp.LastRead = kProcess.BytesRead;
                }
                // An app whose program no longer runs is kept and reported offline.
                var kRunning = new HashSet<string>(kProcesses.Select(p => p.Key));
                foreach (AppState kGone in m_kApps.Values.Where(a => a.Online && !kRunning.Contains(a.Key)).ToList())
                {
                    kGone.Online = false;
                    kGone.CurrentUp = kGone.CurrentDown = 0;
                    kFrames.Add(AddApp(kGone));
                }
                if (!_bPush) return;
                kFrames.Add(Periodic());
                Broadcast(Concat(kFrames));
            }
        }

        private byte[] FullState()
        {
            var kFrames = m_kDevices.Values.Select(d => NewEvent(d, 0)).ToList();
            kFrames.Add(GlobalStats());
            kFrames.Add(AppList());
            kFrames.Add(AccessPointList());
            kFrames.Add(Periodic());
            return Concat(kFrames);
        }

        /// <summary>What is repeated every second: device stats, the GLOBAL and per-app stats, the top five.</summary>
        private byte[] Periodic()
        {
            var kFrames = m_kDevices.Values.Select(DeviceStats).ToList();
            kFrames.Add(AppStats("GLOBAL", m_iCurrentUp, m_iCurrentDown, m_uLastSent, m_uLastReceived));
            kFrames.AddRange(m_kApps.Values.Select(a => AppStats(a.Key, a.CurrentUp, a.CurrentDown, a.TotalUp, a.TotalDown)));
            kFrames.Add(Top5());
            return Concat(kFrames);
        }

        private byte[] NewEvent(Device _kDevice, uint _uEvent)
        {
            return Frame(Op.NewEvent, w => { w.Write(_uEvent); w.Write(_kDevice.Id); w.Write(_kDevice.Snapshot.Wireless ? 1u : 0u); w.Write(_kDevice.Snapshot.Name); });
        }

        private byte[] DeviceStats(Device _kDevice)
        {
            InterfaceSnapshot k = _kDevice.Snapshot;
            var kFrames = new List<byte[]>
            {
                StatFrame(_kDevice.Id, Stat.AddressIPV4, w => w.Write(k.Address)),
                StatFrame(_kDevice.Id, Stat.MaskIPV4, w => w.Write(k.Mask)),
                StatFrame(_kDevice.Id, Stat.GatewayIPV4, w => w.Write(k.Gateway)),
                StatFrame(_kDevice.Id, Stat.LinkTx, w => w.Write(k.LinkMbps)),
                StatFrame(_kDevice.Id, Stat.LinkRx, w => w.Write(k.LinkMbps)),
            };
            if (k.Wireless) kFrames.Add(StatFrame(_kDevice.Id, Stat.SignalStrength, w => w.Write(k.Signal)));
            return Concat(kFrames);
        }

        private static byte[] StatFrame(ulong _uId, Stat _eStat, Action<BinaryWriter> _kValue)
        {
            return Frame(Op.DeviceStat, w => { w.Write(_uId); w.Write((int)_eStat); _kValue(w); });
        }

        private byte[] GlobalStats()
        {
            return Frame(Op.BwcStats, w => { w.Write(UpLimit); w.Write(DownLimit); w.Write(Enabled ? 1 : 0); });
        }

        private byte[] AppList()
        {
            var kFrames = new List<byte[]> { Frame(Op.BwcAppList, w => { }) };
            kFrames.AddRange(m_kApps.Values.Select(AddApp));
            return Concat(kFrames);
        }

        private static byte[] AddApp(AppState _kApp)
        {
            return Frame(Op.BwcAddApp, w =>
            {
                w.Write(_kApp.Key); w.Write(_kApp.Description); w.Write(0u);
                w.Write(_kApp.UpLimit); w.Write(_kApp.DownLimit); w.Write(_kApp.Priority);
                w.Write(0); w.Write(_kApp.Online ? 1 : 0); w.Write(_kApp.Blocked ? 1 : 0);
            });
        }

        private static byte[] AppStats(string _sKey, int _iUp, int _iDown, ulong _uTotalUp, ulong _uTotalDown)
        {
            return Frame(Op.BwcAppStats, w => { w.Write(_sKey); w.Write(_iUp); w.Write(_iDown); w.Write(_uTotalUp); w.Write(_uTotalDown); });
        }

        /// <summary>Always five entries; an empty key fills the places no application takes.</summary>
        private byte[] Top5()
        {
            List<AppState> kTop = m_kApps.Values.OrderByDescending(a => a.TotalUp + a.TotalDown).ThenBy(a => a.Key, StringComparer.Ordinal).Take(5).ToList();
            return Frame(Op.Top5Apps, w =>
            {
                for (int i = 0; i < 5; i++)
                {
                    w.Write(i < kTop.Count ? kTop[i].Key : "");
                    w.Write(i < kTop.Count ? kTop[i].TotalUp + kTop[i].TotalDown : 0UL);
                }
            });
        }

        private byte[] AccessPointList()
        {
            var kFrames = new List<byte[]> { Frame(Op.ApClearList, w => { }) };
            foreach (KeyValuePair<string, AccessPointState> kAp in m_kAccessPoints)
            {
                kFrames.Add(Frame(Op.ApAdd, w => { w.Write(kAp.Key); w.Write(kAp.Value.Name); w.Write((byte)(kAp.Value.Online ? 1 : 0)); w.Write(kAp.Value.UpLimit); w.Write(kAp.Value.DownLimit); }));
            }
            return Concat(kFrames);
        }

        /// <summary>[Int32 length][Int32 opcode][body], as the client reads a frame.</summary>
        public static byte[] Frame(Op _eOp, Action<BinaryWriter> _kBody)
        {
            MemoryStream kBody = new MemoryStream();
            using (BinaryWriter kWriter = new BinaryWriter(kBody, Encoding.Unicode, true)) _kBody(kWriter);
            MemoryStream kFrame = new MemoryStream();
            using (BinaryWriter kWriter = new BinaryWriter(kFrame, Encoding.Unicode))
            {
                kWriter.Write((int)kBody.Length + 4);
                kWriter.Write((int)_eOp);
                kWriter.Write(kBody.ToArray());
            }
            return kFrame.ToArray();
        }

        private static byte[] Concat(IEnumerable<byte[]> _kFrames)
        {
            return _kFrames.SelectMany(f => f).ToArray();
        }

        private void Broadcast(byte[] _kData)
        {
            foreach (Client kClient in m_kClients.ToList()) Send(kClient, _kData);
        }

        private void Send(Client _kClient, byte[] _kData)
        {
            try { _kClient.Stream.Write(_kData, 0, _kData.Length); }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { _kClient.Connection.Close(); }
        }
    }
}
