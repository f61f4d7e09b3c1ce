using System;
using CommApiInterop;
using Unity;

namespace Win7UI.Infrastructure
{
    /// <summary>
    /// What the window knows of the device it serves and of the local adapter, set once at start
    /// from the device address the launcher passes.
    /// </summary>
    public sealed class ApplicationInfo
    {
        public enum InitializeStatus
        {
            NotInitialized,
            LocalAdapterNotFound,
            DeviceNotFound,
            InitializeSuccessful,
        }

        private static readonly ApplicationInfo _instance = new ApplicationInfo();

        public static ApplicationInfo Instance
        {
            get { return _instance; }
        }

        public InitializeStatus Status { get; private set; }

        /// <summary>The device this window serves, in text order.</summary>
        public CommApi.BD_ADDR Address { get; private set; }

        public BluetoothDeviceInfo DeviceInfo { get; private set; }

        /// <summary>The local adapter.</summary>
        public BluetoothDeviceInfo g_LocalDevice { get; private set; }

        /// <summary>The shell's title: the device name and its address, as "name(aa:bb:cc:dd:ee:ff)".</summary>
        public string Title { get; private set; }

        public IUnityContainer Container { get; set; }

        /// <summary>Looks up the local adapter and the device; Status tells what was found.</summary>
        public void Initialize(CommApi.BD_ADDR address)
        {
            Address = address;
            DeviceInfo = null;
            Title = null;
            g_LocalDevice = FindLocalAdapter();
            if (g_LocalDevice == null)
            {
                Status = InitializeStatus.LocalAdapterNotFound;
                return;
            }
            byte[] raw8 = CommApi.ToRaw8BloothAddress(address.addr);
            try
            {
                DeviceInfo = CommApi.GetBluetoothDeviceInfo(raw8);
            }
            catch (InvalidOperationException)
            {
                Status = InitializeStatus.DeviceNotFound;
                return;
            }
            Title = DeviceInfo.Name + "(" + CommApi.ToBloothAddress(raw8) + ")";
            Status = InitializeStatus.InitializeSuccessful;
        }

        private static BluetoothDeviceInfo FindLocalAdapter()
        {
            Win32.BLUETOOTH_FIND_RADIO_PARAMS p = new Win32.BLUETOOTH_FIND_RADIO_PARAMS { dwSize = CommApi.GetSizeOf<Win32.BLUETOOTH_FIND_RADIO_PARAMS>() };
            IntPtr radio;
            IntPtr find = Win32.BluetoothFindFirstRadio(ref p, out radio);
            if (find == IntPtr.Zero)
                return null;
            try
            {
                Win32.BLUETOOTH_RADIO_INFO info = new Win32.BLUETOOTH_RADIO_INFO { dwSize = CommApi.GetSizeOf<Win32.BLUETOOTH_RADIO_INFO>(), address = new Win32.BLUETOOTH_ADDRESS { rgBytes = new byte[8] } };
                if (Win32.BluetoothGetRadioInfo(radio, ref info) != 0)
                    return null;
                return new BluetoothDeviceInfo(info.address.rgBytes, info.szName, info.ulClassofDevice, new int[0]);
            }
            finally
            {
                Win32.CloseHandle(radio);
                Win32.BluetoothFindRadioClose(find);
            }
        }
    }
}
