// Stand-in for the Bluetooth stack's native profile agents. On Windows these are the stack's
// DLL exports; here each function calls the simulated stack in BluetoothStack.dll and each
// callback receives the structures a native agent would hand over. This file is compiled into
// CommApiInterop.dll (it needs CommApiInterop's own types).
using System;
using System.Runtime.InteropServices;
using System.Text;
using BluetoothStack;

namespace CommApiInterop.TelriRio
{
    public static class SafeNativeMethods
    {
        #region codes

        public enum FUN_RETURN_CODE
        {
            SUCCESS = 0,
            FUN_RETCODE_SUCCESS = 0,
            FUN_RET_OK = 0,
            FUN_RET_BUSY = 1,
            FUN_RET_FAILED = 2,
            UNKNOWN_RETURN_ERROR = -1,
        }

        public enum REMOTE_BIP_NOTIFY : uint
        {
            RBIP_PROGRESS = BipAgent.Progress,
            RBIP_COMPLETE = BipAgent.Complete,
            RBIP_ABORTED = BipAgent.Aborted,
            RBIP_FATAL_ERROR = BipAgent.FatalError,
        }

        public static class SYS_NOTIFY_EVENT
        {
            public const uint NID_OPP_CLIENT_CONNECT = OppAgent.Connect;
            public const uint NID_OPP_CLIENT_PROGRESS = OppAgent.Progress;
            public const uint NID_OPP_CLIENT_DONE = OppAgent.Done;
            public const uint NID_OPP_CLIENT_ERROR = OppAgent.Error;
            public const uint NID_OPP_CLIENT_SUSPEND = OppAgent.Suspend;
            public const uint NID_OPP_CLIENT_SYNC_COMPLETE = OppAgent.SyncComplete;
            public const uint NID_OPP_CLIENT_SYNC_READY = OppAgent.SyncReady;
            public const uint NID_OPP_SERVER_REQCONNECT = OppAgent.ServerRequestConnect;
            public const uint NID_OPP_SERVER_FILERECEIVED = OppAgent.ServerFileReceived;
            public const uint NID_OPP_SERVER_PROGRESS = OppAgent.ServerProgress;
        }

        public enum ADV_PHONE_EVENT
        {
            UI_OPEN_WINDOW = PhoneEvent.UiOpenWindow,
            HF_EVENT_RING = PhoneEvent.Ring,
            HF_EVENT_CONNECT_ON = PhoneEvent.ConnectOn,
            HF_EVENT_CONNECT_OFF = PhoneEvent.ConnectOff,
            HF_EVENT_SERVICE_ON = PhoneEvent.ServiceOn,
            HF_EVENT_SERVICE_OFF = PhoneEvent.ServiceOff,
            HF_EVENT_CALL_CONNECT_ON = PhoneEvent.CallConnectOn,
            HF_EVENT_CALL_CONNECT_OFF = PhoneEvent.CallConnectOff,
            HF_EVENT_CALL_SETUP_ON = PhoneEvent.CallSetupOn,
            HF_EVENT_CALL_SETUP_OFF = PhoneEvent.CallSetupOff,
            HF_EVENT_DIAL_ERROR = PhoneEvent.DialError,
            HF_EVENT_INCOMING_CALL_NUMBER = PhoneEvent.IncomingCallNumber,
            HF_EVENT_BATTERY_LEVEL = PhoneEvent.BatteryLevel,
            HF_EVENT_SIGNAL_LEVEL = PhoneEvent.SignalLevel,
            HF_EVENT_REPORT_NETWORK_OPERATOR = PhoneEvent.NetworkOperator,
        }

        public enum MAPSTACKSTATE
        {
            MAP_STACK_NOCONNECTION = MapAgent.NoConnection,
            MAP_STACK_CONNECTING = MapAgent.Connecting,
            MAP_STACK_CONNECTED = MapAgent.Connected,
            MAP_STACK_DISCONNECTING = MapAgent.Disconnecting,
            MAP_COMMAND_INPROGRESS = MapAgent.InProgress,
        }

