/*
 * Shows the Windows Bluetooth device-selection dialog and turns the first chosen device into a
 * BluetoothDeviceInfo. Show copies the device array allocated by the native API into managed
 * structures, then asks for the device's installed services. It releases the native selection in a
 * finally block. DeviceInfo is reset on every call, so it is null whenever Show returns false.
 */
using System;
using System.Runtime.InteropServices;

namespace CommApiInterop
{
    public class SelectBluetoothDeviceDialog
    {
        private IntPtr _hWndParent;

        public SelectBluetoothDeviceDialog(IntPtr hWndParent)
        {
            _hWndParent = hWndParent;
        }

        public BluetoothDeviceInfo DeviceInfo { get; private set; }

        /// <summary>
        /// Returns true only when the dialog succeeded and at least one device came back;
        /// DeviceInfo is set only in that case.
        /// </summary>
        public bool Show()
        {
            DeviceInfo = null;
            Win32.BLUETOOTH_SELECT_DEVICE_PARAMS bsdp = new Win32.BLUETOOTH_SELECT_DEVICE_PARAMS();
            // The Win32 API requires dwSize to hold the structure size before the call.
            bsdp.dwSize = CommApi.GetSizeOf<Win32.BLUETOOTH_SELECT_DEVICE_PARAMS>();
            bsdp.hwndParent = _hWndParent;
            bsdp.fShowUnknown = true;
            bsdp.fShowAuthenticated = true;
            bsdp.fShowRemembered = true;

            try
            {
                bool selected = Win32.BluetoothSelectDevices(ref bsdp);
                selected = selected && bsdp.cNumDevices > 0;
                if (selected)
                {
                    uint num = bsdp.cNumDevices;
                    IntPtr devicePtr = bsdp.pDevices;
                    // pDevices points to a contiguous native array, so each element is read at
                    // pDevices + i * size; for example, with three devices the reads happen at
                    // offsets 0, size and 2 * size.
                    int offset = Marshal.SizeOf(typeof(Win32.BLUETOOTH_DEVICE_INFO));
                    Win32.BLUETOOTH_DEVICE_INFO[] infos = new Win32.BLUETOOTH_DEVICE_INFO[num];

                    for (int i = 0; i < num; i++)
                    {
                        infos[i] = (Win32.BLUETOOTH_DEVICE_INFO)Marshal.PtrToStructure(devicePtr, typeof(Win32.BLUETOOTH_DEVICE_INFO));
                        devicePtr += offset;
                    }

                    // Only the first selection is used; a true result with no device counts as
                    // no choice.
                    Win32.BLUETOOTH_DEVICE_INFO info = infos[0];
                    // info is passed by ref to the service lookup; IntPtr.Zero is given as the
                    // first argument.
                    int[] services = CommApi.BluetoothEnumerateInstalledServices(IntPtr.Zero, ref info);

                    DeviceInfo = new BluetoothDeviceInfo(
                        info.Address.rgBytes,
                        info.szName,
                        info.ulClassofDevice,
                        services
                        );

                }

                return selected;
            }
            finally
            {
                // This runs on success, cancel and exception alike; the managed copies in infos
                // and DeviceInfo do not depend on the freed native buffer.
                Win32.BluetoothSelectDevicesFree(ref bsdp);
            }
        }
    }
}
