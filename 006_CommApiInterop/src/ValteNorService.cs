/*
 * Holds message identifiers, an event code, a service GUID and marshalling layouts shared with
 * native code. Nothing here runs; it only fixes names and memory shapes.
 */
using System;
using System.Runtime.InteropServices;
using static CommApiInterop.CommApi;

namespace CommApiInterop
{
    static public class ValteNorService
    {
        public const string COPYDATA_ID_SHELL_TRANSFER  = "COPYDATA_ID_SHELL_TRANSFER";
        public const string SEND_FILE_TO_DEVICE         = "WM_SENDFILE_TO_DEVICE";
        public const string COPYDATA_ID_RESTORE         = "COPYDATA_ID_RESTORE";
        public const string COPYDATA_ID_HIDSETTING      = "COPYDATA_ID_HIDSETTING";
        public const string COPYDATA_ID_EXPORT          = "COPYDATA_ID_EXPORT";
        public const string PROCESS_AUDIO_COMMAND       = "PROCESS_AUDIO_COMMAND";
        public const string PROCESS_PHONE_COMMAND       = "PROCESS_PHONE_COMMAND";
        public const string PROCESS_NOTIFY_REQUEST      = "PROCESS_NOTIFY_REQUEST";
        public const string HID_NOTIFY_ICON             = "HID_NOTIFY_ICON";
        public const string COPYDATA_ID_HISTORY_TRANSFER= "COPYDATA_ID_HISTORY_TRANSFER";
        public const uint   VALTENOR_AUDIO_EVENT          = 1;

        static public readonly Guid ServiceId = new Guid("9FA24ACB-2576-4788-8221-46F24E7603A7");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHELL_FILE_INFO
        {
            /// <summary>
            /// ByValTStr embeds a fixed 261-character UTF-16 buffer in the struct, and one slot
            /// holds the terminating null, so names longer than 260 characters are truncated.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)]
            public string FileName;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ExportInfo
        {
            /// <summary>
            /// This struct sets no CharSet, so the default Ansi applies and id is a 512-byte inline
            /// buffer ahead of the address, with room for 511 characters plus the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string id;
            public BD_ADDR addr;  
        }

        public class ExportContext
        {
            public int count;
            public IntPtr infos;
        }
    }
}
