/*
 * Lets one Bluetooth device's message store be browsed and changed through a MapClient, and keeps
 * a local MapFile copy of what it returns. Each public request packs the device's 6-byte address
 * and its arguments into a parameter object, then queues the matching async client call on the
 * thread pool. The client's completion events come back through the On… handlers. Those handlers
 * update IsConnected, forward status and delete notices, or pass a new archive to LoadArchive.
 * LoadArchive and Refresh share Archive, _nextArchive and IsBusy under _archiveLock, so only one
 * archive read runs at a time. Each finished read is copied into Mapfile and announced by one
 * content event.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Threading;
using System.Windows;
using ValteNor.Services;
using ValteNor.Tasks;
using CommApiInterop;
using CommApiInterop.TelriRio;
using ValteNor.Toolkit;
using ValteNor.Infrastructure;
using ValteNor;


namespace ValteNor
{
    /// <summary>
    /// The device is fixed at construction, and every request this class sends targets that
    /// device's address.
    /// </summary>
    class MapStoreProxy : IDisposable
    {
        /// <summary>
        /// Created empty in the constructor, so Mapfile is never null even when the constructor
        /// returns early; each finished read fills its lists in place.
        /// </summary>
        private MapFile _mapfile;
        private MapArchive _archive;
        // A result that arrives while the previous one is still read, and the lock that orders them.
        private MapArchive _nextArchive;
        private readonly object _archiveLock = new object();
        /// <summary>
        /// Set to null by Dispose, which is how repeated Dispose calls become no-ops.
        /// </summary>
        private MapClient _mapClient;

        public event EventHandler FldListContentChanged;
        public event EventHandler MsgListContentChanged;
        public event EventHandler MessageContentChanged;

        public event EventHandler IsBusyChanged;
        public event EventHandler IsConnectedChanged;
        public event EventHandler IsConnectedEvent;
        public event EventHandler IsDisconnectedEvent;
        public event EventHandler IsFolderChanged;
        public event EventHandler MessageStatusChanged;
        public event EventHandler MessageDeleteChanged;

        /// <summary>
        /// True from the moment Refresh starts a read until that read's Completed handler clears
        /// it.
        /// </summary>
        private bool _isBusy;
        private bool _isConnected;
        /// <summary>
        /// Set by the CollectionChanged handlers and cleared only when a different MapFile is
        /// assigned to Mapfile.
        /// </summary>
        private bool _isFolderListDirty;
        private bool _isMsgListDirty;

        public BluetoothDeviceInfo DeviceInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Stays null if the constructor finds no usable path, since the archive is only set after
        /// that check.
        /// </summary>
        public MapArchive Archive
        {
            get
            {
                return _archive;
            }

            private set
            {
                // LoadArchive never reaches this with null, because OnPullMapArchiveCompleted
                // skips null results.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                if (_archive != value)
                {
                    _archive = value;
                }
            }
        }

        public bool IsBusy
        {
            get
            {
                return this._isBusy;
            }

            // IsBusyChanged fires only on a real change, on the thread doing the assignment. For
            // clearing, that is the thread running the read task's Completed handler.
            set
            {
                if (this._isBusy != value)
                {
                    this._isBusy = value;
                    RaiseIsBusyChanged();
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                return this._isConnected;
            }

            // IsConnectedChanged fires only on a real change; the connect and disconnect handlers
            // raise their own events separately every time.
            set
            {
                if (this._isConnected != value)
                {
                    this._isConnected = value;
                    RaiseIsConnectedChanged();
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                // True when the constructor's path check failed (Archive null) or the archive
                // reports itself empty.
                return Archive == null || Archive.IsEmpty;
            }
        }

        public bool IsDirty
        {
            get
            {
                // True once either list of the current MapFile has raised CollectionChanged since
                // that MapFile was assigned.
                return (_isFolderListDirty || _isMsgListDirty);
            }
        }

        public MapFile Mapfile
        {
            get
            {
                return _mapfile;
            }
            set
            {
                // Reassigning the same instance does nothing, so its dirty flags are kept.
                if (_mapfile != value)
                {
                    // Unhooking the old lists stops edits to a replaced file from marking this
                    // proxy dirty; each null list is skipped on both sides.
                    if (_mapfile != null)
                    {
                        if (_mapfile.FolderList != null)
                        {
                            _mapfile.FolderList.CollectionChanged -= FolderList_CollectionChanged;
                        }

                        if (_mapfile.MsgList != null)
                        {
                            _mapfile.MsgList.CollectionChanged -= MsgList_CollectionChanged;
                        }
                    }

                    _mapfile = value;

                    if (_mapfile != null)
                    {
                        if (_mapfile.FolderList != null)
                        {
                            _mapfile.FolderList.CollectionChanged += FolderList_CollectionChanged;
                        }
                        if (_mapfile.MsgList != null)
                        {
                            _mapfile.MsgList.CollectionChanged += MsgList_CollectionChanged;
                        }
                    }
                    // A newly assigned file starts clean, whatever happened to the previous one.
                    _isFolderListDirty = false;
                    _isMsgListDirty = false;
                }
            }
        }

        /// <summary>
        /// Any add, remove, replace, move or reset on the folder list counts as a change.
        /// </summary>
        private void FolderList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _isFolderListDirty = true;
        }

        private void MsgList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _isMsgListDirty = true;
        }

        /// <summary>
        /// The client is created before the path check, so Dispose can release it even when the
        /// constructor returns early.
        /// </summary>
        public MapStoreProxy(BluetoothDeviceInfo deviceInfo)
        {
            if (deviceInfo == null)
            {
                throw new ArgumentNullException("deviceInfo");
            }

            this.DeviceInfo = deviceInfo;

            this._mapClient = new CommApiInterop.TelriRio.MapClient();
            _mapfile = new MapFile();

            string strPIMPath = GetMAPPath();

            // A Windows path with a drive letter contains ':'. An empty string from a failed
            // registry read does not, so construction stops here with Archive null.
            if (!strPIMPath.Contains(":"))
            {
                Logging.Warn("The MAP path that get from registry is wrong!!!!!");
                return;
            }
            strPIMPath = strPIMPath + "\\BTMAPInfo";

            Archive = MapArchive.GetArchive(strPIMPath);

            // The handlers are attached only after a valid path. After the early return, client
            // completions never reach this proxy, and connection and content events never fire.
            this._mapClient.PullMapArchiveCompleted += new PullMapArchiveCompletedEventHandler(OnPullMapArchiveCompleted);
            this._mapClient.ConnectMapCompleted += new ConnectMapCompletedEventHandler(OnConnectMapCompleted);
            this._mapClient.DisconnectMapCompleted += new DisconnectMapCompletedEventHandler(OnDisconnectMapCompleted);
            this._mapClient.SetMapFolderCompleted += new SetMapFolderCompletedEventHandler(OnSetMapFolderCompleted);
        }

        /// <summary>
        /// Reads the "Personal" folder under the current user's Shell Folders key and returns it,
        /// or an empty string on any failure.
        /// </summary>
        public string GetMAPPath()
        {
            string strPath = string.Empty;
            try
            {
                const string shellFoldersPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders";
                const string value = "Personal";
                Microsoft.Win32.RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser;
                using (Microsoft.Win32.RegistryKey shellFolders = currentUser.OpenSubKey(shellFoldersPath))
                {
                    // If the value is missing, GetValue returns the boxed int 0 and the string
                    // cast throws. That exception, like a missing key, is caught below and leaves
                    // strPath empty.
                    strPath = (string)shellFolders.GetValue(value, 0);
                }

                Logging.Info("the value of SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders\\Personal is {0}", strPath);
            }

            catch (Exception ex)
            {
                Logging.Warn("Despatcher Error : CommApiInterop.TelriRio.MapClient : {0}.", ex.Message);
            }
            return strPath;
        }
        /// <summary>
        /// Starts a connection. Success is reported through OnConnectMapCompleted, which sets
        /// IsConnected and raises IsConnectedEvent.
        /// </summary>
        public void Update()
        {
            ConnectMapPara para = new ConnectMapPara()
            {
                plain6BluetoothAddress = CommApi.ToPlain6BluetoothAddress(this.DeviceInfo.Raw8Address)
            };
            // ConnectMapAsync can be used directly as a WaitCallback because it takes the
            // parameter object as its single argument.
            System.Threading.WaitCallback callback = this._mapClient.ConnectMapAsync;
            ThreadPool.QueueUserWorkItem(callback, para);
        }

        /// <summary>
        /// Asks the device to change to the given folder; OnSetMapFolderCompleted raises
        /// IsFolderChanged when that is done.
        /// </summary>
        public void SetFolder(MapNodeItem _currentNode)
        {
            SetFolderPara para = new SetFolderPara();

            // A node named "Root" is sent with an empty parent name. Any other node must have
            // ParentNode set, because its parent's DisplayName is read.
            if(_currentNode.DisplayName == "Root")
            {
                para.plain6BluetoothAddress = CommApiInterop.CommApi.ToPlain6BluetoothAddress(this.DeviceInfo.Raw8Address);
                para.currentnodeName = _currentNode.DisplayName;
                para.parentnodeName = string.Empty;
            }
            else
            {
                para.plain6BluetoothAddress = CommApiInterop.CommApi.ToPlain6BluetoothAddress(this.DeviceInfo.Raw8Address);
                para.currentnodeName = _currentNode.DisplayName;
                para.parentnodeName = _currentNode.ParentNode.DisplayName;                
            }

            System.Threading.WaitCallback callback = this._mapClient.SetMapFolderAsync;
            ThreadPool.QueueUserWorkItem(callback, para);
        }

        /// <summary>
        /// Requests the message listing of the named folder; the listing comes back as an archive
        /// through OnPullMapArchiveCompleted.
        /// </summary>
        public void UpdateMsgList(MapNodeItem _currentNode)
        {
            UpdateMsgListPara para = new UpdateMsgListPara()
            {
                plain6BluetoothAddress = CommApiInterop.CommApi.ToPlain6BluetoothAddress(this.DeviceInfo.Raw8Address),
                currentnodeName = _currentNode.DisplayName,
            };

            System.Threading.WaitCallback callback = this._mapClient.UpdateMsgListAsync;
            ThreadPool.QueueUserWorkItem(callback, para);
        }

        /// <summary>
        /// Only the node's DisplayName and the device address are sent.
        /// </summary>
        public void UpdateNode(MapNodeItem _currentNode)
        {
            byte[] brAddress = CommApiInterop.CommApi.ToPlain6BluetoothAddress(this.DeviceInfo.Raw8Address);
            string strThreadName = System.Threading.Thread.CurrentThread.Name;

            CommApiInterop.TelriRio.UpdateNodePara para = new CommApiInterop.TelriRio.UpdateNodePara();
            para.currentnodeName = _currentNode.DisplayName;
            para.plain6BluetoothAddress = CommApiInterop.CommApi.ToPlain6BluetoothAddress(this.DeviceInfo.Raw8Address);

            System.Threading.WaitCallback callback = this._mapClient.UpdateNodeAsync;
            ThreadPool.QueueUserWorkItem(callback, para);
        }

        /// <summary>
        /// Requests the single message identified by its handle.
        /// </summary>
        public void UpdateMsg(MapMsgListElement _curMsg)
        {
            UpdateMsgPara para = new UpdateMsgPara()
            {
                plain6BluetoothAddress = CommApiInterop.CommApi.ToPlain6BluetoothAddress(this.DeviceInfo.Raw8Address),
                currentmsghandle = _curMsg.handle,
            };

            System.Threading.WaitCallback callback = this._mapClient.UpdateMsgAsync;
            ThreadPool.QueueUserWorkItem(callback, para);
        }

        /// <summary>
        /// Sends the element's current read value, so the caller sets read to the wanted state
        /// before calling. The outcome is reported through MessageStatusChanged.
        /// </summary>
        public void SetMsgStatus(MapMsgListElement _curMsg)
        {
            SetMsgStatusPara para = new SetMsgStatusPara()
            {
                plain6BluetoothAddress = CommApiInterop.CommApi.ToPlain6BluetoothAddress(this.DeviceInfo.Raw8Address),
                currentmsghandle = _curMsg.handle,
                currentstatus = _curMsg.read,
            };

            System.Threading.WaitCallback callback = this._mapClient.SetMsgStatusAsync;
            ThreadPool.QueueUserWorkItem(callback, para);
        }

        /// <summary>
        /// The message is identified only by its handle; the outcome is reported through
        /// MessageDeleteChanged.
        /// </summary>
        public void DeleteMsg(MapMsgListElement _curMsg)
        {
            DeleteMsgPara para = new DeleteMsgPara()
            {
                plain6BluetoothAddress = CommApiInterop.CommApi.ToPlain6BluetoothAddress(this.DeviceInfo.Raw8Address),
                currentmsghandle = _curMsg.handle,
                bValue = 1
            };

            System.Threading.WaitCallback callback = this._mapClient.DeleteMsgAsync;
            ThreadPool.QueueUserWorkItem(callback, para);
        }

        public void DisconnectMap()
        {
            DisconnectMapPara para = new DisconnectMapPara()
            {
                plain6BluetoothAddress = CommApiInterop.CommApi.ToPlain6BluetoothAddress(this.DeviceInfo.Raw8Address),
            };
            // Unlike the other requests, this call is wrapped in a lambda that casts the queued
            // state back to DisconnectMapPara.
            ThreadPool.QueueUserWorkItem(c => { _mapClient.DisconnectMapAsync((CommApiInterop.TelriRio.DisconnectMapPara)c); }, para);
        }
        /// <summary>
        /// Routes client results by opcode, and only opcodes 2 to 6 are acted on.
        /// </summary>
        private void OnPullMapArchiveCompleted(object sender, PullMapArchiveCompletedEventArgs e)
        {
            switch (e.Opcode)
            {
                case 2:
                case 3:
                case 4:
                    // A result without an archive is ignored, leaving the current content
                    // unchanged.
                    if (e.Result != null)
                    {
                        LoadArchive(e.Result);
                    }
                    break;
                // Opcodes 5 and 6 only raise notices, and they do so regardless of whether
                // e.Result is set.
                case 5:
                {
                    RaiseMessageStatusChanged();
                }
                break;
                case 6:
                    {
                        RaiseMessageDeleteChanged();
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// IsConnected is set first, so IsConnectedChanged fires before IsConnectedEvent.
        /// </summary>
        private void OnConnectMapCompleted(object sender, System.EventArgs e)
        {
            IsConnected = true;
            RaiseConnectedEvent();
        }

        private void OnDisconnectMapCompleted(object sender, System.EventArgs e)
        {
            IsConnected = false;
            RaiseDisconnectedEvent();
        }

        private void OnSetMapFolderCompleted(object sender, System.EventArgs e)
        {
            RaiseFolderChanged();
        }

        /// <summary>
        /// Loads the current archive into Mapfile on the worker queue. Only one load may run at a
        /// time; IsBusy guards it and is cleared in the completion handler.
        /// </summary>
        /// <summary>
        /// Reads a new archive; one that arrives while the previous read runs is read after it.
        /// </summary>
        private void LoadArchive(MapArchive archive)
        {
            // The lock makes the busy check and the _nextArchive write atomic with the completion
            // handler's clearing of IsBusy.
            lock (_archiveLock)
            {
                if (this.IsBusy)
                {
                    // A later arrival overwrites an earlier one that is still waiting. For
                    // example, if B and then C arrive while A is being read, A is read and then C;
                    // B is never read.
                    _nextArchive = archive;
                    return;
                }
                Archive = archive;
                Refresh();
            }
        }

        /// <summary>
        /// Public callers get InvalidOperationException if a read is still running. LoadArchive
        /// avoids this by queuing the archive instead.
        /// </summary>
        public void Refresh()
        {
            if (this.IsBusy)
            {
                throw new InvalidOperationException("The PhonebookProxy is busy to perform this operation");
            }

            // IsBusy is set before the task is queued, so a second call made before the read
            // completes throws instead of starting a parallel read.
            this.IsBusy = true;

            // The task reads the current Archive; the result is handled in the Completed handler
            // below.
            var task = new ReadMapArchiveTask(Archive);
            task.Completed += (s, e) =>
            {
                // The three parts are assigned onto the existing Mapfile instead of replacing it,
                // so the Mapfile setter's subscription and dirty-flag logic does not run here.
                Mapfile.FolderList = e.Result.FolderList;
                Mapfile.MsgList = e.Result.MsgList;
                Mapfile.MapMsg = e.Result.MapMsg;
                // IsBusy is cleared before the content events so their handlers can start another
                // Refresh. An archive that arrived during this read is read next; its result is
                // handled only after this one (the worker runs one task at a time).
                MapCategory status = Archive.CurStatus;
                lock (_archiveLock)
                {
                    this.IsBusy = false;
                    if (_nextArchive != null)
                    {
                        Archive = _nextArchive;
                        _nextArchive = null;
                        // Calling Refresh while holding _archiveLock is allowed because C# locks
                        // are re-entrant on the same thread. It passes the busy check because
                        // IsBusy was cleared just above.
                        Refresh();
                    }
                }

                // At most one content event is raised. A status other than the three checked
                // raises none, though Mapfile has still been updated.
                if (status == MapCategory.MAP_FOLDER_NORMAL)
                {
                    RaiseFldListContentChanged();
                }
                else if(status == MapCategory.MAP_MSGLIST_NORMAL)
                {
                    RaiseMsgListContentChanged();
                }
                else if (status == MapCategory.MAP_MESSAGE_NORMAL)
                {
                    RaiseMessageContentChanged();
                }                

                // Errors are only logged, and only after the content event.
                if (e.Error != null)
                {
                    Logging.Error(e.Error.ToString());
                }
                
            };

            // Once queued, the read is handed to EchoWorker, and the result comes back through the
            // Completed handler.
            EchoWorker.QueueUserTask(task);
        }

        /// <summary>
        /// Each Raise helper copies the delegate to a local first, so a handler removed by another
        /// thread between the null check and the call cannot cause a null invocation.
        /// </summary>
        private void RaiseMessageStatusChanged()
        {
            var handler = this.MessageStatusChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseMessageDeleteChanged()
        {
            var handler = this.MessageDeleteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseFldListContentChanged()
        {
            var handler = this.FldListContentChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseMsgListContentChanged()
        {
            var handler = this.MsgListContentChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseMessageContentChanged()
        {
            var handler = this.MessageContentChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        
        private void RaiseIsBusyChanged()
        {
            var handler = this.IsBusyChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseIsConnectedChanged()
        {
            var handler = this.IsConnectedChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseConnectedEvent()
        {
            var handler = this.IsConnectedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseDisconnectedEvent()
        {
            var handler = this.IsDisconnectedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseFolderChanged()
        {
            var handler = this.IsFolderChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Dispose(true) does the work; a second call finds _mapClient null and returns.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (this._mapClient != null)
            {
                if (disposing)
                {
                    this._mapClient.Dispose();

                    // Only these four events are cleared; handlers on the other events stay
                    // attached after disposal.
                    this.FldListContentChanged = null;
                    this.MsgListContentChanged = null;
                    this.MessageContentChanged = null;
                    this.IsBusyChanged = null;

                    this._mapClient = null;
                }
            }
        }
    }

    /// <summary>
    /// A node in the device's folder tree; SetFolder, UpdateMsgList and UpdateNode send only its
    /// DisplayName.
    /// </summary>
    public class MapNodeItem
    {
        public MapNodeItem()
        {
            // ChildNodes starts as an empty collection, so children can be added without a null
            // check.
            ChildNodes = new MapFolderCollection();
        }

        public string DisplayName
        {
            get;
            set;

        }
        public string Ext
        {
            get;
            set;
        }

        public bool IsLeafNode
        {
            get;
            set;
        }

        public bool HasExtended
        {
            get;
            set;
        }

        public bool IsExpanded
        {
            get;
            set;
        }

        public MapFolderCollection ChildNodes
        {
            get;
            set;

        }
        /// <summary>
        /// SetFolder reads this field for every node not named "Root".
        /// </summary>
        public MapNodeItem ParentNode;
    }

    /// <summary>
    /// One entry of a message listing, with fields named after the listing's attributes.
    /// </summary>
    public class MapMsgListElement
    {
        /// <summary>
        /// The identifier that UpdateMsg, SetMsgStatus and DeleteMsg send to select this message on
        /// the device.
        /// </summary>
        public  string  handle
        {
            get;
            set;
        }
        public  string  subject
        {
            get;
            set;
        }
        public  string  datetime
        {
            get;
            set;
        }
        public  string  sendername
        {
            get;
            set;
        }
        public  string  senderaddress
        {
            get;
            set;
        }
        public  string  replytoaddress
        {
            get;
            set;
        }
        public  string  recipientname
        {
            get;
            set;
        }
        public  string  recipientaddress
        {
            get;
            set;
        }
        public  byte    type
        {
            get;
            set;
        }
        public  byte    receptionstatus
        {
            get;
            set;
        }
        public  long    size
        {
            get;
            set;
        }
        public  long    attachmentsize
        {
            get;
            set;
        }
        public  byte    text
        {
            get;
            set;
        }
        /// <summary>
        /// SetMsgStatus sends this value unchanged as the requested status.
        /// </summary>
        public  byte    read
        {
            get;
            set;
        }
        public  byte    priority
        {
            get;
            set;
        }
        public  byte    sent
        {
            get;
            set;
        }
        public  byte    protect
        {
            get;
            set;
        }
        public  string  message
        {
            get;
            set;
        }
    }
}
