using System;
using System.Runtime.InteropServices;

namespace CommApiInterop
{
    public static partial class CommApi
    {
        /// <summary>A device address in text order ("aa:bb:..." is addr[0], addr[1], ...).</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BD_ADDR
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] addr;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TrayInfo
        {
            public BD_ADDR addr;
            public BD_ADDR localAddr;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string fileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string pathName;
        }

        /// <summary>A tray notice from the stack: permission asked, device connected, transfer complete.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct NotifyInfo
        {
            public int notifyId;
            public uint uuid;
            public TrayInfo trayInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct APP_NOTIFY_EVENT
        {
            public int btEvent;
            public BD_ADDR btAddr;
            public uint curPos;
            public uint maxPos;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HidEvent
        {
            public int btEvent;
            public BD_ADDR btAddr;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HidEvt
        {
            public HidEvent Event;
        }

        public enum PHONE_MESSAGE_SOURCE
        {
            PHONE_MESSAGE_SOURCE_BLUETOOTH,
        }

        public enum ADV_PHONE_EVENT
        {
            SPP_ABORTED,
            SPP_CONNECT_COMPLETED,
            SPP_SEND_MESSAGE_SUCCEEDED,
            SPP_SEND_MESSAGE_ABORTED,
            SPP_SEND_MESSAGE_ABORTED_COM_PORT_CONNECTION_MADE,
            SPP_SEND_MESSAGE_FAILED,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct phoneIPC2UIMSGBase
        {
            public PHONE_MESSAGE_SOURCE msgSource;
            public ADV_PHONE_EVENT phoneEvent;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] btaddr;
        }

        public enum PHONEBOOKTASKMSG
        {
            PULL_PBAP_REQUEST,
            APPROVED,
            COMPLETE,
            REJECTED,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PBAP_PHONEBOOK_MSG
        {
            public PHONEBOOKTASKMSG message;
            public Guid guidTask;
            public Win32.BLUETOOTH_ADDRESS address;
        }

        public enum SAPTASKMSG
        {
            PULL_SAP_REQUEST,
            Approved,
            Completed,
            Rejected,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SAP_TASK_MSG
        {
            public SAPTASKMSG message;
            public Guid guidTask;
            public Win32.BLUETOOTH_ADDRESS address;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SMSDATA
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string recipient;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 160)]
            public string message;

            public SMSDATA(string recipient, string message)
            {
                this.recipient = recipient;
                this.message = message;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SPPPARMS
        {
            public Win32.BLUETOOTH_ADDRESS BtAddr;
            public SMSDATA Sdata;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct BIPFileInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string FullPath;
            public Win32.BLUETOOTH_ADDRESS TargetAddress;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct FileTransferTask_t
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string FullPath;
            public Win32.BLUETOOTH_ADDRESS TargetAddress;
        }

        public enum CApi_OPP_CB_EVENT
        {
            CAPI_OPP_CB_SEND_START,
            CAPI_OPP_CB_SEND_INPROGRESS,
            CAPI_OPP_CB_SEND_SUCCESS,
            CAPI_OPP_CB_SEND_FAILURE,
            CAPI_OPP_CB_SEND_PAUSED,
            CAPI_OPP_CB_SEND_COMPLETED,
            CAPI_OPP_CB_SEND_PAUSABLE,
            CAPI_OPP_CB_SEND_NON_PAUSABLE,
            CAPI_OPP_CB_SEND_NOTIF,
        }

        public enum CApi_Bip_CB_Event
        {
            CAPI_BIP_CB_SEND_START,
            CAPI_BIP_CB_SEND_INPROGRESS,
            CAPI_BIP_CB_SEND_SUCCESS,
            CAPI_BIP_CB_SEND_FAILURE,
            CAPI_BIP_CB_SEND_NOTIF,
        }

        public enum Device_Selection_Service_PERMISSION : long
        {
            DEVICE_SELECTION_SERVICE_DENIED,
            DEVICE_SELECTION_SERVICE_TRUSTED,
            DEVICE_SELECTION_SERVICE_TRUSTED_WITHOUT_SAVE,
        }
    }
}