        public enum MAPSTACKDATAIND
        {
            MAP_STACKDATA_CONNECT = MapAgent.IndicatorConnect,
            MAP_STACKDATA_SUCCESS = MapAgent.IndicatorSuccess,
        }

        public enum SET_FOLDER_FLAG
        {
            FOLDER_ROOT = MapAgent.FolderRoot,
            FOLDER_DOWN = MapAgent.FolderDown,
            FOLDER_UP = MapAgent.FolderUp,
        }

        public enum MESSAGE_READSTATUS { MESSAGE_BOTH_STATUS, MESSAGE_UNREAD_STATUS, MESSAGE_READ_STATUS }
        public enum MESSAGE_PRIORITY { MESSAGE_NONHIGH_PRIORITY, MESSAGE_HIGH_PRIORITY, MESSAGE_BOTH_PRIORITY }
        public enum MESSAGE_FRACTION_REQUEST { MESSAGE_FRACTION_FIRST, MESSAGE_FRACTION_NEXT, MESSAGE_FRACTION_NONE }
        public enum MESSAGE_TRANSCODE { MESSAGE_TRANSCODE_UTF8, MESSAGE_TRANSCODE_NATIVE }

        public enum PHONEBOOKTASKMSG
        {
            PULL_PBAP_COMPLETE = PbapAgent.Complete,
            PULL_PBAP_REJECT = PbapAgent.Reject,
        }

        public enum SAPTASKMSG
        {
            PULL_SAP_APPROVE = SapAgent.Approve,
            PULL_SAP_COMPLETE = SapAgent.Complete,
            PULL_SAP_REJECT = SapAgent.Reject,
        }

        #endregion

        #region structs

        [StructLayout(LayoutKind.Sequential)]
        public struct BD_ADDR
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] addr;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Bip_EventData
        {
            public ulong total;
            public ulong cur;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Opp_EventData
        {
            public ulong total;
            public ulong current;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HfPhoneParms
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] CallNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] NetworkOperator;
            public int BatteryLevel;
            public int SignalLevel;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HfPhoneInfo
        {
            public ADV_PHONE_EVENT phoneEvent;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] address;
            public HfPhoneParms parms;

            public override string ToString()
            {
                return phoneEvent.ToString();
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MAP_MSG_STACKEVENT
        {
            public MAPSTACKSTATE state;
            public MAPSTACKDATAIND indicator;
            public byte opcode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string name;
        }

        public struct MapConnectParam { public byte[] target; }
        public struct MapDisconnectParam { public byte[] target; }
        public struct MapSetFolderParam { public SET_FOLDER_FLAG flag; public string SubFolderName; }

        public struct MapGetMessageListingParam
        {
            public ushort nMaxListCount;
            public ushort nListStartOffset;
            public uint nParameterMask;
            public MESSAGE_READSTATUS readStatusFilter;
            public MESSAGE_PRIORITY priorityFilter;
            public byte nSubjectLength;
            public string filepath;
        }

        public struct MapGetFolderListingParam
        {
            public ushort nListStartOffset;
            public ushort nMaxListCount;
            public string filepath;
        }

        public struct MapGetMessageParam
        {
            public string MessageName;
            public bool bGetAttachment;
            public MESSAGE_FRACTION_REQUEST fraction;
            public MESSAGE_TRANSCODE transCode;
            public string filepath;
        }

        public struct SetMessageStatusParam { public string MessageName; public int bValue; }
        public struct DeleteMessageParam { public string MessageName; public int bValue; }

        [StructLayout(LayoutKind.Sequential)]
        public struct PBAP_PHONEBOOK_MSG
        {
            public PHONEBOOKTASKMSG message;
            public Guid guidTask;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SAP_TASK_MSG
        {
            public SAPTASKMSG message;
            public Guid guidTask;

            public override string ToString()
            {
                return message + " " + guidTask;
            }
        }

        #endregion

        #region callbacks

        public delegate void AppSvrNotificationHandler(ref CommApi.NotifyInfo info, IntPtr pContext);
        public delegate void AppSvrNotifyHandler(IntPtr param, uint size, IntPtr pContext);
        public delegate void BipNotifyAction(uint eventType, ref Bip_EventData data);
        public delegate uint UIEventProcDelegate(IntPtr data, uint dataLen);
        public delegate bool PhoneCallNotifyAction(IntPtr data, uint dataSize);
        public delegate void HidNotifyAction(uint eventType, IntPtr data, uint dataLen);
        public delegate void NotificationDelegate(int centerIndex, int rssIndex);
        public delegate void LeNotificationDelegate(IntPtr data);
        public delegate void fpMapEvent(ref MAP_MSG_STACKEVENT msg);
        public delegate void OppNotifyAction(uint eventType, ref Opp_EventData data);
        public delegate void PbapNotifyAction(ref PBAP_PHONEBOOK_MSG msg);
        public delegate void SapNotifyAction(ref SAP_TASK_MSG msg);

        /// <summary>Copies a structure into native memory for the length of a callback, as an agent hands it over.</summary>
        private static void WithNative<T>(T value, Action<IntPtr, uint> callback)
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(value, ptr, false);
                callback(ptr, (uint)size);
            }
            finally
            {
                Marshal.DestroyStructure(ptr, typeof(T));
                Marshal.FreeHGlobal(ptr);
            }
        }

