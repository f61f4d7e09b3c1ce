namespace CommApiInterop
{
	using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Provides the interop calls of the mail client library.
    /// </summary>
    public class CommApiOutlook
    {
        /// <summary>
        /// client type Enumeration
        /// </summary>
        public enum ClientType : int
        {
            /// <summary>
            /// The numeric values are passed straight to the native library, so their order must
            /// match what it expects.
            /// </summary>
            LibType_Outlook_Office = 0x0,
            LibType_Outlook_Express,
            LibType_Windows_Mail
        }

        /// <summary>
        /// API interface type Enumeration
        /// </summary>
        public enum InterfaceType : int
        {
            /// <summary>
            /// Values are distinct bits, so interface kinds can be combined with bitwise OR.
            /// </summary>
            Interface_NONE = 0x0,
            Interface_Contact = 0x1,
            Interface_Mail_Inbox = 0x2,
            Interface_Mail_Outbox = 0x4,
            Interface_Mail_Draft = 0x8,
            Interface_Note = 0x10,
            Interface_Calendar = 0x20
        }

        /// <summary>
        /// set outlook addr str
        /// </summary>
        [DllImport("Outlooklib.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "InitOutLookLibHandle")]
        public static extern int InitOutLookLibHandle(string addr_str);

        /// <summary>
        /// client instance initialize
        /// </summary>
        [DllImport("Outlooklib.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CreateClientInstanceHandle")]
        public static extern int CreateClientInstanceHandle(ClientType type, out IntPtr instance);

        /// <summary>
        /// query an interface of the client instance
        /// </summary>
        [DllImport("Outlooklib.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "QuerryInterfaceHandle")]
        public static extern int QuerryInterfaceHandle(IntPtr client, InterfaceType type, out IntPtr handle);

        /// <summary>
        /// exporting folder readable file 
        /// </summary>
        [DllImport("Outlooklib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ExportVObjectFromOffice")]
        public static extern void ExportVObjectFromOffice(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)]  string id
                                                                , [MarshalAs(UnmanagedType.LPWStr)] string path
                                                                , [MarshalAs(UnmanagedType.LPWStr)] StringBuilder filename);

        /// <summary>
        /// Destory client instance 
        /// </summary>
        [DllImport("Outlooklib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DestroyClientInstanceHandle")]
        public static extern int DestroyClientInstanceHandle(IntPtr handle);

        /// <summary>
        /// uninitialize the library
        /// </summary>
        [DllImport("Outlooklib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "UninitOutLookLibHandle")]
        public static extern int UninitOutLookLibHandle();
    }
}
