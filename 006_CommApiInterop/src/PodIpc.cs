/*
 * Wraps a native IPC stub. A factory picks TCP or copy-data transport, the constructor creates the
 * stub and hands it a managed callback, and disposal or finalization destroys the stub. Outgoing
 * events are packed into one unmanaged buffer, an IpcEvent header followed directly by the
 * payload, and sent with SendIpcData. Incoming buffers arrive through HandleIpcData, which splits
 * off an IPC_COMMAND header and passes the rest to an observer held only weakly.
 */
using System;
using System.Runtime.InteropServices;

namespace CommApiInterop
{
    public class PodIpc : IDisposable
    {
        private IntPtr _ipc;
        /// <summary>
        /// Keeps the delegate handed to CreateIpcStub reachable, so the garbage collector does not
        /// reclaim it while native code can still call it.
        /// </summary>
        private Ipc.SafeNativeMethods.IpcAction _ipcAction;

        /// <summary>
        /// Weak, so this object does not keep the observer alive; once the observer is collected,
        /// incoming data is dropped.
        /// </summary>
        private WeakReference _observer;


        public static PodIpc CreateTcpIpc(int port, bool isClient, IPodIpcObserver observer)
        {
            return new PodIpc(Ipc.SafeNativeMethods.PROTOCAL_TYPE.PROTOCAL_TCP, port, isClient, observer);
        }

        public static PodIpc CreateCopyDataIpc(int port, bool isClient, IPodIpcObserver observer)
        {
            return new PodIpc(Ipc.SafeNativeMethods.PROTOCAL_TYPE.PROTOCAL_COPYDATA, port, isClient, observer);
        }

        internal PodIpc(Ipc.SafeNativeMethods.PROTOCAL_TYPE protocal, int port, bool isClient, IPodIpcObserver observer)
        {
            _ipcAction = HandleIpcData;
            // The callback is registered here, before _observer is assigned below; data arriving
            // in between finds _observer null and is ignored.
            _ipc = Ipc.SafeNativeMethods.CreateIpcStub(protocal, isClient, _ipcAction, IntPtr.Zero, port);
            if (_ipc == IntPtr.Zero)
            {
                throw new Exception("Unable to create the IPC.");
            }

            _observer = new WeakReference(observer);
        }

        ~PodIpc()
        {
            Dispose(false);
        }

        public bool FireEvent(Guid source, uint eventType, IntPtr data, uint dataSize)
        {
            Ipc.SafeNativeMethods.IpcEvent e = new Ipc.SafeNativeMethods.IpcEvent
                                       {
                                           source = source,
                                           eventType = eventType,
                                           bufLen = dataSize
                                       };

            // The payload is written right after the header, at offset headSize; if the header
            // marshals to 24 bytes and dataSize is 10, 34 bytes are allocated and the payload
            // starts at byte 24.
            int headSize = Marshal.SizeOf(e);
            int size = headSize;

            byte[] bytes = null;
            // With a null pointer or a zero size, no payload is appended and only the header goes
            // into the buffer.
            if (data != IntPtr.Zero && dataSize != 0)
            {
                size += (int)dataSize;
                bytes = new byte[dataSize];
                Marshal.Copy(data, bytes, 0, (int)dataSize);
            }

            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(e, ptr, false);
                if (bytes != null)
                {
                    Marshal.Copy(bytes, 0, (IntPtr)(ptr.ToInt64() + headSize), (int)dataSize);
                }
                return Ipc.SafeNativeMethods.SendIpcData(_ipc, ptr, (uint)size);
            }
            finally
            {
                // Runs whether SendIpcData returns or throws, so the buffer lives only for the
                // duration of the call.
                Marshal.FreeHGlobal(ptr);
            }
        }

        public bool FireEvent<T>(Guid source, uint eventType, T data) where T : struct
        {
            // The value's unmanaged size becomes both bufLen in the header and the length of the
            // payload appended after it.
            int dataSize = Marshal.SizeOf(data);

            Ipc.SafeNativeMethods.IpcEvent e = new Ipc.SafeNativeMethods.IpcEvent
                                       {
                                           source = source,
                                           eventType = eventType,
                                           bufLen = (uint)dataSize
                                       };

            int headSize = Marshal.SizeOf(e);
            int size = headSize + dataSize;

            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(e, ptr, false);

                IntPtr payload = (IntPtr)(ptr.ToInt64() + headSize);
                Marshal.StructureToPtr(data, payload, false);
                try
                {
                    return Ipc.SafeNativeMethods.SendIpcData(_ipc, ptr, (uint)size);
                }
                finally
                {
                    // Frees what the payload's reference fields were marshalled into.
                    Marshal.DestroyStructure(payload, typeof(T));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }


        #region handler

        private IPodIpcObserver Observer
        {
            get
            {
                return (_observer != null && _observer.IsAlive) ?
                    (IPodIpcObserver)_observer.Target :
                    null;
            }
        }

        private void HandleIpcData(IntPtr data, uint dataSize, IntPtr context)
        {
            // Anything shorter than the command header is dropped silently; with 100 bytes and a
            // 40-byte header, the observer gets a 60-byte argument block starting 40 bytes in.
            uint commandSize = CommApi.GetSizeOf<Ipc.SafeNativeMethods.IPC_COMMAND>();
            if (data == IntPtr.Zero || dataSize < commandSize)
            {
                return;
            }

            var command = CommApi.ToStructure<Ipc.SafeNativeMethods.IPC_COMMAND>(data);
            var observer = Observer;
            if (observer != null)
            {
                observer.OnReceiveIpcRequest(command.target, command.functionName, (IntPtr)(data.ToInt64() + commandSize), dataSize - commandSize);
            }
        }
        #endregion

        #region dispose

        bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _ipcAction = null;
                }

                // Free native resources
                Ipc.SafeNativeMethods.DestroyIpcStub(_ipc);
                _ipc = IntPtr.Zero;

                _disposed = true;
            }
        }

        #endregion
    }
}
