using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace CommApiInterop
{
    /// <summary>
    /// The program's entry to the Bluetooth stack: address conversions, marshalling helpers, the
    /// device queries over the Windows Bluetooth functions, the service ids and the request and
    /// event channel to the stack's service.
    /// </summary>
    public static partial class CommApi
    {
        public static readonly Guid PbapServiceId = new Guid("5D1B7E31-6A44-4C59-9C3E-2B1E5A7C0001");
        public static readonly Guid BipServiceId = new Guid("5D1B7E31-6A44-4C59-9C3E-2B1E5A7C0002");
        public static readonly Guid SppServiceId = new Guid("5D1B7E31-6A44-4C59-9C3E-2B1E5A7C0003");
        public static readonly Guid SapServiceId = new Guid("5D1B7E31-6A44-4C59-9C3E-2B1E5A7C0004");
        public static readonly Guid OppServiceId = new Guid("5D1B7E31-6A44-4C59-9C3E-2B1E5A7C0005");

        /// <summary>The port of the stack's service that Dispatcher talks to.</summary>
        public const int DispatcherPort = 6545;

        private static readonly string[] BipTypes = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };
        private static ICommApiDispatcher _dispatcher;

        #region marshalling

        public static uint GetSizeOf<T>() where T : struct
        {
            return (uint)Marshal.SizeOf(typeof(T));
        }

        public static T ToStructure<T>(IntPtr data) where T : struct
        {
            if (data == IntPtr.Zero)
                throw new ArgumentNullException("data");
            return (T)Marshal.PtrToStructure(data, typeof(T));
        }

        public static T ToStructure<T>(IntPtr data, uint size) where T : struct
        {
            if (size < GetSizeOf<T>())
                throw new ArgumentException("The data is shorter than " + typeof(T).Name + ".", "size");
            return ToStructure<T>(data);
        }

        #endregion

        #region addresses

        /// <summary>The 8-byte Windows form (the six bytes in reverse, then two zeros) of a plain address.</summary>
        public static byte[] ToRaw8BloothAddress(byte[] plain6)
        {
            if (plain6 == null)
                throw new ArgumentNullException("plain6");
            if (plain6.Length != 6)
                throw new ArgumentException("Invalid plain 6 bluetooth address.", "plain6");
            byte[] raw8 = new byte[8];
            for (int i = 0; i < 6; i++)
                raw8[i] = plain6[5 - i];
            return raw8;
        }

        /// <summary>The 8-byte form of "aa:bb:cc:dd:ee:ff".</summary>
        public static byte[] ToRaw8BloothAddress(string address)
        {
            if (address == null)
                throw new ArgumentNullException("address");
            string[] parts = address.Split(':', '-');
            if (parts.Length != 6)
                throw new ArgumentException("Invalid bluetooth address: " + address, "address");
            byte[] plain6 = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                if (!byte.TryParse(parts[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out plain6[i]))
                    throw new ArgumentException("Invalid bluetooth address: " + address, "address");
            }
            return ToRaw8BloothAddress(plain6);
        }

        public static byte[] ToPlain6BluetoothAddress(byte[] raw8)
        {
            if (raw8 == null)
                throw new ArgumentNullException("raw8");
            if (raw8.Length < 6)
                throw new ArgumentException("Invalid raw 8 bluetooth address.", "raw8");
            byte[] plain6 = new byte[6];
            for (int i = 0; i < 6; i++)
                plain6[i] = raw8[5 - i];
            return plain6;
        }

        /// <summary>"aa:bb:cc:dd:ee:ff" from the 8-byte form.</summary>
        public static string ToBloothAddress(byte[] raw8)
        {
            byte[] plain6 = ToPlain6BluetoothAddress(raw8);
            return string.Join(":", Array.ConvertAll(plain6, b => b.ToString("x2")));
        }

        #endregion

        public static bool IsBipTypeFile(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            return Array.IndexOf(BipTypes, Path.GetExtension(path).ToLowerInvariant()) >= 0;
        }

        #region device queries

        public static BluetoothDeviceInfo GetBluetoothDeviceInfo(string address)
        {
            return GetBluetoothDeviceInfo(ToRaw8BloothAddress(address));
        }

        /// <summary>The paired device with this address; InvalidOperationException when the adapter does not know it.</summary>
        public static BluetoothDeviceInfo GetBluetoothDeviceInfo(byte[] raw8)
        {
            Win32.BLUETOOTH_DEVICE_INFO info = NewDeviceInfo();
            info.Address.rgBytes = ToRaw8BloothAddress(ToPlain6BluetoothAddress(raw8));
            if (Win32.BluetoothGetDeviceInfo(IntPtr.Zero, ref info) != 0)
                throw new InvalidOperationException("The adapter does not know the device " + ToBloothAddress(raw8) + ".");
            return ToDeviceInfo(ref info);
        }

        /// <summary>The UUID16 of each service the device offers.</summary>
        public static int[] BluetoothEnumerateInstalledServices(IntPtr hRadio, ref Win32.BLUETOOTH_DEVICE_INFO info)
        {
            uint count = 0;
            Win32.BluetoothEnumerateInstalledServices(hRadio, ref info, ref count, null);
            Guid[] services = new Guid[count];
            if (count > 0 && Win32.BluetoothEnumerateInstalledServices(hRadio, ref info, ref count, services) != 0)
                return new int[0];
            return Array.ConvertAll(services, g => (int)(BitConverter.ToUInt32(g.ToByteArray(), 0) & 0xFFFF));
        }

        public static bool IsBluetoothDeviceExist()
        {
            Win32.BLUETOOTH_FIND_RADIO_PARAMS p = new Win32.BLUETOOTH_FIND_RADIO_PARAMS { dwSize = GetSizeOf<Win32.BLUETOOTH_FIND_RADIO_PARAMS>() };
            IntPtr radio;
            IntPtr find = Win32.BluetoothFindFirstRadio(ref p, out radio);
            if (find == IntPtr.Zero)
                return false;
            Win32.CloseHandle(radio);
            Win32.BluetoothFindRadioClose(find);
            return true;
        }

        /// <summary>The known devices that offer one of the services (all of them for an empty list).</summary>
        public static IList<BluetoothDeviceInfo> SearchBluetoothDevice(int[] uuid16s)
        {
            List<BluetoothDeviceInfo> result = new List<BluetoothDeviceInfo>();
            Win32.BLUETOOTH_DEVICE_SEARCH_PARAMS search = new Win32.BLUETOOTH_DEVICE_SEARCH_PARAMS
            {
                dwSize = GetSizeOf<Win32.BLUETOOTH_DEVICE_SEARCH_PARAMS>(),
                fReturnAuthenticated = true,
                fReturnRemembered = true,
                fReturnConnected = true,
            };
            Win32.BLUETOOTH_DEVICE_INFO info = NewDeviceInfo();
            IntPtr find = Win32.BluetoothFindFirstDevice(ref search, ref info);
            if (find == IntPtr.Zero)
                return result;
            try
            {
                do
                {
                    BluetoothDeviceInfo device = ToDeviceInfo(ref info);
                    if (uuid16s == null || uuid16s.Length == 0 || Array.Exists(uuid16s, device.IsServiceSupported))
                        result.Add(device);
                    info = NewDeviceInfo();
                }
                while (Win32.BluetoothFindNextDevice(find, ref info));
            }
            finally
            {
                Win32.BluetoothFindDeviceClose(find);
            }
            return result;
        }

        public static bool SelectBluetoothDevice(ref Win32.BLUETOOTH_ADDRESS address)
        {
            Win32.BLUETOOTH_DEVICE_INFO info = NewDeviceInfo();
            if (!SelectBluetoothDevice(ref info))
                return false;
            address = info.Address;
            return true;
        }

        /// <summary>Shows the Windows device picker; false when no device was chosen.</summary>
        public static bool SelectBluetoothDevice(ref Win32.BLUETOOTH_DEVICE_INFO info)
        {
            Win32.BLUETOOTH_SELECT_DEVICE_PARAMS p = new Win32.BLUETOOTH_SELECT_DEVICE_PARAMS
            {
                dwSize = GetSizeOf<Win32.BLUETOOTH_SELECT_DEVICE_PARAMS>(),
                fShowUnknown = true,
                fShowAuthenticated = true,
                fShowRemembered = true,
            };
            try
            {
                if (!Win32.BluetoothSelectDevices(ref p) || p.cNumDevices == 0)
                    return false;
                info = (Win32.BLUETOOTH_DEVICE_INFO)Marshal.PtrToStructure(p.pDevices, typeof(Win32.BLUETOOTH_DEVICE_INFO));
                return true;
            }
            finally
            {
                Win32.BluetoothSelectDevicesFree(ref p);
            }
        }

        private static Win32.BLUETOOTH_DEVICE_INFO NewDeviceInfo()
        {
            return new Win32.BLUETOOTH_DEVICE_INFO { dwSize = GetSizeOf<Win32.BLUETOOTH_DEVICE_INFO>(), Address = new Win32.BLUETOOTH_ADDRESS { rgBytes = new byte[8] } };
        }

        private static BluetoothDeviceInfo ToDeviceInfo(ref Win32.BLUETOOTH_DEVICE_INFO info)
        {
            return new BluetoothDeviceInfo(info.Address.rgBytes, info.szName, info.ulClassofDevice, BluetoothEnumerateInstalledServices(IntPtr.Zero, ref info));
        }

        #endregion

        /// <summary>The request and event channel to the stack's service, made on first use.</summary>
        public static ICommApiDispatcher Dispatcher
        {
            get
            {
                if (_dispatcher == null)
                    _dispatcher = new CommApiDispatcher(DispatcherPort);
                return _dispatcher;
            }
        }
    }
}
