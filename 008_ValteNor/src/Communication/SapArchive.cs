/*
 * Ties a Bluetooth device address to one store file path, and lets callers check whether that file
 * exists and delete it. GetDefaultArchive builds the path as SIMStore.txt inside the device's
 * archive folder. The constructor accepts any path, including null; with a null path IsExsit is
 * false and Clear does nothing.
 */
using System.IO;

namespace ValteNor.Communication
{
    public class SapArchive
    {
        private string _store;
        public static SapArchive GetDefaultArchive(byte[] raw8BluetoothAddress)
        {
            string folder = Folders.GetArchiveFolderForBluetooth(raw8BluetoothAddress);
            string store = Path.Combine(folder, "SIMStore.txt");
            return new SapArchive(raw8BluetoothAddress, store);
        }

        public SapArchive(byte[] raw8BluetoothAddress, string store)
        {
            Raw8BlueToothAddress = raw8BluetoothAddress;
            _store = store;
        }

        public byte[] Raw8BlueToothAddress
        {
            get;
            private set;
        }


        public string Store
        {
            get
            {
                return _store;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the store is exsit.
        /// </summary>
        /// <value><c>true</c> if contacts file exsit; otherwise, <c>false</c>.</value>
        public bool IsExsit
        {
            get
            {
                return _store != null && File.Exists(_store);
            }
        }

        /// <summary>
        /// Returns true only when the store file existed and was deleted. Returns false when the
        /// path is null or no file is there.
        /// </summary>
        public bool Clear()
        {
            if (IsExsit)
            {
                File.Delete(_store);
                return true;
            }
            return false;
        }
    }
}
