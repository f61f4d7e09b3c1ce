/*
 * Drives a Bluetooth MAP session with a remote device through a native library, turning each call
 * into a native request and each native notification into a .NET event. The constructor
 * initializes the library and registers a callback. ConnectMapAsync, SetMapFolderAsync and the
 * Update, SetMsgStatus and DeleteMsg methods only start requests, and they throw if the native
 * call refuses them. Results come back through OnRemoteMapNotify, which posts them to the context
 * captured at construction. There OnMapNotify commits the folder cursor or builds a MapArchive
 * from the file the stack reported, and raises the matching completion event. Dispose disconnects
 * a recorded device, unregisters the callback and uninitializes the library.
 */
namespace CommApiInterop.TelriRio
{
    using System;
    using System.Threading;

    /// <summary>
    /// Provides the functionality of MapClient. 
    /// </summary>
    /// <example>
    /// <code>
    /// var MapClient = new MapClient();
    /// MapClient.PullMapArchiveCompleted += OnPullMapArchiveCompleted;
    /// MapClient.ConnectMapCompleted += OnConnectMapCompleted;
    /// MapClient.DisconnectMapCompleted += OnDisconnectMapCompleted;
    /// MapClient.SetMapFolderCompleted += OnSetMapFolderCompleted;
    /// try
    /// {
    ///     MapClient.ConnectMapAsync(new ConnectMapPara() { plain6BluetoothAddress = test6Bytes });
    ///     MapClient.SetMapFolderAsync(new SetFolderPara() { plain6BluetoothAddress = test6Bytes, currentnodeName = "telecom", parentnodeName = "Root" });
    /// }
    /// catch(ArgumentNullException e)
    /// {
    ///     Console.WriteLine(e.ToString());
    /// }
    ///
    /// private void OnConnectMapCompleted(object sender, EventArgs e)
    /// {
    ///     Debug.WriteLine("Receive Map Connected Event!");
    ///     waitEvent.Set(); // set synchronous event
    /// }
    ///
    /// private void OnDisconnectMapCompleted(object sender, EventArgs e)
    /// {
    ///     Debug.WriteLine("Receive Map Disconnected Event!");
    ///     waitEvent.Set(); // set synchronous event
    /// }
    ///
    /// private void OnSetMapFolderCompleted(object sender, EventArgs e)
    /// {
    ///     Debug.WriteLine("Receive Map Set Folder Event!");
    ///     waitEvent.Set(); // set synchronous event
    /// }
    /// </code>
    /// </example>
    public sealed class MapClient : IDisposable
    {
        /// <summary>
        /// Native callback delegate, kept in a field so it stays reachable while the library holds
        /// a pointer to it, and passed again to Map_UnRegisterNotification in Dispose.
        /// </summary>
        private SafeNativeMethods.fpMapEvent _action;
        /// <summary>
        /// Node name that SetMapFolderAsync treats as the root; requesting it always sends a root
        /// jump, whatever the cursor.
        /// </summary>
        private string _rootFolderName = "Root";
        /// <summary>
        /// Address stored by ConnectMapAsync; Dispose disconnects it when it holds 6 bytes.
        /// </summary>
        private byte[] _deviceaddr;
        /// <summary>
        /// Latest request record, replaced by each Update, SetMsgStatus and DeleteMsg call; its
        /// FilePath is where OnMapNotify looks up the archive for opcodes 2, 3 and 4.
        /// </summary>
        private PullMapArchiveRequest _pullMapArchiveRequest;
        /// <summary>
        /// filePath, folderListPath and msgListPath are set in the constructor; the two listing
        /// paths are assigned only when the documents path contains a colon, otherwise they stay
        /// null and filePath keeps whatever GetMAPPath returned.
        /// </summary>
        private string folderListPath;
        private string msgListPath;
        private string filePath;
        private string msgPath;
        /// <summary>
        /// Folder cursor: the node the device is taken to be in and its parent, starting at Root
        /// with no parent. It changes only when an opcode 1 success notification arrives.
        /// </summary>
        private string cursorNodeName = "Root";
        private string cursorParentNodeName = string.Empty;
        /// <summary>
        /// Target of the last SetMapFolderAsync call, copied into the cursor when a set-folder
        /// success arrives; there is one pair of fields, so a completion commits whichever target
        /// was requested last.
        /// </summary>
        private string futureCursorNodeName = string.Empty;
        private string futureCursorParentNodeName = string.Empty;
        private ManualResetEvent waitEvent = new ManualResetEvent(false);
        private bool _disposed;

