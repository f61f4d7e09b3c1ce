using System;
using System.Collections.Generic;

using ValteNor.Infrastructure;
using ValteNor.Services;
using CommApiInterop;

namespace ValteNor.Remoting
{
    /// <summary>
    /// The Ipc service of the tray, which dispatches the received requests to its listeners.
    /// </summary>
    internal class TrayIpcService : ITrayIpcService, IPodIpcObserver, IDisposable
    {
        #region Constants
        /// <summary>
        /// The local TCP Ipc port of valtenor.
        /// </summary>
        public const int TCP_IPC_VALTENOR_PORT = 6544;
        #endregion


        #region Private members
        /// <summary>
        /// Internal Ipc.
        /// </summary>
        private PodIpc _ipc = null;
        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="TrayIpcService"/> class.
        /// </summary>
        public TrayIpcService()
        {
            Listeners = new List<ITrayRequestListener>();
        }


        /// <summary>
        /// Run the service (start to listen).
        /// </summary>
        public void Run()
        {
            if (_ipc != null)
                throw new InvalidOperationException("The service has been run already.");

            // The TCP port is fixed so local clients can find the tray; a second Run throws
            // instead of opening another endpoint.
            _ipc = PodIpc.CreateTcpIpc(TCP_IPC_VALTENOR_PORT, false, this);
        }

        /// <summary>
        /// Called when observer received an ipc request.
        /// </summary>
        /// <param name="serviceId">The service id which could be treated as the sender.</param>
        /// <param name="request">The request text.</param>
        /// <param name="data">The extra data for the request.</param>
        /// <param name="dataSize">The size of the extra data.</param>
        public void OnReceiveIpcRequest(Guid serviceId, string request, IntPtr data, uint dataSize)
        {
            // Every listener that accepts the request gets it, not just the first; one listener
            // throwing is logged and does not stop the rest.
            foreach (ITrayRequestListener listener in this.Listeners)
            {
                try
                {
                    if (listener.CanProcessTrayRequest(serviceId, request, data, dataSize))
                    {
                        listener.ProcessTrayRequest(serviceId, request, data, dataSize);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Warn("Error happened in TrayIpcService.OnRecieveIpcRequest with {0}.", ex.Message);
                }
            }
        }

        /// <summary>
        /// Gets the listeners.
        /// </summary>
        /// <value>The listeners.</value>
        public IList<ITrayRequestListener> Listeners
        {
            get;
            private set;
        }


        /// <summary>
        /// Fires the specified event that replys the calling service.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="data">The data.</param>
        /// <param name="dataSize">Size of the data.</param>
        /// <returns>
        /// True if success else false if service is not permitted
        /// </returns>
        public bool FireEvent(uint eventType, IntPtr data, uint dataSize)
        {
            // Without an explicit id, events are fired as the tray service itself.
            return this.FireEvent(ValteNorService.ServiceId, eventType, data, dataSize);
        }

        /// <summary>
        /// Fires the specified event.
        /// </summary>
        /// <param name="uid">The Uid.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="data">The data.</param>
        /// <param name="dataSize">Size of the data.</param>
        /// <returns>
        /// True if success else false if service is not permitted
        /// </returns>
        public bool FireEvent(Guid uid, uint eventType, IntPtr data, uint dataSize)
        {
            // Firing before Run throws rather than failing quietly.
            if (_ipc == null)
                throw new InvalidOperationException("The service is not run.");

            return _ipc.FireEvent(uid, eventType, data, dataSize);
        }

        /// <summary>
        /// Fires the specified event.
        /// </summary>
        /// <typeparam name="T">The type of data structure.</typeparam>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="data">The data.</param>
        /// <returns>
        /// True if success else false if service is not permitted.
        /// </returns>
        public bool FireEvent<T>(uint eventType, T data) where T : struct
        {
            // return the value
            return this.FireEvent<T>(ValteNorService.ServiceId, eventType, data);
        }

        /// <summary>
        /// Fires the specified event.
        /// </summary>
        /// <typeparam name="T">The type of data structure.</typeparam>
        /// <param name="uid">The Uid.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="data">The data.</param>
        /// <returns>
        /// True if success else false if service is not permitted.
        /// </returns>
        public bool FireEvent<T>(Guid uid, uint eventType, T data) where T : struct
        {
            if (_ipc == null)
                throw new InvalidOperationException("The service is not run.");

            return _ipc.FireEvent<T>(uid, eventType, data);
        }



        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            // Disposing clears the field, so a second Dispose does nothing and a later FireEvent
            // throws as not run.
            if (disposing && _ipc != null)
            {
                _ipc.Dispose();
                _ipc = null;
            }
        }
    }
}
