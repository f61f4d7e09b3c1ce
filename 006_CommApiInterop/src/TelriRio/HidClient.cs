/*
 * Initializes the native HID layer, registers a callback that relays each event's type, data
 * pointer and length to OnHidEvent, and maps numeric command codes to native calls on a given
 * address. Dispose, also run by the finalizer, unregisters the callback before uninitializing, and
 * does so just once.
 */
using System;

namespace CommApiInterop.TelriRio
{
    public sealed class HidClient : IDisposable
    {
        private SafeNativeMethods.HidNotifyAction _action;

        public event OnHidEventDelegate OnHidEvent;

        public HidClient()
        {
            SafeNativeMethods.Hid_Initialize();
            _action = OnHidAgentEvent;
            SafeNativeMethods.Hid_RegisterEventCallback(_action);
        }
        ~HidClient()
        {
            Dispose();
        }
        public void SendHidCommand(int cmd, Win32.BLUETOOTH_ADDRESS addr)
        {
            // Codes not listed here are ignored, and the native results are not returned, so the
            // caller gets no status from this method.
            switch (cmd)
            {
                case 1: //Bonding Command
                    {
                        SafeNativeMethods.Hid_Connect(addr);
                        break;
                    }
                case 2: //UnBonding Command
                    {
                        SafeNativeMethods.Hid_Disconnect(addr);
                        break;
                    }
                case 2010: //Switch to remote Command
                    {
                        SafeNativeMethods.Hid_SetSwitchToRemote(addr);
                        break;
                    }
                case 2009: //Switch to local Command
                    {
                        SafeNativeMethods.Hid_SetSwitchToLocal(addr);
                        break;
                    }
                case 2008: //Get switch status Command
                    {
                        SafeNativeMethods.Hid_GetSwitchStatus(addr);
                        break;
                    }
                case 2001:
                    {
                        SafeNativeMethods.Hid_GetStatus(addr);
                        break;
                    }
            }
        }

        private void OnHidAgentEvent(uint eventType, IntPtr data, uint dataLen)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot lead to invoking null.
            var handler = OnHidEvent;
            if (handler != null)
            {
                handler(eventType, data, dataLen);
            }
        }

        private bool _dispose;
        public void Dispose()
        {
            if (!_dispose)
            {
                SafeNativeMethods.Hid_RegisterEventCallback(null);
                SafeNativeMethods.Hid_Uninitialize();

                _dispose = true;
            }
        }
    }
}