        /// <summary>
        /// Context of the thread that created the instance; native notifications are posted to it
        /// so the events are raised there.
        /// </summary>
        private SynchronizationContext SynchronizationContext { get; set; }





        /// <summary>
        /// Provides a MapClient instance.
        /// </summary>
        public MapClient()
        {
            // Captured from the constructing thread, so create the client on the thread that
            // should receive the completion events.
            this.SynchronizationContext = SynchronizationContext.Current;
            filePath = GetMAPPath();
            // GetMAPPath yields an empty string on any failure, and the colon test skips the
            // folder setup in that case. For example, C:\Users\a\Documents becomes
            // C:\Users\a\Documents\BTMAPInfo, and both listing XML files are placed under it.
            if (filePath.Contains(":"))
            {
                filePath = filePath + "\\BTMAPInfo";
                if (!System.IO.Directory.Exists(filePath))
                {
                    System.IO.Directory.CreateDirectory(filePath);
                }
                folderListPath = filePath + "\\Mapgetfolderlisting.xml";
                msgListPath = filePath + "\\Mapgetmsglisting.xml";
            }

            // Initialization must succeed before notifications are registered; a failure here
            // throws and leaves nothing for the finalizer to undo.
            SafeNativeMethods.FUN_RETURN_CODE result_code = SafeNativeMethods.Map_Initialize();

            if (result_code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RETCODE_SUCCESS)
            {
                GC.SuppressFinalize(this);
                throw new TelriRioException("Unable to initialize the MAP.", result_code);
            }

            _action = new SafeNativeMethods.fpMapEvent(this.OnRemoteMapNotify);

            result_code = SafeNativeMethods.Map_RegisterNotification(_action);

            // A failed registration undoes the initialization here, because the finalizer is
            // suppressed and will not run Dispose for this object.
            if (result_code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RETCODE_SUCCESS)
            {
                SafeNativeMethods.Map_UnInitialize();
                GC.SuppressFinalize(this);
                throw new TelriRioException("Unable to register notification the MAP.", result_code);
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="MapClient"/> class.
        /// </summary>
        ~MapClient()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Reads the current user's Personal shell-folder path from the registry. Any exception,
        /// such as a missing key or a value that is not a string (the default 0 fails the cast), is
        /// swallowed and yields an empty string.
        /// </summary>
        public string GetMAPPath()
        {
            string mapdefaultpath = string.Empty;
            try
            {
                string path = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";  
                string key = "Personal";  
                Microsoft.Win32.RegistryKey rkCU = Microsoft.Win32.Registry.CurrentUser;  
                Microsoft.Win32.RegistryKey rkSub = rkCU.OpenSubKey(path);  
                mapdefaultpath = (string)rkSub.GetValue(key,0);
            }
            catch(Exception)
            {
            }
            return mapdefaultpath;
        }

        /// <summary>
        /// Occurs when the remote map client pull achive from device completion.
        /// </summary>
        public event PullMapArchiveCompletedEventHandler PullMapArchiveCompleted;

        /// <summary>
        /// Occurs when the remote map client connect to the map completion.
        /// </summary>
        public event ConnectMapCompletedEventHandler ConnectMapCompleted;

        /// <summary>
        /// Occurs when the remote map client disconnect to the map completion.
        /// </summary>
        public event DisconnectMapCompletedEventHandler DisconnectMapCompleted;

        /// <summary>
        /// Occurs when the remote map client set folder completion.
        /// </summary>
        public event SetMapFolderCompletedEventHandler SetMapFolderCompleted;

        /// <summary>
        /// Start connecting the Map to the device.
        /// </summary>
        /// <param name="para">Connect Map Parameter.</param>
        public void ConnectMapAsync(object para)
        {
            // Only the address is validated, for presence and a length of 6. The native call
            // merely starts the connection; success is reported later by ConnectMapCompleted when
            // the stack sends a connect indicator.
            ConnectMapPara MyPara = para as ConnectMapPara;
            if (MyPara.plain6BluetoothAddress == null)
            {
                throw new ArgumentNullException("plain6BluetoothAddress");
            }

            if (MyPara.plain6BluetoothAddress.Length != 6)
            {
                throw new ArgumentException("Invalid plain 6 bluetooth address");
            }
            // Stored before the native call, so Dispose will attempt a disconnect for this address
            // even if MAP_Connect returns an error.
            _deviceaddr = MyPara.plain6BluetoothAddress;
            SafeNativeMethods.MapConnectParam CMMap_para = new SafeNativeMethods.MapConnectParam();

            CMMap_para.target = MyPara.plain6BluetoothAddress;

            SafeNativeMethods.FUN_RETURN_CODE result_code = SafeNativeMethods.MAP_Connect(ref CMMap_para);

            if (result_code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RETCODE_SUCCESS)
            {
                throw new TelriRioException("Unable to pull achive, only one can be sent at a time", result_code);
            }
        }

        /// <summary>
        /// Start disconnecting the Map.
        /// </summary>
        /// <param name="para">Disonnect Map Parameter.</param>
        public void DisconnectMapAsync(object para)
        {
            // Completion arrives as DisconnectMapCompleted when the stack reports the
            // no-connection state. _deviceaddr is not cleared here, so Dispose later sends another
            // disconnect for the connected address.
            DisconnectMapPara MyPara = para as DisconnectMapPara;
            if (MyPara.plain6BluetoothAddress == null)
            {
                throw new ArgumentNullException("plain6BluetoothAddress");
            }

            if (MyPara.plain6BluetoothAddress.Length != 6)
            {
                throw new ArgumentException("Invalid plain 6 bluetooth address");
            }
            SafeNativeMethods.MapDisconnectParam CMMap_para = new SafeNativeMethods.MapDisconnectParam();

            CMMap_para.target = MyPara.plain6BluetoothAddress;

            SafeNativeMethods.FUN_RETURN_CODE result_code = SafeNativeMethods.MAP_Disconnect(ref CMMap_para);

            if (result_code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RETCODE_SUCCESS)
            {
                throw new TelriRioException("Unable to pull achive, only one can be sent at a time", result_code);
            }

        }

        /// <summary>
        /// Start enter the Map folder from the device.
        /// </summary>
        /// <param name="para">set Map Folder Parameter.</param>
        public void SetMapFolderAsync(object para)
        {
            // Moves the device's current folder one step, chosen by comparing the request with the
            // cursor. The checks run in the order root, down, up; a request matching none of them
            // sends nothing, throws nothing and raises no event.
            SetFolderPara MyPara = para as SetFolderPara;
            if (MyPara.plain6BluetoothAddress == null)
            {
                throw new ArgumentNullException("plain6BluetoothAddress");
            }

            if (MyPara.plain6BluetoothAddress.Length != 6)
            {
                throw new ArgumentException("Invalid plain 6 bluetooth address");
            }
            bool bsend = false;
            // Stored before the branch is chosen, even when nothing is sent; only an opcode 1
            // success copies them into the cursor.
            futureCursorNodeName = MyPara.currentnodeName;
            futureCursorParentNodeName = MyPara.parentnodeName;
            SafeNativeMethods.MapSetFolderParam CMMap_para = new SafeNativeMethods.MapSetFolderParam();
            if (MyPara.currentnodeName == _rootFolderName)
            {
                CMMap_para.flag = SafeNativeMethods.SET_FOLDER_FLAG.FOLDER_ROOT;
                bsend = true;
            }
            else if (cursorNodeName == MyPara.parentnodeName)
            {
                // Down: the cursor is the requested parent. With the cursor at Root, a request
                // with current telecom and parent Root sends FOLDER_DOWN with SubFolderName
                // telecom, and on success the cursor becomes telecom with parent Root.
                CMMap_para.flag = SafeNativeMethods.SET_FOLDER_FLAG.FOLDER_DOWN;
                CMMap_para.SubFolderName = MyPara.currentnodeName;
                bsend = true;
            }
            else if (cursorParentNodeName == MyPara.currentnodeName)
            {
                // Up: the requested node is the cursor's parent. With cursor msg and parent
                // telecom, a request with current telecom and parent Root sends FOLDER_UP; the
                // caller's parentnodeName becomes the new cursor parent, so it must name the
                // grandparent.
                CMMap_para.flag = SafeNativeMethods.SET_FOLDER_FLAG.FOLDER_UP;
                bsend = true;
            }
            else
            {
                bsend = false;
            }

            if (bsend)
            {
                // Only a chosen branch reaches the native call; a refused call throws, but the
                // future target fields stay set.
                SafeNativeMethods.FUN_RETURN_CODE result_code = SafeNativeMethods.MAP_SetFolder(ref CMMap_para);
                if (result_code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RETCODE_SUCCESS)
                {
                    throw new TelriRioException("Unable to pull achive, only one can be sent at a time", result_code);
                }
            }
        }

        /// <summary>
        /// Start updating Map MsgList.
        /// </summary>
        /// <param name="para">Update Map MsgList Parameter.</param>
        public void UpdateMsgListAsync(object para)
        {
            // Requests a message listing, which the stack writes to msgListPath; success comes
            // back as opcode 2 and is surfaced as a MessageList archive.
            UpdateMsgListPara MyPara = para as UpdateMsgListPara;
            if (MyPara.plain6BluetoothAddress == null)
            {
                throw new ArgumentNullException("plain6BluetoothAddress");
            }

            if (MyPara.plain6BluetoothAddress.Length != 6)
            {
                throw new ArgumentException("Invalid plain 6 bluetooth address");
            }
            Guid guidValue = Guid.Empty;
            this._pullMapArchiveRequest = new PullMapArchiveRequest(MyPara.plain6BluetoothAddress, this.filePath, guidValue);
            SafeNativeMethods.MapGetMessageListingParam CMMap_para = new SafeNativeMethods.MapGetMessageListingParam();
            // At most 100 entries starting at offset 0. Mask 0xFFFF sets all 16 low parameter
            // bits, both read states and both priorities pass the filters, and the subject length
            // is set to 127.
            CMMap_para.nMaxListCount = 100;
            CMMap_para.nListStartOffset = 0;
            CMMap_para.nParameterMask = 0xFFFF;
            CMMap_para.readStatusFilter = SafeNativeMethods.MESSAGE_READSTATUS.MESSAGE_BOTH_STATUS;
            CMMap_para.priorityFilter = SafeNativeMethods.MESSAGE_PRIORITY.MESSAGE_BOTH_PRIORITY;
            CMMap_para.nSubjectLength = 127;
            CMMap_para.filepath = msgListPath;
            SafeNativeMethods.FUN_RETURN_CODE result_code = SafeNativeMethods.MAP_GetMessageListing(ref CMMap_para);
            if (result_code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RETCODE_SUCCESS)
            {
                throw new TelriRioException("Unable to pull achive, only one can be sent at a time", result_code);
            }
        }

        /// <summary>
        /// Start updating Map Folder.
        /// </summary>
        /// <param name="para">Update Map Folder Parameter.</param>
        public void UpdateNodeAsync(object para)
        {
            // Requests a folder listing of up to 512 entries from offset 0 into folderListPath;
            // success comes back as opcode 3 and is surfaced as a FolderList archive.
            UpdateNodePara MyPara = para as UpdateNodePara;
            if (MyPara.plain6BluetoothAddress == null)
            {
                throw new ArgumentNullException("plain6BluetoothAddress");
            }

            if (MyPara.plain6BluetoothAddress.Length != 6)
            {
                throw new ArgumentException("Invalid plain 6 bluetooth address");
            }
            Guid guidValue = Guid.Empty;
            this._pullMapArchiveRequest = new PullMapArchiveRequest(MyPara.plain6BluetoothAddress, this.filePath, guidValue);
            SafeNativeMethods.MapGetFolderListingParam CMMap_para = new SafeNativeMethods.MapGetFolderListingParam();
            CMMap_para.nListStartOffset = 0;
            CMMap_para.nMaxListCount = 512;
            CMMap_para.filepath = folderListPath;

            SafeNativeMethods.FUN_RETURN_CODE result_code = SafeNativeMethods.MAP_GetFolderListing(ref CMMap_para);

            if (result_code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RETCODE_SUCCESS)
            {
                throw new TelriRioException("Unable to pull achive, only one can be sent at a time", result_code);
            }
        }

        /// <summary>
        /// Start updating Map Msg.
        /// </summary>
        /// <param name="para">Update Map Msg Parameter.</param>
        public void UpdateMsgAsync(object para)
        {
            // Fetches one message with attachments, first fraction, UTF-8 transcoded, into a file
            // named after the message handle inside filePath; success comes back as opcode 4 with
            // a Message archive.
            UpdateMsgPara MyPara = para as UpdateMsgPara;
            if (MyPara.plain6BluetoothAddress == null)
            {
                throw new ArgumentNullException("plain6BluetoothAddress");
            }

            if (MyPara.plain6BluetoothAddress.Length != 6)
            {
                throw new ArgumentException("Invalid plain 6 bluetooth address");
            }
            Guid guidValue = Guid.Empty;
            this._pullMapArchiveRequest = new PullMapArchiveRequest(MyPara.plain6BluetoothAddress, this.filePath, guidValue);
            SafeNativeMethods.MapGetMessageParam CMMap_para = new SafeNativeMethods.MapGetMessageParam();
            CMMap_para.MessageName = MyPara.currentmsghandle;
            CMMap_para.bGetAttachment = true;
            CMMap_para.fraction = SafeNativeMethods.MESSAGE_FRACTION_REQUEST.MESSAGE_FRACTION_FIRST;
            CMMap_para.transCode = SafeNativeMethods.MESSAGE_TRANSCODE.MESSAGE_TRANSCODE_UTF8;
            // The handle becomes a file name, so the combined path is checked before any native
            // call. With filePath C:\Docs\BTMAPInfo, handle 123 passes, while ..\x resolves to
            // C:\Docs\x and throws.
            CMMap_para.filepath = filePath + @"\" + CMMap_para.MessageName;
            if (!IsInsideFolder(filePath, CMMap_para.filepath))
            {
                throw new ArgumentException("Invalid message handle");
            }
            msgPath = CMMap_para.filepath;

            SafeNativeMethods.FUN_RETURN_CODE result_code = SafeNativeMethods.MAP_GetMessage(ref CMMap_para);

            if (result_code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RETCODE_SUCCESS)
            {
                throw new TelriRioException("Unable to pull achive, only one can be sent at a time", result_code);
            }

        }

        /// <summary>
        /// True only when path, after normalization, lies strictly below folder. The added
        /// backslash makes a sibling such as C:\Docs\BTMAPInfoX fail the prefix test. The length
        /// test rejects the folder itself, so an empty or null handle, giving C:\Docs\BTMAPInfo\,
        /// fails too. Case is ignored.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = System.IO.Path.GetFullPath(folder + @"\");
            string full = System.IO.Path.GetFullPath(path);
            return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Start updating Map MsgStatus.
        /// </summary>
        /// <param name="para">Update Map MsgStatus Parameter.</param>
        public void SetMsgStatusAsync(object para)
        {
            SetMsgStatusPara MyPara = para as SetMsgStatusPara;
            if (MyPara.plain6BluetoothAddress == null)
            {
                throw new ArgumentNullException("plain6BluetoothAddress");
            }

            if (MyPara.plain6BluetoothAddress.Length != 6)
            {
                throw new ArgumentException("Invalid plain 6 bluetooth address");
            }
            // The request record is replaced before the status value is checked, so even a call
            // that sends nothing overwrites it.
            Guid guidValue = Guid.Empty;
            this._pullMapArchiveRequest = new PullMapArchiveRequest(MyPara.plain6BluetoothAddress, this.filePath, guidValue);
            SafeNativeMethods.SetMessageStatusParam CMMap_para = new SafeNativeMethods.SetMessageStatusParam();
            // currentstatus is inverted into bValue: 1 sends 0 and 0 sends 1. Any other value
            // returns without a native call or an exception.
            if (MyPara.currentstatus == 1)
            {
                CMMap_para.bValue = 0;
            }
            else if (MyPara.currentstatus == 0)
            {
                CMMap_para.bValue = 1;
            }
            else 
            {
                return;
            }
            CMMap_para.MessageName = MyPara.currentmsghandle;
           SafeNativeMethods.FUN_RETURN_CODE result_code = SafeNativeMethods.MAP_SetMessageStatus(ref CMMap_para);

            if (result_code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RETCODE_SUCCESS)
            {
                throw new TelriRioException("Unable to pull achive, only one can be sent at a time", result_code);
            }

        }

        /// <summary>
        /// Start updating Map Msg Delete.
        /// </summary>
        /// <param name="para">Update Map Msg Delete Parameter.</param>
        public void DeleteMsgAsync(object para)
        {
            DeleteMsgPara MyPara = para as DeleteMsgPara;
            if (MyPara.plain6BluetoothAddress == null)
            {
                throw new ArgumentNullException("plain6BluetoothAddress");
            }

            if (MyPara.plain6BluetoothAddress.Length != 6)
            {
                throw new ArgumentException("Invalid plain 6 bluetooth address");
            }
            Guid guidValue = Guid.Empty;
            this._pullMapArchiveRequest = new PullMapArchiveRequest(MyPara.plain6BluetoothAddress, this.filePath, guidValue);
            // Handle and bValue are passed to the stack unchanged; nothing beyond the address is
            // validated.
            SafeNativeMethods.DeleteMessageParam CMMap_para = new SafeNativeMethods.DeleteMessageParam();
            CMMap_para.MessageName = MyPara.currentmsghandle;
            CMMap_para.bValue = MyPara.bValue;
            SafeNativeMethods.FUN_RETURN_CODE result_code = SafeNativeMethods.MAP_DeleteMessage(ref CMMap_para);

            if (result_code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RETCODE_SUCCESS)
            {
                throw new TelriRioException("Unable to pull achive, only one can be sent at a time", result_code);
            }

        }

        /// <summary>
        /// Process Map data.
        /// </summary>
        /// <param name="msg">msg content.</param>
        private void OnRemoteMapNotify(ref SafeNativeMethods.MAP_MSG_STACKEVENT msg)
        {
            // Runs on the native callback. Boxing the struct into the state argument copies it, so
            // the posted work holds its own copy of the event, independent of the callback's ref
            // argument, and runs on the captured context.
            SynchronizationContext.PostAndExecuteSecure((object obj) =>
            {
                this.OnMapNotify((SafeNativeMethods.MAP_MSG_STACKEVENT)obj);
            }, msg);
        }

        /// <summary>
        /// Process Map data.
        /// </summary>
        /// <param name="msg">msg content.</param>
        private void OnMapNotify(SafeNativeMethods.MAP_MSG_STACKEVENT msg)
        {
            // Maps stack state to events. No-connection raises DisconnectMapCompleted, connected
            // with a connect indicator raises ConnectMapCompleted, and connected with a success
            // indicator is dispatched on opcode. Connecting, disconnecting, in-progress and any
            // other indicator raise nothing.
            switch (msg.state)
            {
                case SafeNativeMethods.MAPSTACKSTATE.MAP_STACK_NOCONNECTION:
                    RaiseMapDisconnectCompleted();
                    break;
                case SafeNativeMethods.MAPSTACKSTATE.MAP_STACK_CONNECTED:
                    {
                        if (msg.indicator == SafeNativeMethods.MAPSTACKDATAIND.MAP_STACKDATA_CONNECT)
                        {
                            RaiseMapConnectCompleted();
                        }
                        else if (SafeNativeMethods.MAPSTACKDATAIND.MAP_STACKDATA_SUCCESS == msg.indicator)
                        {
                            if (1 == msg.opcode)
                            {
                                // Opcode 1 commits the folder move before handlers run, so a
                                // SetMapFolderAsync issued from a handler is compared against the
                                // new position.
                                cursorNodeName = futureCursorNodeName;
                                cursorParentNodeName = futureCursorParentNodeName;
                                RaiseMapSetFolderCompleted();
                            }
                            else if (3 == msg.opcode)
                            {
                                // Opcodes 2, 3 and 4 each get the archive for the latest request's
                                // file path, mark which kind of file arrived, and store the file
                                // name the stack reported before raising PullMapArchiveCompleted.
                                MapArchive mapRequest = MapArchive.GetArchive(this._pullMapArchiveRequest.FilePath);
                                mapRequest.CurStatus = MapCategory.FolderList;
                                mapRequest.FldlistPath = msg.name;
                                this.RaiseMapPullArchiveCompleted(msg.opcode, mapRequest, null, false, null);
                            }
                            else if (2 == msg.opcode)
                            {
                                MapArchive mapRequest = MapArchive.GetArchive(this._pullMapArchiveRequest.FilePath);
                                mapRequest.CurStatus = MapCategory.MessageList;
                                mapRequest.MsglistPath = msg.name;
                                this.RaiseMapPullArchiveCompleted(msg.opcode, mapRequest, null, false, null);
                            }
                            else if (4 == msg.opcode)
                            {
                                MapArchive mapRequest = MapArchive.GetArchive(this._pullMapArchiveRequest.FilePath);
                                mapRequest.CurStatus = MapCategory.Message;
                                mapRequest.MsgPath = msg.name;
                                this.RaiseMapPullArchiveCompleted(msg.opcode, mapRequest, null, false, null);
                            }
                            else if (5 == msg.opcode)
                            {
                                // Opcodes 5 and 6 raise PullMapArchiveCompleted with no archive;
                                // any other opcode raises nothing.
                                this.RaiseMapPullArchiveCompleted(msg.opcode, null, null, false, null);
                            }
                            else if (6 == msg.opcode)
                            {
                                this.RaiseMapPullArchiveCompleted(msg.opcode, null, null, false, null);
                            }
                        }
                    }
                    break;
                case SafeNativeMethods.MAPSTACKSTATE.MAP_STACK_CONNECTING:
                    break;
                case SafeNativeMethods.MAPSTACKSTATE.MAP_STACK_DISCONNECTING:
                    break;
                case SafeNativeMethods.MAPSTACKSTATE.MAP_COMMAND_INPROGRESS:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Raises the <see cref="PullMapArchiveCompleted"/> event.
        /// </summary>
        /// <param name="opcode">Opcode of the completed operation.</param>
        /// <param name="result">Returned result from MAP framework.</param>
        /// <param name="error">Error when operate.</param>
        /// <param name="cancelled">if set to <c>cancelled</c> then true. </param>
        /// <param name="userState">user-supplied object to distinguish this operation.</param>
        private void RaiseMapPullArchiveCompleted(byte opcode, MapArchive result, Exception error, bool cancelled, object userState)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot leave a null delegate; the other raise methods follow the same pattern.
            PullMapArchiveCompletedEventHandler handler = this.PullMapArchiveCompleted;
            if (handler != null)
            {
                handler(this, new PullMapArchiveCompletedEventArgs(opcode, result, error, cancelled, userState));
            }
        }

        /// <summary>
        /// Raises the <see cref="ConnectMapCompleted"/> event.
        /// </summary>
        private void RaiseMapConnectCompleted()
        {
            ConnectMapCompletedEventHandler handler = this.ConnectMapCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the <see cref="DisconnectMapCompleted"/> event.
        /// </summary>
        private void RaiseMapDisconnectCompleted()
        {
            DisconnectMapCompletedEventHandler handler = this.DisconnectMapCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the <see cref="SetMapFolderCompleted"/> event.
        /// </summary>
        private void RaiseMapSetFolderCompleted()
        {
            SetMapFolderCompletedEventHandler handler = this.SetMapFolderCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Releases the MAP resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>disposing</c>.</param>
        private void Dispose(bool disposing)
        {
            // _disposed is set only after every native step succeeds, so if one throws, a later
            // Dispose or finalizer repeats the whole sequence. The finalizer thread is never
            // thrown on.
            if (!_disposed)
            {
                // Only a device recorded by ConnectMapAsync is disconnected; with none, disposal
                // goes straight to unregistering.
                if(this._deviceaddr != null && this._deviceaddr.Length == 6)
                {
                    SafeNativeMethods.MapDisconnectParam CMMap_para = new SafeNativeMethods.MapDisconnectParam();

                    CMMap_para.target = this._deviceaddr;

                    SafeNativeMethods.FUN_RETURN_CODE result_code = SafeNativeMethods.MAP_Disconnect(ref CMMap_para);

                    // On the finalizer path a failure is ignored and the next step still runs.
                    if (result_code != SafeNativeMethods.FUN_RETURN_CODE.FUN_RETCODE_SUCCESS && disposing)
                    {
                        throw new TelriRioException("Unable to pull achive, only one can be sent at a time", result_code);
                    }
                }

                // Unregisters the same delegate instance that the constructor registered, before
                // the library is uninitialized.
                SafeNativeMethods.FUN_RETURN_CODE ret = SafeNativeMethods.Map_UnRegisterNotification(_action);
                if (ret != SafeNativeMethods.FUN_RETURN_CODE.FUN_RETCODE_SUCCESS && disposing)
                {
                    throw new TelriRioException("Unexpected error received when unregister notification for MAP.", ret);
                }

                ret = SafeNativeMethods.Map_UnInitialize();
                if (ret != SafeNativeMethods.FUN_RETURN_CODE.FUN_RETCODE_SUCCESS && disposing)
                {
                    throw new TelriRioException("Unexpected error received when uninitialize the MAP.", ret);
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Provides the request for pulling a map archive.
        /// </summary>
        private class PullMapArchiveRequest
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PullMapArchiveRequest" /> class.
            /// </summary>
            /// <param name="plain6BluetoothAddress">The remote plain 6 bluetooth address.</param>
            /// <param name="filePath">The local file path.</param>
            /// <param name="requestId">The request Id.</param>
            public PullMapArchiveRequest(byte[] plain6BluetoothAddress, string filePath, Guid requestId)
            {
                // FilePath is what OnMapNotify passes to MapArchive.GetArchive; every request made
                // in this class stores Guid.Empty as Id.
                this.Plain6BluetoothAddress = plain6BluetoothAddress;
                this.FilePath = filePath;
                this.Id = requestId;
            }

            /// <summary>
            /// Gets the 6 bluetooth address of the remote device.
            /// </summary>
            public byte[] Plain6BluetoothAddress { get; private set; }

            /// <summary>
            /// Gets the local file path.
            /// </summary>
            public string FilePath { get; private set; }

            /// <summary>
            /// Gets ID of the request.
            /// </summary>
            public Guid Id { get; private set; }
        }
    }
}
