/*
 * Wraps a native Bluetooth printing service. The constructor initializes the service and registers
 * a block of callback pointers, each aimed at a private method that forwards to a matching public
 * event. Native callbacks arrive with a device address or a progress record, and each forwarder
 * drops the context pointer and raises its event if anyone subscribed. Dispose, whether explicit
 * or from the finalizer, replaces the registration, uninitializes the service and frees the
 * unmanaged context block, and a flag makes it run only once.
 */
using System;
using System.Runtime.InteropServices;
using static CommApiInterop.CommApi;

namespace CommApiInterop.TelriRio
{
    public sealed class BppClient : IDisposable
    {
        public event EventHandlerWithAddressProc OnConnectingEvent;
        public event EventHandlerWithAddressProc OnConnectedEvent;
        public event EventHandlerWithAddressProc OnDisconnectedEvent;
        public event EventHandlerWithAddressProc OnAbortedEvent;
        public event EventHandlerWithAddressProc OnCompletedEvent;
        public event EventHandlerWithParamProc OnPrintingProgressEvent;

        /// <summary>
        /// The delegates are kept in fields because a function pointer made from a delegate does
        /// not keep the delegate alive; if the garbage collector reclaimed one, a later native
        /// callback would jump into freed code.
        /// </summary>
        private SafeNativeMethods.EventHandlerWithAddress _connectingDel;
        private SafeNativeMethods.EventHandlerWithAddress _connectedDel;
        private SafeNativeMethods.EventHandlerWithAddress _disconnectedDel;
        private SafeNativeMethods.EventHandlerWithAddress _abortDel;
        private SafeNativeMethods.EventHandlerWithAddress _completeDel;
        private SafeNativeMethods.EventHandlerWithParam _printDel;

        private bool _dispose;
        private IntPtr _context;

        public BppClient()
        {
            SafeNativeMethods.Bpp_Initialize();

            var context = new SafeNativeMethods.BppEventHandler();

            // AllocHGlobal memory is not garbage collected, so the pointer is kept in the field
            // for Dispose to free.
            context.pContext = _context = Marshal.AllocHGlobal(Marshal.SizeOf(context));
            Marshal.StructureToPtr(context, context.pContext, false);
            _connectingDel = OnConnecting;
            context.ConnectingHandler = Marshal.GetFunctionPointerForDelegate(_connectingDel);

            _connectedDel = OnConnected;
            context.ConnectedHandler = Marshal.GetFunctionPointerForDelegate(_connectedDel);

            _disconnectedDel = OnDisconnected;
            context.DisconnectedHandler = Marshal.GetFunctionPointerForDelegate(_disconnectedDel);

            _abortDel = OnAborted;
            context.AbortedHandler = Marshal.GetFunctionPointerForDelegate(_abortDel);

            _completeDel = OnCompleted;
            context.CompletedHandler = Marshal.GetFunctionPointerForDelegate(_completeDel);

            _printDel = OnPrintingProgress;
            context.PrintingHandler = Marshal.GetFunctionPointerForDelegate(_printDel);

            SafeNativeMethods.Bpp_RegisterEventHandler(ref context);
        }

        ~BppClient()
        {
            Dispose(false);
        }

        public void SendAudioCommand(AudioCmd cmd)
        {
            SafeNativeMethods.CA_OnUICommand(cmd);
        }

        public uint Print(Win32.BLUETOOTH_ADDRESS addr)
        {
            return (uint)SafeNativeMethods.Bpp_Print(addr);
        }

        public uint Cancel(Win32.BLUETOOTH_ADDRESS addr)
        {
            return (uint)SafeNativeMethods.Bpp_Cancel(addr);
        }

        void OnConnecting(BD_ADDR addr, IntPtr pContext)
        {
            // Copying the event to a local before the null check means a subscriber removed on
            // another thread between the check and the call cannot cause a NullReferenceException;
            // every forwarder below uses the same pattern.
            var handler = OnConnectingEvent;
            if (handler != null)
            {
                handler(addr);
            }
        }

        void OnConnected(BD_ADDR addr, IntPtr pContext)
        {
            var handler = OnConnectedEvent;
            if (handler != null)
            {
                handler(addr);
            }
        }

        void OnDisconnected(BD_ADDR addr, IntPtr pContext)
        {
            var handler = OnDisconnectedEvent;
            if (handler != null)
            {
                handler(addr);
            }
        }

        void OnAborted(BD_ADDR addr, IntPtr pContext)
        {
            var handler = OnAbortedEvent;
            if (handler != null)
            {
                handler(addr);
            }
        }

        void OnCompleted(BD_ADDR addr, IntPtr pContext)
        {
            var handler = OnCompletedEvent;
            if (handler != null)
            {
                handler(addr);
            }
        }

        void OnPrintingProgress(ref APP_NOTIFY_EVENT notifyEvent, IntPtr pContext)
        {
            var handler = OnPrintingProgressEvent;
            if (handler != null)
            {
                // Progress is reported as the device address plus the current and maximum
                // positions; the record arrives by ref and only these three fields are passed on.
                handler(notifyEvent.btAddr, notifyEvent.curPos, notifyEvent.maxPos);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_dispose)
            {
                // A default-constructed handler set has every pointer zero, and registering it
                // replaces the callbacks before the service is uninitialized and the context
                // memory is freed.
                var context = new SafeNativeMethods.BppEventHandler();

                SafeNativeMethods.Bpp_RegisterEventHandler(ref context);
                SafeNativeMethods.Bpp_Uninitialize();
                Marshal.FreeHGlobal(_context);

                // Set last, so a second Dispose, or the finalizer after an explicit Dispose, does
                // nothing.
                _dispose = true;
            }
        }
    }
}
