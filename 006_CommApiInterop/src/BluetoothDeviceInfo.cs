namespace CommApiInterop
{
	using System;

	/// <summary>
	/// Contains the information about a Bluetooth device.
	/// </summary>
	public class BluetoothDeviceInfo
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="BluetoothDeviceInfo" /> class.
        /// </summary>
        /// <param name="raw8BluetoothAddress">raw8 bluetooth address.</param>
        public BluetoothDeviceInfo(byte[] raw8BluetoothAddress, string name, uint deviceClass, int[] services)
        {
            Raw8Address = raw8BluetoothAddress;
            Name = name;
            DeviceClass = deviceClass;
            // Services is stored without a null check; IsServiceSupported throws
            // ArgumentNullException when it is null.
            Services = services;
        }

        /// <summary>
        /// Gets the raw 8 bluetooth address.
        /// </summary>
        public byte[] Raw8Address { get; private set; }

        public string Name { get; private set; }

        public uint DeviceClass { get; private set; }

        public int[] Services { get; private set; }

        public bool IsServiceSupported(int uuId16)
        {
            // Only a UUID that is listed in Services counts, 0 included.
            return Array.IndexOf<int>(Services, uuId16) >= 0;
        }
    }
}
