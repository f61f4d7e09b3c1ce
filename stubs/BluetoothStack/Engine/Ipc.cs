// Part of the stand-in for the Bluetooth stack's native side: the IPC stub, over real TCP on the
// loopback interface. Each blob sent is framed as a UInt32 length and the bytes; the receiving
// side hands each blob to the registered action. A client reconnects on its next send when the
// link was lost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace CommApiInterop.Ipc
{
    public static class SafeNativeMethods
    {
        public enum PROTOCAL_TYPE
        {
            PROTOCAL_TCP,
            PROTOCAL_COPYDATA,
        }

        /// <summary>The header of an event: its source, its type and the length of the data that follows.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct IpcEvent
        {
            public Guid source;
            public uint eventType;
            public uint bufLen;
        }

        /// <summary>The header of a request: the service it is for and the function asked.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct IPC_COMMAND
        {
            public Guid target;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string functionName;
        }

        public delegate void IpcAction(IntPtr data, uint size, IntPtr context);

        private sealed class Stub
        {
            public bool IsClient;
            public int Port;
            public IpcAction Action;
            public IntPtr Context;
            public TcpListener Listener;
            public readonly List<Stream> Peers = new List<Stream>();
            public volatile bool Closed;
        }

        /// <summary>A stub; IntPtr.Zero when a server cannot listen on the port or the protocol is not TCP.</summary>
        public static IntPtr CreateIpcStub(PROTOCAL_TYPE protocol, bool isClient, IpcAction action, IntPtr context, int port)
        {
            if (protocol != PROTOCAL_TYPE.PROTOCAL_TCP)
                return IntPtr.Zero;
            Stub stub = new Stub { IsClient = isClient, Port = port, Action = action, Context = context };
            if (isClient)
            {
                Connect(stub);
            }
            else
            {
                try
                {
                    stub.Listener = new TcpListener(IPAddress.Loopback, port);
                    stub.Listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    stub.Listener.Start();
                }
                catch (SocketException)
                {
                    return IntPtr.Zero;
                }
                new Thread(() => Accept(stub)) { IsBackground = true, Name = "ipc accept" }.Start();
            }
            return GCHandle.ToIntPtr(GCHandle.Alloc(stub));
        }

        /// <summary>Sends the blob to the server, or from a server to every connected client.</summary>
        public static bool SendIpcData(IntPtr ipc, IntPtr data, uint size)
        {
            Stub stub = From(ipc);
            if (stub == null || stub.Closed)
                return false;
            byte[] frame = new byte[size + 4];
            BitConverter.GetBytes(size).CopyTo(frame, 0);
            if (size > 0)
                Marshal.Copy(data, frame, 4, (int)size);
            if (stub.IsClient)
            {
                lock (stub.Peers)
                {
                    if (stub.Peers.Count == 0) Connect(stub);
                }
            }
            bool sent = false;
            Stream[] peers;
            lock (stub.Peers) peers = stub.Peers.ToArray();
            foreach (Stream peer in peers)
            {
                try
                {
                    lock (peer) peer.Write(frame, 0, frame.Length);
                    sent = true;
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    lock (stub.Peers) stub.Peers.Remove(peer);
                }
            }
            return sent;
        }

        public static void DestroyIpcStub(IntPtr ipc)
        {
            Stub stub = From(ipc);
            if (stub == null)
                return;
            stub.Closed = true;
            if (stub.Listener != null)
                stub.Listener.Stop();
            lock (stub.Peers)
            {
                foreach (Stream peer in stub.Peers) peer.Dispose();
                stub.Peers.Clear();
            }
            GCHandle.FromIntPtr(ipc).Free();
        }

        private static Stub From(IntPtr ipc)
        {
            return ipc == IntPtr.Zero ? null : GCHandle.FromIntPtr(ipc).Target as Stub;
        }

        private static void Connect(Stub stub)
        {
            try
            {
                TcpClient client = new TcpClient(AddressFamily.InterNetwork);
                client.Connect(IPAddress.Loopback, stub.Port);
                Attach(stub, client.GetStream());
            }
            catch (Exception e) when (e is SocketException || e is InvalidOperationException)
            {
            }
        }

        private static void Accept(Stub stub)
        {
            while (!stub.Closed)
            {
                TcpClient client;
                try { client = stub.Listener.AcceptTcpClient(); }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                // A client that went away before its stream was taken ends only its own connection.
                Stream peer;
                try { peer = client.GetStream(); }
                catch (Exception e) when (e is InvalidOperationException || e is ObjectDisposedException) { client.Close(); continue; }
                Attach(stub, peer);
            }
        }

        private static void Attach(Stub stub, Stream peer)
        {
            lock (stub.Peers) stub.Peers.Add(peer);
            new Thread(() => Read(stub, peer)) { IsBackground = true, Name = "ipc read" }.Start();
        }

        private static void Read(Stub stub, Stream peer)
        {
            try
            {
                BinaryReader reader = new BinaryReader(peer);
                while (!stub.Closed)
                {
                    uint size = reader.ReadUInt32();
                    byte[] blob = reader.ReadBytes((int)size);
                    if (blob.Length < size)
                        break;
                    IntPtr data = Marshal.AllocHGlobal(Math.Max(1, blob.Length));
                    try
                    {
                        Marshal.Copy(blob, 0, data, blob.Length);
                        stub.Action?.Invoke(data, size, stub.Context);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(data);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is ArgumentException)
            {
            }
            finally
            {
                lock (stub.Peers) stub.Peers.Remove(peer);
                peer.Dispose();
            }
        }
    }
}
