// Part of the stand-in for the Bluetooth stack's native side: the stack's service that answers the
// program's dispatcher. It listens with the IPC stub, runs each request on the simulated stack and
// sends the results back as events, in the framing the program's PodIpc and dispatcher use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Ipc = CommApiInterop.Ipc.SafeNativeMethods;

namespace BluetoothStack
{
    public static class StackService
    {
        public static readonly Guid PbapServiceId = new Guid("5D1B7E31-6A44-4C59-9C3E-2B1E5A7C0001");
        public static readonly Guid BipServiceId = new Guid("5D1B7E31-6A44-4C59-9C3E-2B1E5A7C0002");
        public static readonly Guid SppServiceId = new Guid("5D1B7E31-6A44-4C59-9C3E-2B1E5A7C0003");
        public static readonly Guid SapServiceId = new Guid("5D1B7E31-6A44-4C59-9C3E-2B1E5A7C0004");
        public static readonly Guid OppServiceId = new Guid("5D1B7E31-6A44-4C59-9C3E-2B1E5A7C0005");

        // Event codes, in the order of the program's CommApi enums.
        private const int PbapApproved = 1, PbapComplete = 2, PbapRejected = 3;
        private const int SapApproved = 1, SapCompleted = 2, SapRejected = 3;
        private const int OppStart = 0, OppInProgress = 1, OppSuccess = 2, OppFailure = 3, OppPaused = 4, OppCompleted = 5, OppPausable = 6;
        private const int BipStart = 0, BipInProgress = 1, BipSuccess = 2, BipFailure = 3;
        private const int SppAborted = 0, SppConnected = 1, SppSent = 2, SppFailed = 5;

        private static IntPtr _ipc;
        private static Ipc.IpcAction _action;

        /// <summary>The folder pulled phonebooks and SIM stores go to, one subfolder a request.</summary>
        public static string ArchiveFolder = Path.Combine(Path.GetTempPath(), "BluetoothStack-archives");

        /// <summary>The permission answers received: the service, the device and the service UUID.</summary>
        public static readonly List<Tuple<Guid, byte[], long>> PermissionFeedback = new List<Tuple<Guid, byte[], long>>();

        public static bool Start(int port)
        {
            _action = OnRequest;
            _ipc = Ipc.CreateIpcStub(Ipc.PROTOCAL_TYPE.PROTOCAL_TCP, false, _action, IntPtr.Zero, port);
            return _ipc != IntPtr.Zero;
        }

        public static void Stop()
        {
            if (_ipc != IntPtr.Zero) Ipc.DestroyIpcStub(_ipc);
            _ipc = IntPtr.Zero;
        }

        private static void OnRequest(IntPtr data, uint size, IntPtr context)
        {
            int headSize = Marshal.SizeOf(typeof(Ipc.IPC_COMMAND));
            if (size < headSize) return;
            Ipc.IPC_COMMAND command = (Ipc.IPC_COMMAND)Marshal.PtrToStructure(data, typeof(Ipc.IPC_COMMAND));
            byte[] payload = new byte[size - headSize];
            Marshal.Copy((IntPtr)(data.ToInt64() + headSize), payload, 0, payload.Length);
            Handle(command.target, command.functionName, payload);
        }

        private static byte[] Plain6(byte[] payload, int raw8Offset)
        {
            byte[] raw8 = new byte[8];
            Array.Copy(payload, raw8Offset, raw8, 0, 8);
            return Stack.ToPlain6(raw8);
        }

        private static string Text(byte[] payload, int offset, int chars)
        {
            string text = Encoding.Unicode.GetString(payload, offset, Math.Min(chars * 2, payload.Length - offset));
            int end = text.IndexOf('\0');
            return end >= 0 ? text.Substring(0, end) : text;
        }

