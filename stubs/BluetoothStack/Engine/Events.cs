// Part of the stand-in for the Bluetooth stack's native side: the agents that only raise events
// (HID, low energy, the signal icon, the application server) and the bridge that hands the device
// list to the native stand-in of the Windows Bluetooth device functions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace BluetoothStack
{
    public static class HidAgent
    {
        public const int StatusConnected = 2005, StatusDisconnected = 2006, ModeRemote = 2011, ModeLocal = 2012;

        private static Action<uint, int, byte[]> _notify;

        /// <summary>The callback gets the event type, the HID event and the device's plain address.</summary>
        public static void Register(Action<uint, int, byte[]> notify) { _notify = notify; }

        public static void Connect(byte[] raw8) { Change(raw8, d => d.HidConnected = true, d => StatusConnected); }
        public static void Disconnect(byte[] raw8) { Change(raw8, d => d.HidConnected = false, d => StatusDisconnected); }
        public static void SetRemote(byte[] raw8) { Change(raw8, d => d.HidRemoteMode = true, d => ModeRemote); }
        public static void SetLocal(byte[] raw8) { Change(raw8, d => d.HidRemoteMode = false, d => ModeLocal); }
        public static void GetSwitchStatus(byte[] raw8) { Change(raw8, d => { }, d => d.HidRemoteMode ? ModeRemote : ModeLocal); }
        public static void GetStatus(byte[] raw8) { Change(raw8, d => { }, d => d.HidConnected ? StatusConnected : StatusDisconnected); }

        private static void Change(byte[] raw8, Action<RemoteDevice> change, Func<RemoteDevice, int> result)
        {
            RemoteDevice device = Stack.FindRaw8(raw8);
            if (device == null || !device.Offers(RemoteDevice.Hid)) return;
            lock (Stack.Lock) change(device);
            int hidEvent = result(device);
            Stack.Run(() => _notify?.Invoke((uint)hidEvent, hidEvent, device.Address));
        }
    }

    public static class LeAgent
    {
        public const int Ok = 0, Failed = 1;

        private class Settings
        {
            public bool FindMe, Proximity, Unlock;
            public uint FindMeLevel = 1, ProximityRange = 2, ProximityLevel = 1;
        }

        private static readonly Dictionary<RemoteDevice, Settings> _settings = new Dictionary<RemoteDevice, Settings>();
        private static Action<byte[]> _notify;

        public static void Register(Action<byte[]> notify) { _notify = notify; }

        /// <summary>
        /// Runs a command on the device's settings; Failed when the device is unknown, has no low
        /// energy profile or a switch is off.
        /// </summary>
        public static int Command(byte[] raw8, Func<LeSettings, bool> command)
        {
            RemoteDevice device = Stack.FindRaw8(raw8);
            if (device == null || RemoteProfiles(device).Length == 0) return Failed;
            Settings s;
            lock (_settings)
            {
                if (!_settings.TryGetValue(device, out s)) _settings[device] = s = new Settings();
            }
            return command(new LeSettings(s)) ? Ok : Failed;
        }

        /// <summary>The device sends a low-energy event: its code, the device's plain address, two pad bytes.</summary>
        public static void Alert(RemoteDevice device, int code)
        {
            byte[] record = BitConverter.GetBytes(code).Concat(device.Address).Concat(new byte[2]).ToArray();
            Stack.Run(() => _notify?.Invoke(record));
        }

        /// <summary>The low-energy profiles the local adapter offers: find me (6146) and proximity (6147).</summary>
        public static uint[] Profiles = { RemoteDevice.FindMe, RemoteDevice.Proximity };

        /// <summary>The low-energy profiles among the device's services.</summary>
        public static uint[] RemoteProfiles(RemoteDevice device)
        {
            lock (Stack.Lock) return device.Services.Where(s => s == RemoteDevice.FindMe || s == RemoteDevice.Proximity || s == RemoteDevice.Time).Select(s => (uint)s).ToArray();
        }

        /// <summary>The settings one command may read and change.</summary>
        public class LeSettings
        {
            private readonly Settings _s;
            internal LeSettings(object s) { _s = (Settings)s; }
            public bool FindMe { get { return _s.FindMe; } set { _s.FindMe = value; } }
            public bool Proximity { get { return _s.Proximity; } set { _s.Proximity = value; } }
            public bool Unlock { get { return _s.Unlock; } set { _s.Unlock = value; } }
            public uint FindMeLevel { get { return _s.FindMeLevel; } set { _s.FindMeLevel = value; } }
            public uint ProximityRange { get { return _s.ProximityRange; } set { _s.ProximityRange = value; } }
            public uint ProximityLevel { get { return _s.ProximityLevel; } set { _s.ProximityLevel = value; } }
        }
    }

    public static class IconAgent
    {
        private static Action<int, int> _notify;
        private static byte[] _watched;

        public static void Initialize(byte[] raw8) { _watched = raw8; }
        public static void Register(Action<int, int> notify) { _notify = notify; }
        public static void Uninitialize() { _watched = null; _notify = null; }

        /// <summary>The watched device reports its link quality (center index) and signal (RSSI index).</summary>
        public static void SetSignal(RemoteDevice device, int centerIndex, int rssIndex)
        {
            if (_watched == null || Stack.FindRaw8(_watched) != device) return;
            Stack.Run(() => _notify?.Invoke(centerIndex, rssIndex));
        }
    }

    /// <summary>The application server: adapter, radio and device changes, and the tray notices.</summary>
    public static class AppSvrAgent
    {
        public const int Notify = 0, LoadedModules = 1, DeviceUnavailable = 2, DeviceEnabled = 3, DeviceDisabled = 4,
            RemoveDevice = 5, AddDevice = 6, RadioOn = 7, RadioOff = 8;

        private static readonly Action<byte[]>[] _handlers = new Action<byte[]>[9];
        private static Action<int, uint, byte[], string, string> _notify;

        public static void Register(int kind, Action<byte[]> handler) { _handlers[kind] = handler; }

        /// <summary>The tray notice handler: notify id, service UUID, remote address, file name and path.</summary>
        public static void RegisterNotify(Action<int, uint, byte[], string, string> handler) { _notify = handler; }

        public static void Raise(int kind, byte[] data)
        {
            Action<byte[]> handler = _handlers[kind];
            if (handler != null) Stack.Run(() => handler(data));
        }

        /// <summary>A tray notice: 0 asks permission, 1 says connected, 2 says complete, 3 says undiscoverable.</summary>
        public static void RaiseNotify(int notifyId, uint uuid, RemoteDevice device, string fileName, string pathName)
        {
            var handler = _notify;
            if (handler != null) Stack.Run(() => handler(notifyId, uuid, device?.Address ?? new byte[6], fileName ?? "", pathName ?? ""));
        }
    }

    /// <summary>
    /// Hands the device list to the native stand-in of the Windows Bluetooth device functions
    /// (libbthprops), which answers the device queries from it. Without that library the list
    /// stays here.
    /// </summary>
    internal static class DeviceTable
    {
        [DllImport("bthprops.cpl", CharSet = CharSet.Unicode)]
        private static extern void StandIn_SetRadio(byte[] plain6, string name, bool on);

        [DllImport("bthprops.cpl", CharSet = CharSet.Unicode)]
        private static extern void StandIn_ClearDevices();

        [DllImport("bthprops.cpl", CharSet = CharSet.Unicode)]
        private static extern void StandIn_AddDevice(byte[] plain6, string name, uint classOfDevice, bool connected, int[] services, int serviceCount);

        internal static void Publish()
        {
            try
            {
                StandIn_SetRadio(Stack.LocalAddress, Stack.LocalName, Stack.RadioOn);
                StandIn_ClearDevices();
                foreach (RemoteDevice d in Stack.Devices)
                    StandIn_AddDevice(d.Address, d.Name, d.ClassOfDevice, d.Connected, d.Services.ToArray(), d.Services.Count);
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        }
    }
}