        private static void WithNative(byte[] data, Action<IntPtr, uint> callback)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Math.Max(1, data.Length));
            try
            {
                Marshal.Copy(data, 0, ptr, data.Length);
                callback(ptr, (uint)data.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        private static byte[] Bytes<T>(T value)
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] data = new byte[size];
            WithNative(value, (ptr, length) => Marshal.Copy(ptr, data, 0, size));
            return data;
        }

        private static byte[] Padded(string text, int size)
        {
            byte[] data = new byte[size];
            byte[] utf8 = Encoding.UTF8.GetBytes(text ?? "");
            Array.Copy(utf8, data, Math.Min(size - 1, utf8.Length));
            return data;
        }

        #endregion

        #region AppSvr

        private static readonly IntPtr[] _appSvrHandlers = new IntPtr[9];

        public static void AppSvr_Initialize() { }
        public static void AppSvr_Uninitilzie() { }

        public static void AppSvr_RegisterNotification(IntPtr fnPtr, IntPtr ctx)
        {
            if (fnPtr == IntPtr.Zero)
            {
                AppSvrAgent.RegisterNotify(null);
                return;
            }
            AppSvrNotificationHandler handler = (AppSvrNotificationHandler)Marshal.GetDelegateForFunctionPointer(fnPtr, typeof(AppSvrNotificationHandler));
            AppSvrAgent.RegisterNotify((id, uuid, addr, fileName, pathName) =>
            {
                CommApi.NotifyInfo info = new CommApi.NotifyInfo
                {
                    notifyId = id,
                    uuid = uuid,
                    trayInfo = new CommApi.TrayInfo
                    {
                        addr = new CommApi.BD_ADDR { addr = addr },
                        localAddr = new CommApi.BD_ADDR { addr = Stack.LocalAddress },
                        fileName = fileName,
                        pathName = pathName,
                    },
                };
                handler(ref info, ctx);
            });
        }

        private static void RegisterAppSvr(int kind, IntPtr fnPtr, IntPtr ctx)
        {
            _appSvrHandlers[kind] = fnPtr;
            if (fnPtr == IntPtr.Zero)
            {
                AppSvrAgent.Register(kind, null);
                return;
            }
            AppSvrNotifyHandler handler = (AppSvrNotifyHandler)Marshal.GetDelegateForFunctionPointer(fnPtr, typeof(AppSvrNotifyHandler));
            AppSvrAgent.Register(kind, data => WithNative(data, (ptr, size) => handler(ptr, size, ctx)));
        }

        public static void AppSvr_LoadedModuleRegisterNotification(IntPtr fnPtr, IntPtr ctx) { RegisterAppSvr(AppSvrAgent.LoadedModules, fnPtr, ctx); }
        public static void AppSvr_RegisterDeviceUnavailableNotification(IntPtr fnPtr, IntPtr ctx) { RegisterAppSvr(AppSvrAgent.DeviceUnavailable, fnPtr, ctx); }
        public static void AppSvr_RegisterDeviceEnabledNotification(IntPtr fnPtr, IntPtr ctx) { RegisterAppSvr(AppSvrAgent.DeviceEnabled, fnPtr, ctx); }
        public static void AppSvr_RegisterDeviceDisabledNotification(IntPtr fnPtr, IntPtr ctx) { RegisterAppSvr(AppSvrAgent.DeviceDisabled, fnPtr, ctx); }
        public static void AppSvr_RegisterRemoveDeviceNotification(IntPtr fnPtr, IntPtr ctx) { RegisterAppSvr(AppSvrAgent.RemoveDevice, fnPtr, ctx); }
        public static void AppSvr_RegisterAddDeviceNotification(IntPtr fnPtr, IntPtr ctx) { RegisterAppSvr(AppSvrAgent.AddDevice, fnPtr, ctx); }
        public static void AppSvr_RegisterRadioOnNotification(IntPtr fnPtr, IntPtr ctx) { RegisterAppSvr(AppSvrAgent.RadioOn, fnPtr, ctx); }
        public static void AppSvr_RegisterRadioOffNotification(IntPtr fnPtr, IntPtr ctx) { RegisterAppSvr(AppSvrAgent.RadioOff, fnPtr, ctx); }

        public static bool IsBluetoothInterfaceDisabled() { return !Stack.RadioOn; }

        #endregion

        #region CombineAgent

        public static void CA_Initialize() { }
        public static void CA_Unintialize() { }

        public static Guid CA_RegisterUIEvtCallback(UIEventProcDelegate callback)
        {
            return CombineAgent.RegisterUi(data =>
            {
                uint result = 0;
                WithNative(data, (ptr, size) => result = callback(ptr, size));
                return result;
            });
        }

        public static void CA_DeregisterUIEvtCallback(Guid id) { CombineAgent.DeregisterUi(id); }

        public static void CA_OnUICommand(AudioCmd cmd) { CombineAgent.OnUiCommand(Bytes(cmd)); }

        public static Guid CA_RegisterPhoneCallCallback(PhoneCallNotifyAction callback)
        {
            return CombineAgent.RegisterPhoneCall(e =>
            {
                HfPhoneInfo info = new HfPhoneInfo
                {
                    phoneEvent = (ADV_PHONE_EVENT)e.Event,
                    address = e.Raw8,
                    parms = new HfPhoneParms
                    {
                        CallNumber = Padded(e.CallNumber, 32),
                        NetworkOperator = Padded(e.NetworkOperatorName, 32),
                        BatteryLevel = e.Battery,
                        SignalLevel = e.Signal,
                    },
                };
                WithNative(info, (ptr, size) => callback(ptr, size));
            });
        }

        public static void CA_DeregisterPhoneCallCallback(Guid id) { CombineAgent.DeregisterPhoneCall(id); }

        public static bool CA_HandsfreeDialPhoneNumber(string number, byte[] raw8) { return CombineAgent.Dial(number, raw8); }
        public static bool CA_HandsfreeAnswerCall(byte[] raw8) { return CombineAgent.AnswerCall(raw8); }
        public static bool CA_HandsfreeHangUp(byte[] raw8) { return CombineAgent.HangUp(raw8); }
        public static bool CA_HandsfreeGetBatteryLevel(byte[] raw8) { return CombineAgent.GetBatteryLevel(raw8); }
        public static bool CA_HandsfreeGetSignalLevel(byte[] raw8) { return CombineAgent.GetSignalLevel(raw8); }
        public static bool CA_HandsfreeGetNetworkOperator(byte[] raw8) { return CombineAgent.GetNetworkOperator(raw8); }
        public static bool CA_HandsfreeDtmf(byte code, byte[] raw8) { return CombineAgent.Dtmf(code, raw8); }

        #endregion

        #region BIP and OPP

        private static int _bipUsers, _oppUsers;

        public static FUN_RETURN_CODE Bip_Initialize() { _bipUsers++; return FUN_RETURN_CODE.SUCCESS; }

        public static FUN_RETURN_CODE Bip_Uninitialize()
        {
            return --_bipUsers >= 0 ? FUN_RETURN_CODE.SUCCESS : FUN_RETURN_CODE.FUN_RET_FAILED;
        }

        public static FUN_RETURN_CODE Bip_RegisterNotification(BipNotifyAction action)
        {
            BipAgent.Register(action == null ? (Action<uint, ulong, ulong>)null : (e, total, cur) =>
            {
                Bip_EventData data = new Bip_EventData { total = total, cur = cur };
                action(e, ref data);
            });
            return FUN_RETURN_CODE.SUCCESS;
        }

        public static FUN_RETURN_CODE Bip_SendFile(string path, BD_ADDR address)
        {
            return BipAgent.Send(path, address.addr) ? FUN_RETURN_CODE.SUCCESS : FUN_RETURN_CODE.FUN_RET_BUSY;
        }

        public static FUN_RETURN_CODE Bip_Abort() { BipAgent.Abort(); return FUN_RETURN_CODE.SUCCESS; }

        public static FUN_RETURN_CODE Opp_Initialize() { _oppUsers++; return FUN_RETURN_CODE.FUN_RET_OK; }

        public static FUN_RETURN_CODE Opp_Uninitialize()
        {
            return --_oppUsers >= 0 ? FUN_RETURN_CODE.FUN_RET_OK : FUN_RETURN_CODE.FUN_RET_FAILED;
        }

        public static FUN_RETURN_CODE Opp_RegisterNotification(OppNotifyAction action)
        {
            OppAgent.Register(action == null ? (Action<uint, ulong, ulong>)null : (e, total, current) =>
            {
                Opp_EventData data = new Opp_EventData { total = total, current = current };
                action(e, ref data);
            });
            return FUN_RETURN_CODE.FUN_RET_OK;
        }

        public static FUN_RETURN_CODE Opp_Push(BD_ADDR address, string path)
        {
            return OppAgent.Push(address.addr, path) ? FUN_RETURN_CODE.FUN_RET_OK : FUN_RETURN_CODE.FUN_RET_BUSY;
        }

        public static FUN_RETURN_CODE Opp_Abort() { OppAgent.Abort(); return FUN_RETURN_CODE.FUN_RET_OK; }

        public static FUN_RETURN_CODE Opp_Pause()
        {
            if (!OppAgent.Busy) return FUN_RETURN_CODE.FUN_RET_FAILED;
            OppAgent.Pause();
            return FUN_RETURN_CODE.FUN_RET_OK;
        }

        #endregion

        #region PBAP and SAP

        public static FUN_RETURN_CODE Pbap_Initialize() { return FUN_RETURN_CODE.FUN_RET_OK; }
        public static FUN_RETURN_CODE Pbap_UnInitialize() { return FUN_RETURN_CODE.FUN_RET_OK; }

        public static FUN_RETURN_CODE Pbap_RegisterNotification(PbapNotifyAction action)
        {
            PbapAgent.Register(action, (message, task) =>
            {
                PBAP_PHONEBOOK_MSG msg = new PBAP_PHONEBOOK_MSG { message = (PHONEBOOKTASKMSG)message, guidTask = task };
                action(ref msg);
            });
            return FUN_RETURN_CODE.FUN_RET_OK;
        }

        public static FUN_RETURN_CODE Pbap_UnRegisterNotification(PbapNotifyAction action)
        {
            PbapAgent.Unregister(action);
            return FUN_RETURN_CODE.FUN_RET_OK;
        }

        public static FUN_RETURN_CODE Pbap_PullPhoneBook(BD_ADDR address, string folder, ref Guid taskId)
        {
            return PbapAgent.Pull(address.addr, folder, out taskId) ? FUN_RETURN_CODE.FUN_RET_OK : FUN_RETURN_CODE.FUN_RET_BUSY;
        }

        public static FUN_RETURN_CODE Sap_Initialize() { return FUN_RETURN_CODE.FUN_RET_OK; }
        public static FUN_RETURN_CODE Sap_UnInitialize() { return FUN_RETURN_CODE.FUN_RET_OK; }

        public static FUN_RETURN_CODE Sap_RegisterNotification(SapNotifyAction action)
        {
            SapAgent.Register(action, (message, task) =>
            {
                SAP_TASK_MSG msg = new SAP_TASK_MSG { message = (SAPTASKMSG)message, guidTask = task };
                action(ref msg);
            });
            return FUN_RETURN_CODE.FUN_RET_OK;
        }

        public static FUN_RETURN_CODE Sap_UnRegisterNotification(SapNotifyAction action)
        {
            SapAgent.Unregister(action);
            return FUN_RETURN_CODE.FUN_RET_OK;
        }

        public static FUN_RETURN_CODE Sap_GetSIMContacts(BD_ADDR address, string folder, ref Guid taskId)
        {
            return SapAgent.GetSimContacts(address.addr, folder, out taskId) ? FUN_RETURN_CODE.FUN_RET_OK : FUN_RETURN_CODE.FUN_RET_BUSY;
        }

        #endregion

        #region MAP

        private static FUN_RETURN_CODE Map(bool done) { return done ? FUN_RETURN_CODE.FUN_RETCODE_SUCCESS : FUN_RETURN_CODE.FUN_RET_FAILED; }

        public static FUN_RETURN_CODE Map_Initialize() { return FUN_RETURN_CODE.FUN_RETCODE_SUCCESS; }
        public static FUN_RETURN_CODE Map_UnInitialize() { return FUN_RETURN_CODE.FUN_RETCODE_SUCCESS; }

        public static FUN_RETURN_CODE Map_RegisterNotification(fpMapEvent action)
        {
            MapAgent.Register((state, indicator, opcode, name) =>
            {
                MAP_MSG_STACKEVENT msg = new MAP_MSG_STACKEVENT { state = (MAPSTACKSTATE)state, indicator = (MAPSTACKDATAIND)indicator, opcode = opcode, name = name };
                action(ref msg);
            });
            return FUN_RETURN_CODE.FUN_RETCODE_SUCCESS;
        }

        public static FUN_RETURN_CODE Map_UnRegisterNotification(fpMapEvent action)
        {
            MapAgent.Register(null);
            return FUN_RETURN_CODE.FUN_RETCODE_SUCCESS;
        }

        public static FUN_RETURN_CODE MAP_Connect(ref MapConnectParam p) { return Map(MapAgent.Connect(p.target)); }
        public static FUN_RETURN_CODE MAP_Disconnect(ref MapDisconnectParam p) { return Map(MapAgent.Disconnect(p.target)); }
        public static FUN_RETURN_CODE MAP_SetFolder(ref MapSetFolderParam p) { return Map(MapAgent.SetFolder((int)p.flag, p.SubFolderName)); }
        public static FUN_RETURN_CODE MAP_GetMessageListing(ref MapGetMessageListingParam p) { return Map(MapAgent.GetMessageListing(p.filepath, p.nListStartOffset, p.nMaxListCount, (int)p.priorityFilter)); }
        public static FUN_RETURN_CODE MAP_GetFolderListing(ref MapGetFolderListingParam p) { return Map(MapAgent.GetFolderListing(p.filepath, p.nListStartOffset, p.nMaxListCount)); }
        public static FUN_RETURN_CODE MAP_GetMessage(ref MapGetMessageParam p) { return Map(MapAgent.GetMessage(p.MessageName, p.filepath)); }
        public static FUN_RETURN_CODE MAP_SetMessageStatus(ref SetMessageStatusParam p) { return Map(MapAgent.SetMessageStatus(p.MessageName, p.bValue)); }
        public static FUN_RETURN_CODE MAP_DeleteMessage(ref DeleteMessageParam p) { return Map(MapAgent.DeleteMessage(p.MessageName)); }

        #endregion

        #region HID, LE and the signal icon

        public static void Hid_Initialize() { }
        public static void Hid_Uninitialize() { }

        public static void Hid_RegisterEventCallback(HidNotifyAction action)
        {
            HidAgent.Register(action == null ? (Action<uint, int, byte[]>)null : (eventType, hidEvent, plain6) =>
            {
                CommApi.HidEvt evt = new CommApi.HidEvt { Event = new CommApi.HidEvent { btEvent = hidEvent, btAddr = new CommApi.BD_ADDR { addr = plain6 } } };
                WithNative(evt, (ptr, size) => action(eventType, ptr, size));
            });
        }

        public static void Hid_Connect(Win32.BLUETOOTH_ADDRESS addr) { HidAgent.Connect(addr.rgBytes); }
        public static void Hid_Disconnect(Win32.BLUETOOTH_ADDRESS addr) { HidAgent.Disconnect(addr.rgBytes); }
        public static void Hid_SetSwitchToRemote(Win32.BLUETOOTH_ADDRESS addr) { HidAgent.SetRemote(addr.rgBytes); }
        public static void Hid_SetSwitchToLocal(Win32.BLUETOOTH_ADDRESS addr) { HidAgent.SetLocal(addr.rgBytes); }
        public static void Hid_GetSwitchStatus(Win32.BLUETOOTH_ADDRESS addr) { HidAgent.GetSwitchStatus(addr.rgBytes); }
        public static void Hid_GetStatus(Win32.BLUETOOTH_ADDRESS addr) { HidAgent.GetStatus(addr.rgBytes); }

        public static void LE_Initialize() { }
        public static void LE_Uninitialize() { LeAgent.Register(null); }

        public static void LE_RegisterEventCallback(LeNotificationDelegate action)
        {
            LeAgent.Register(action == null ? (Action<byte[]>)null : record => WithNative(record, (ptr, size) => action(ptr)));
        }

        private static FUN_RETURN_CODE Le(Win32.BLUETOOTH_ADDRESS addr, Func<LeAgent.LeSettings, bool> command)
        {
            return LeAgent.Command(addr.rgBytes, command) == LeAgent.Ok ? FUN_RETURN_CODE.FUN_RET_OK : FUN_RETURN_CODE.FUN_RET_FAILED;
        }

        public static FUN_RETURN_CODE LE_EnableFindMe(Win32.BLUETOOTH_ADDRESS addr) { return Le(addr, s => s.FindMe = true); }
        public static FUN_RETURN_CODE LE_EnableProximity(Win32.BLUETOOTH_ADDRESS addr) { return Le(addr, s => s.Proximity = true); }
        public static FUN_RETURN_CODE LE_DisableFindMe(Win32.BLUETOOTH_ADDRESS addr) { return Le(addr, s => !(s.FindMe = false)); }
        public static FUN_RETURN_CODE LE_DisableProximity(Win32.BLUETOOTH_ADDRESS addr) { return Le(addr, s => !(s.Proximity = false)); }
        public static FUN_RETURN_CODE LE_GetStatus(Win32.BLUETOOTH_ADDRESS addr) { return Le(addr, s => true); }
        public static FUN_RETURN_CODE LE_IsRemoteDeviceSupportLE(Win32.BLUETOOTH_ADDRESS addr) { return Le(addr, s => true); }
        public static FUN_RETURN_CODE LE_IsProximityEnabled(Win32.BLUETOOTH_ADDRESS addr) { return Le(addr, s => s.Proximity); }
        public static FUN_RETURN_CODE LE_DisableUnlockFeature(Win32.BLUETOOTH_ADDRESS addr) { return Le(addr, s => !(s.Unlock = false)); }
        public static FUN_RETURN_CODE LE_IsUnlockFeatureEnabled(Win32.BLUETOOTH_ADDRESS addr) { return Le(addr, s => s.Unlock); }
        public static FUN_RETURN_CODE LE_SetFindMeAlertLevel(Win32.BLUETOOTH_ADDRESS addr, uint level) { return Le(addr, s => { s.FindMeLevel = level; return true; }); }
        public static FUN_RETURN_CODE LE_SetProximityRange(Win32.BLUETOOTH_ADDRESS addr, uint range) { return Le(addr, s => { s.ProximityRange = range; return true; }); }
        public static FUN_RETURN_CODE LE_SetProximityAlertLevel(Win32.BLUETOOTH_ADDRESS addr, uint level) { return Le(addr, s => { s.ProximityLevel = level; return true; }); }

        public static FUN_RETURN_CODE LE_GetFindMeAlertLevel(Win32.BLUETOOTH_ADDRESS addr, ref uint level)
        {
            uint value = 0;
            FUN_RETURN_CODE code = Le(addr, s => { value = s.FindMeLevel; return true; });
            level = value;
            return code;
        }

        public static FUN_RETURN_CODE LE_GetProximityRange(Win32.BLUETOOTH_ADDRESS addr, ref uint range)
        {
            uint value = 0;
            FUN_RETURN_CODE code = Le(addr, s => { value = s.ProximityRange; return true; });
            range = value;
            return code;
        }

        public static FUN_RETURN_CODE LE_GetProximityAlertLevel(Win32.BLUETOOTH_ADDRESS addr, ref uint level)
        {
            uint value = 0;
            FUN_RETURN_CODE code = Le(addr, s => { value = s.ProximityLevel; return true; });
            level = value;
            return code;
        }

        /// <summary>Writes { UInt32 count; UInt32[31] profiles } into the caller's buffer.</summary>
        private static FUN_RETURN_CODE WriteProfiles(IntPtr data, uint[] profiles)
        {
            if (data == IntPtr.Zero) return FUN_RETURN_CODE.FUN_RET_FAILED;
            Marshal.WriteInt32(data, profiles.Length);
            for (int i = 0; i < profiles.Length; i++)
                Marshal.WriteInt32(data, 4 + 4 * i, (int)profiles[i]);
            return FUN_RETURN_CODE.FUN_RET_OK;
        }

        public static FUN_RETURN_CODE LE_GetLocalSupportedProfiles(IntPtr data) { return WriteProfiles(data, LeAgent.Profiles); }

        public static FUN_RETURN_CODE LE_GetRemoteSupportedProfiles(Win32.BLUETOOTH_ADDRESS addr, IntPtr data)
        {
            RemoteDevice device = Stack.FindRaw8(addr.rgBytes);
            return device == null ? FUN_RETURN_CODE.FUN_RET_FAILED : WriteProfiles(data, LeAgent.RemoteProfiles(device));
        }

        /// <summary>
        /// The unlock request: the stack asks the user for the password itself, so the handle the
        /// caller gives is not written to. It turns the device's unlock on and reports success as
        /// 1; a device without low energy fails.
        /// </summary>
        public static FUN_RETURN_CODE GetUserPassword(Win32.BLUETOOTH_ADDRESS addr, IntPtr data)
        {
            return Le(addr, s => s.Unlock = true) == FUN_RETURN_CODE.FUN_RET_OK ? (FUN_RETURN_CODE)1 : FUN_RETURN_CODE.FUN_RET_FAILED;
        }

        public static void Initialize(Win32.BLUETOOTH_ADDRESS addr) { IconAgent.Initialize(addr.rgBytes); }
        public static void Uninitialize() { IconAgent.Uninitialize(); }

        public static void RegisterNotification(NotificationDelegate action)
        {
            IconAgent.Register(action == null ? (Action<int, int>)null : (center, rss) => action(center, rss));
        }

        #endregion
    }
}
