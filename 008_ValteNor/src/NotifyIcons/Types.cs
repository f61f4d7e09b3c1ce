using CommApiInterop;

namespace ValteNor.NotifyIcons
{
    /// <summary>The kind of a tray notice, as NotifyIconService queues it.</summary>
    public enum NotifyInfoType
    {
        OPERATIONPOPMSGTYPE_PERMISSION = 1,
        OPERATIONPOPMSGTYPE_CONNECTED = 2,
        OPERATIONPOPMSGTYPE_FINISHED = 3,
        OPERATIONPOPMSGTYPE_BLUETOOTHINFO = 4,
    }

    /// <summary>The kind of a tray notice, as the notice queue reads it: the same values as NotifyInfoType.</summary>
    public enum SystemTrayIconEvent
    {
        EVENT_PERMISSION = NotifyInfoType.OPERATIONPOPMSGTYPE_PERMISSION,
        EVENT_CONNECTED = NotifyInfoType.OPERATIONPOPMSGTYPE_CONNECTED,
        EVENT_COMPLETE = NotifyInfoType.OPERATIONPOPMSGTYPE_FINISHED,
        WIDCOMM_REPLACE_MICROSOFT = NotifyInfoType.OPERATIONPOPMSGTYPE_BLUETOOTHINFO,
    }

    /// <summary>The stack's notice ids (CommApi.NotifyInfo.notifyId).</summary>
    public enum NotifyRequestType
    {
        NOTIFY_REQUEST_PERMISSION = 0,
        NOTIFY_REQUEST_CONNECTED = 1,
        NOTIFY_REQUEST_COMPLETE = 2,
        NOTIFY_REQUEST_UNDISCOVERABLE = 3,
    }

    public enum PermissionChoice
    {
        PERMISSION_NULL,
        PERMISSION_ALWAYS,
        PERMISSION_ONLY_CURRENT,
        PERMISSION_FOR_AWHILE,
        PERMISSION_DENY,
    }

    public struct UserPermission
    {
        public PermissionChoice Choice;
        public ulong TimeChoiceInSecond;
    }

    /// <summary>The adapter and the device a permission notice is about.</summary>
    public class PermissionRequestExtension
    {
        public CommApi.BD_ADDR localAddr;
        public CommApi.BD_ADDR addr;
    }
}
