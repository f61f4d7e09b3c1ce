/*
 * Wraps the native VDP functions: the constructor initializes them and registers a callback that
 * forwards each event type and data pointer to OnVdpEvent. The connect, disconnect and status
 * methods forward a Bluetooth address directly and return nothing. Dispose, also run by the
 * finalizer, unregisters and uninitializes just once.
 */
using System;

namespace CommApiInterop.TelriRio
{
    public sealed class VdpClient : IDisposable
    {
        /// <summary>
        /// Held so the registered delegate stays reachable while native code may call it.
        /// </summary>
        private SafeNativeMethods.VdpNotificationDelegate _action;
        public event OnVdpEventDelegate OnVdpEvent;

        public VdpClient()
        {
            SafeNativeMethods.Vdp_Initialize();
            _action = this.OnVdpAgentEvent;
            SafeNativeMethods.Vdp_RegisterNotification(_action);
        }

        ~VdpClient()
        {
            Dispose();
        }

        public void SrcConnect(CommApi.BD_ADDR addr)
        {
            SafeNativeMethods.DoVDPSrcConnect(addr);
        }

        public void SrcDisconnect(CommApi.BD_ADDR addr)
        {
            SafeNativeMethods.DoVDPSrcDisconnect(addr);
        }

        public void SinkConnect(CommApi.BD_ADDR addr)
        {
            SafeNativeMethods.DoVDPSinkConnect(addr);
        }

        public void SinkDisconnect(CommApi.BD_ADDR addr)
        {
            SafeNativeMethods.DoVDPSinkDisconnect(addr);
        }
        
        public void GetVDPSrcStatus(CommApi.BD_ADDR addr)
        {
            SafeNativeMethods.GetVDPSrcStatus(addr);
        }
        public void GetVDPSinkStatus(CommApi.BD_ADDR addr)
        {
            SafeNativeMethods.GetVDPSinkStatus(addr);
        }
        #region the native handle methods
        private void OnVdpAgentEvent(uint eventType, IntPtr data)
        {
            if (OnVdpEvent != null)
            {
                OnVdpEvent(eventType, data);
            }
        }
        #endregion

        /// <summary>
        /// Guards against a second uninitialize when Dispose is called explicitly and again by the
        /// finalizer.
        /// </summary>
        bool _dispose;
        public void Dispose()
        {
            if (!_dispose)
            {
                SafeNativeMethods.Vdp_RegisterNotification(null);
                SafeNativeMethods.Vdp_Uninitialize();

                _dispose = true;
            }
        }
    }
}
