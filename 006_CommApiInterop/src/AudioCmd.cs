using System.Runtime.InteropServices;

namespace CommApiInterop
{
    /// <summary>A command for the stack's audio agent, as the tray request PROCESS_AUDIO_COMMAND carries it.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AudioCmd
    {
        public uint flag;
        public uint operation;
        public uint audioId;
        public Win32.BLUETOOTH_ADDRESS addr;
    }

    public interface IPodIpcObserver
    {
        void OnReceiveIpcRequest(System.Guid serviceId, string request, System.IntPtr data, uint dataSize);
    }
}
