using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CommApiInterop
{
    public delegate void CommApiNotifyHandler(Guid serviceId, uint eventType, IntPtr data, uint dataSize);

    public interface ICommApiObserver
    {
        void OnCommApiNotify(Guid serviceId, uint eventType, IntPtr data, uint dataSize);
    }

    /// <summary>Requests to the stack's services, and the events they send back.</summary>
    public interface ICommApiDispatcher
    {
        void Invoke(Guid serviceId, string function);
        void Invoke<T>(Guid serviceId, string function, T data) where T : struct;
        IDisposable Subscribe(ICommApiObserver observer);
        IDisposable Subscribe(CommApiNotifyHandler handler);
    }

    /// <summary>
    /// The dispatcher over the IPC stub, as the tray's PodIpc uses it: a request is an
    /// IPC_COMMAND (the service id and the function name) followed by its payload; an event is an
    /// IpcEvent header followed by its data.
    /// </summary>
    internal sealed class CommApiDispatcher : ICommApiDispatcher
    {
        private readonly List<CommApiNotifyHandler> _handlers = new List<CommApiNotifyHandler>();
        private readonly Ipc.SafeNativeMethods.IpcAction _action;
        private readonly IntPtr _ipc;

        public CommApiDispatcher(int port)
        {
            _action = OnIpcData;
            _ipc = Ipc.SafeNativeMethods.CreateIpcStub(Ipc.SafeNativeMethods.PROTOCAL_TYPE.PROTOCAL_TCP, true, _action, IntPtr.Zero, port);
            if (_ipc == IntPtr.Zero)
                throw new InvalidOperationException("Unable to reach the stack's service.");
        }

        public void Invoke(Guid serviceId, string function)
        {
            Send(serviceId, function, new byte[0]);
        }

        public void Invoke<T>(Guid serviceId, string function, T data) where T : struct
        {
            int size = Marshal.SizeOf(data);
            byte[] payload = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(data, ptr, false);
                Marshal.Copy(ptr, payload, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            Send(serviceId, function, payload);
        }

        public IDisposable Subscribe(ICommApiObserver observer)
        {
            if (observer == null)
                throw new ArgumentNullException("observer");
            return Subscribe(observer.OnCommApiNotify);
        }

        public IDisposable Subscribe(CommApiNotifyHandler handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");
            lock (_handlers)
                _handlers.Add(handler);
            return new Subscription(this, handler);
        }

        private void Send(Guid serviceId, string function, byte[] payload)
        {
            Ipc.SafeNativeMethods.IPC_COMMAND command = new Ipc.SafeNativeMethods.IPC_COMMAND { target = serviceId, functionName = function };
            int headSize = Marshal.SizeOf(command);
            IntPtr ptr = Marshal.AllocHGlobal(headSize + payload.Length);
            try
            {
                Marshal.StructureToPtr(command, ptr, false);
                Marshal.Copy(payload, 0, (IntPtr)(ptr.ToInt64() + headSize), payload.Length);
                if (!Ipc.SafeNativeMethods.SendIpcData(_ipc, ptr, (uint)(headSize + payload.Length)))
                    throw new InvalidOperationException("Unable to send " + function + " to the stack's service.");
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        private void OnIpcData(IntPtr data, uint size, IntPtr context)
        {
            uint headSize = CommApi.GetSizeOf<Ipc.SafeNativeMethods.IpcEvent>();
            if (data == IntPtr.Zero || size < headSize)
                return;
            Ipc.SafeNativeMethods.IpcEvent e = CommApi.ToStructure<Ipc.SafeNativeMethods.IpcEvent>(data);
            if (e.bufLen > size - headSize)
                return;
            CommApiNotifyHandler[] handlers;
            lock (_handlers)
                handlers = _handlers.ToArray();
            foreach (CommApiNotifyHandler handler in handlers)
                handler(e.source, e.eventType, (IntPtr)(data.ToInt64() + headSize), e.bufLen);
        }

        private sealed class Subscription : IDisposable
        {
            private CommApiDispatcher _owner;
            private readonly CommApiNotifyHandler _handler;

            public Subscription(CommApiDispatcher owner, CommApiNotifyHandler handler)
            {
                _owner = owner;
                _handler = handler;
            }

            public void Dispose()
            {
                if (_owner == null)
                    return;
                lock (_owner._handlers)
                    _owner._handlers.Remove(_handler);
                _owner = null;
            }
        }
    }
}