        private static void Handle(Guid service, string function, byte[] p)
        {
            if (service == PbapServiceId && function == "PullPhoneBook" && p.Length >= 28)
            {
                Guid task = new Guid(Slice(p, 4, 16));
                Guid pulled = Guid.Empty;
                string folder = Path.Combine(ArchiveFolder, task.ToString());
                byte[] raw8 = Slice(p, 20, 8);
                PbapAgent.Register(task, (message, id) =>
                {
                    if (id != pulled) return;
                    PbapAgent.Unregister(task);
                    SendTask(PbapServiceId, message == PbapAgent.Complete ? PbapComplete : PbapRejected, task, raw8);
                });
                SendTask(PbapServiceId, PbapApproved, task, raw8);
                if (!PbapAgent.Pull(Stack.ToPlain6(raw8), folder, out pulled))
                {
                    PbapAgent.Unregister(task);
                    SendTask(PbapServiceId, PbapRejected, task, raw8);
                }
            }
            else if (service == SapServiceId && function == "GetSIMContacts" && p.Length >= 28)
            {
                Guid task = new Guid(Slice(p, 4, 16));
                Guid pulled = Guid.Empty;
                string folder = Path.Combine(ArchiveFolder, task.ToString());
                byte[] raw8 = Slice(p, 20, 8);
                SapAgent.Register(task, (message, id) =>
                {
                    if (id != pulled) return;
                    if (message == SapAgent.Approve) { SendTask(SapServiceId, SapApproved, task, raw8); return; }
                    SapAgent.Unregister(task);
                    SendTask(SapServiceId, message == SapAgent.Complete ? SapCompleted : SapRejected, task, raw8);
                });
                if (!SapAgent.GetSimContacts(Stack.ToPlain6(raw8), folder, out pulled))
                {
                    SapAgent.Unregister(task);
                    SendTask(SapServiceId, SapRejected, task, raw8);
                }
            }
            else if (service == OppServiceId && function == "WM_SENDFILE_OPP" && p.Length >= 528)
            {
                byte[] plain6 = Plain6(p, 520);
                OppAgent.Register((e, total, current) =>
                {
                    if (e == OppAgent.SyncReady) SendNotify(OppServiceId, OppPausable, plain6, 0, 0);
                    else if (e == OppAgent.Progress) SendNotify(OppServiceId, OppInProgress, plain6, current, total);
                    else if (e == OppAgent.Done) { SendNotify(OppServiceId, OppSuccess, plain6, current, total); SendNotify(OppServiceId, OppCompleted, plain6, current, total); }
                    else if (e == OppAgent.Error) SendNotify(OppServiceId, OppFailure, plain6, current, total);
                    else if (e == OppAgent.Suspend) SendNotify(OppServiceId, OppPaused, plain6, current, total);
                });
                SendNotify(OppServiceId, OppStart, plain6, 0, 0);
                if (!OppAgent.Push(plain6, Text(p, 0, 260))) SendNotify(OppServiceId, OppFailure, plain6, 0, 0);
            }
            else if (service == OppServiceId && function == "WM_SENDFILE_OPP_CANCEL") OppAgent.Abort();
            else if (service == OppServiceId && function == "WM_TASK_PAUSE") OppAgent.Pause();
            else if (service == BipServiceId && function == "WM_BIP_SENDFILE" && p.Length >= 528)
            {
                byte[] plain6 = Plain6(p, 520);
                BipAgent.Register((e, total, current) =>
                {
                    if (e == BipAgent.Progress) SendNotify(BipServiceId, BipInProgress, plain6, current, total);
                    else if (e == BipAgent.Complete) SendNotify(BipServiceId, current == total && total > 0 ? BipSuccess : BipFailure, plain6, current, total);
                });
                SendNotify(BipServiceId, BipStart, plain6, 0, 0);
                if (!BipAgent.Send(Text(p, 0, 260), plain6)) SendNotify(BipServiceId, BipFailure, plain6, 0, 0);
            }
            else if (service == BipServiceId && function == "WM_BIP_CANCEL") BipAgent.Abort();
            else if (service == SppServiceId && p.Length >= 8)
            {
                byte[] raw8 = Slice(p, 0, 8);
                RemoteDevice phone = Stack.FindRaw8(raw8);
                bool reachable = phone != null && phone.Offers(RemoteDevice.Spp);
                if (function == "Connect") SendPhone(reachable ? SppConnected : SppAborted, raw8);
                else if (function == "Disconnect") SendPhone(SppAborted, raw8);
                else if (function == "SendShortMessage" && p.Length >= 8 + 128 + 320)
                {
                    if (reachable)
                    {
                        lock (Stack.Lock) phone.SentShortMessages.Add(new Contact(Text(p, 8, 64), Text(p, 136, 160)));
                    }
                    SendPhone(reachable ? SppSent : SppFailed, raw8);
                }
            }
            else if (p.Length >= 16)
            {
                // A permission answer: BD_ADDR, then the Int64 service UUID at offset 8.
                lock (PermissionFeedback) PermissionFeedback.Add(Tuple.Create(service, Slice(p, 0, 6), BitConverter.ToInt64(p, 8)));
            }
        }

        private static byte[] Slice(byte[] data, int offset, int length)
        {
            byte[] part = new byte[length];
            Array.Copy(data, offset, part, 0, length);
            return part;
        }

        /// <summary>PBAP_PHONEBOOK_MSG and SAP_TASK_MSG: Int32 message, Guid task, the 8-byte address.</summary>
        private static void SendTask(Guid service, int message, Guid task, byte[] raw8)
        {
            byte[] payload = new byte[28];
            BitConverter.GetBytes(message).CopyTo(payload, 0);
            task.ToByteArray().CopyTo(payload, 4);
            raw8.CopyTo(payload, 20);
            Send(service, (uint)message, payload);
        }

        /// <summary>APP_NOTIFY_EVENT: Int32 event, the plain address, two pad bytes, UInt32 position and maximum.</summary>
        private static void SendNotify(Guid service, int e, byte[] plain6, ulong current, ulong total)
        {
            byte[] payload = new byte[20];
            BitConverter.GetBytes(e).CopyTo(payload, 0);
            plain6.CopyTo(payload, 4);
            BitConverter.GetBytes((uint)current).CopyTo(payload, 12);
            BitConverter.GetBytes((uint)total).CopyTo(payload, 16);
            Send(service, (uint)e, payload);
        }

        /// <summary>phoneIPC2UIMSGBase: Int32 source (Bluetooth), Int32 event, the 8-byte address.</summary>
        private static void SendPhone(int e, byte[] raw8)
        {
            byte[] payload = new byte[16];
            BitConverter.GetBytes(e).CopyTo(payload, 4);
            raw8.CopyTo(payload, 8);
            Send(SppServiceId, (uint)e, payload);
        }

        private static void Send(Guid service, uint eventType, byte[] payload)
        {
            if (_ipc == IntPtr.Zero) return;
            byte[] frame = new byte[24 + payload.Length];
            service.ToByteArray().CopyTo(frame, 0);
            BitConverter.GetBytes(eventType).CopyTo(frame, 16);
            BitConverter.GetBytes((uint)payload.Length).CopyTo(frame, 20);
            payload.CopyTo(frame, 24);
            IntPtr ptr = Marshal.AllocHGlobal(frame.Length);
            try
            {
                Marshal.Copy(frame, 0, ptr, frame.Length);
                Ipc.SendIpcData(_ipc, ptr, (uint)frame.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
