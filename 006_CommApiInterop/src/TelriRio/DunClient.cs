/*
 * Wraps the native DUN functions: the constructor initializes them for one Bluetooth address and
 * registers a callback that relays connection changes to OnDunEvent, while DunConnect and
 * DunDisConnect forward directly. Dispose, also called from the finalizer, unregisters the
 * callback and uninitializes just once.
 */
using System;

namespace CommApiInterop.TelriRio
{
    public sealed class DunClient : IDisposable
    {
        /// <summary>
        /// Held so the registered delegate stays reachable while native code may call it.
        /// </summary>
        private SafeNativeMethods.NotificationDunDelegate _action;
        public event OnDunEventDelegate OnDunEvent;

        public DunClient(Win32.BLUETOOTH_ADDRESS addr)
        {
            SafeNativeMethods.DunInitialize(addr);
            _action = this.OnDunAgentEvent;
            SafeNativeMethods.DunRegisterNotification(_action);
        }

        ~DunClient()
        {
            Dispose();
        }

        private void OnDunAgentEvent(bool bConnected)
        {
            if (OnDunEvent != null)
            {
                OnDunEvent(bConnected);
            }
        }

        public void DunConnect()
        {
            SafeNativeMethods.DunConnect();
        }

        public void DunDisConnect()
        {
            SafeNativeMethods.DunDisConnect();
        }

        private bool _dispose;
        public void Dispose()
        {
            if (!_dispose)
            {
                SafeNativeMethods.DunRegisterNotification(null);
                SafeNativeMethods.DunUninitialize();

                _dispose = true;
            }
        }
    }
}
