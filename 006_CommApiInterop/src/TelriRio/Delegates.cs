using System;

namespace CommApiInterop.TelriRio
{
    public delegate void AppSvrNotificationHandlerProc(ref CommApi.NotifyInfo info, IntPtr pContext);
    public delegate void AppSvrNotifyHandlerProc(IntPtr param, uint size, IntPtr pContext);
    public delegate void OnAudioEventDelegate(IntPtr data, uint dataLen);
    public delegate void OnHidEventDelegate(uint eventType, IntPtr data, uint dataLen);
    public delegate void OnLeEventDelegate(IntPtr data);
    public delegate void OnIconEventDelegate(int centerIndex, int rssIndex);

    public delegate void SendFileCompletedEventHandler(object sender, SendFileCompletedEventArgs e);
    public delegate void SendFileProgressChangedEventHandler(object sender, SendFileProgressChangedEventArgs e);
    public delegate void HandsfreeOpenEventHandler(object sender, HandsfreeOpenEventArgs e);
    public delegate void HandsfreeStatusChangedEventHandler(object sender, HandsfreeStatusChangedEventArgs e);
    public delegate void HandsfreePropertyChangedEventHandler(object sender, HandsfreePropertyChangedEventArgs e);
    public delegate void PullSapArchiveCompletedEventHandler(object sender, PullSapArchiveCompletedEventArgs e);
    public delegate void PullPbapArchiveCompletedEventHandler(object sender, PullPbapArchiveCompletedEventArgs e);
    public delegate void PullMapArchiveCompletedEventHandler(object sender, PullMapArchiveCompletedEventArgs e);
    public delegate void ConnectMapCompletedEventHandler(object sender, EventArgs e);
    public delegate void DisconnectMapCompletedEventHandler(object sender, EventArgs e);
    public delegate void SetMapFolderCompletedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// The handsfree connection and call states. The ViewModels read some of them under other
    /// names: Connected is Waiting, Disconnected is Pending and IncomingCall is Ringing.
    /// </summary>
    public enum HandsfreeStatus
    {
        Pending,
        Connecting,
        Waiting,
        Ringing,
        Setupping,
        Calling,
        Talking,
        Disconnected = Pending,
        Connected = Waiting,
        IncomingCall = Ringing,
    }

    public enum HandsfreeServiceStatus
    {
        Off,
        On,
    }

    public enum HandsfreeProperty
    {
        SignalLevel,
        BatteryLevel,
        NetworkOperator,
        ServiceStatus,
        PhoneNumber,
    }

    /// <summary>
    /// The kind of a MAP result. MapClient sets the first three names; the message tasks read
    /// them under the other names, which are equal values.
    /// </summary>
    public enum MapCategory
    {
        FolderList,
        MessageList,
        Message,
        MAP_FOLDER_NORMAL = FolderList,
        MAP_MSGLIST_NORMAL = MessageList,
        MAP_MESSAGE_NORMAL = Message,
        CATEGORY_FLODLER_LIST = FolderList,
        CATEGORY_MSG_LIST = MessageList,
        CATEGORY_INBOX_MSG = Message,
    }

    public enum PbapCategory
    {
        Contact,
        DialedCall,
        MissedCall,
        ReceivedCall,
        SimContact,
        SimDialedCall,
        SimMissedCall,
        SimReceivedCall,
    }
}
