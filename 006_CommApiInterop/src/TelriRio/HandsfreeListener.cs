/*
 * Watches native phone-call notifications and raises Open when a device whose major class is 0x02
 * rings or asks to open a window. The constructor captures the current SynchronizationContext,
 * initializes the native library and registers a callback. Each native call is converted to
 * HfPhoneInfo and posted back to that context, where the class filter and the event switch run.
 * Dispose, or the finalizer, deregisters the callback by its id and then uninitializes.
 */
using System;
using System.Threading;

namespace CommApiInterop.TelriRio
{
    public class HandsfreeListener : IDisposable
    {
        /// <summary>
        /// Held in a field so the delegate stays reachable while native code keeps its callback
        /// pointer.
        /// </summary>
        private readonly SafeNativeMethods.PhoneCallNotifyAction _action;
        private readonly Guid _actionId;
        private bool _disposed;

        private SynchronizationContext SynchronizationContext { get; set; }

        public HandsfreeListener()
        {
            // Captured on the creating thread so later native callbacks can be handed back to that
            // thread's context.
            this.SynchronizationContext = SynchronizationContext.Current;

            // Initialize
            SafeNativeMethods.CA_Initialize();

            // Register phone call callback
            _action = new SafeNativeMethods.PhoneCallNotifyAction(OnRemotePhoneCallNotify);
            _actionId = SafeNativeMethods.CA_RegisterPhoneCallCallback(_action);
        }

        ~HandsfreeListener()
        {
            Dispose(false);
        }

        public event HandsfreeOpenEventHandler Open;

        private void RaiseHandsfreeOpen(byte[] raw8BluetoothAddress)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot leave
            // a null delegate to invoke.
            HandsfreeOpenEventHandler handler = this.Open;
            if (handler != null)
            {
                // Subscriber exceptions are swallowed and never reach the posted work; a throwing
                // handler also skips any handlers after it in the invocation list.
                try
                {
                    handler(this, new HandsfreeOpenEventArgs(raw8BluetoothAddress));
                }
                catch (Exception)
                { }
            }
        }

        private bool OnRemotePhoneCallNotify(IntPtr data, uint dataSize)
        {
            SafeNativeMethods.HfPhoneInfo info = CommApi.ToStructure<SafeNativeMethods.HfPhoneInfo>(data, dataSize);
            Logging.Info("OnRemotePhoneCallNotify({0})", info);
            SynchronizationContextExtension.PostAndExecuteSecure(this.SynchronizationContext, state =>
            {
                this.OnPhoneCallNotify((SafeNativeMethods.HfPhoneInfo)state);
            }, info);

            // Tell TELDETRA handsfree process, we have't handled it.
            // These will make to show the default handsfree activity dialog.
            return false;
        }

        /// <summary>
        /// Keeps bits 8 to 12 of the class value. For 0x000204: 0x0204 &amp; 0x1f00 is 0x0200, and
        /// shifting right by 8 gives 0x02, which passes the check in OnPhoneCallNotify.
        /// </summary>
        private static uint GET_COD_MAJOR(uint code)
        {
            return (code & 0x1f00) >> 8;
        }

        private void OnPhoneCallNotify(SafeNativeMethods.HfPhoneInfo info)
        {
            Logging.Info("OnPhoneCallNotify({0})", info);
            // Only cares about handsfree device 
            BluetoothDeviceInfo deviceInfo = CommApi.GetBluetoothDeviceInfo(info.address);
            Logging.Info("address = {0}, device = {1}", info.address, deviceInfo);
            if (GET_COD_MAJOR(deviceInfo.DeviceClass) != 0x02)
            {
                return;
            }

            switch (info.phoneEvent)
            {
                case SafeNativeMethods.ADV_PHONE_EVENT.UI_OPEN_WINDOW:
                case SafeNativeMethods.ADV_PHONE_EVENT.HF_EVENT_RING:
                    {
                        RaiseHandsfreeOpen(info.address);
                        break;
                    }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Managed code
                    this.Open = null;
                }

                // Unmanaged code
                SafeNativeMethods.CA_DeregisterPhoneCallCallback(_actionId);
                SafeNativeMethods.CA_Unintialize();
                // Set only after the native teardown, so that teardown runs once per instance.
                _disposed = true;
            }
        }
    }
}
