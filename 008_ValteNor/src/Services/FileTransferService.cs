/*
 * Queues Bluetooth file sends and runs them one at a time, choosing an OPP or BIP operation per
 * file through CommApi.IsBipTypeFile. Queue adds to the pending list and calls Dispatch. Dispatch
 * starts the first non-paused pending operation whenever there is no current one, or the current
 * one has paused or reached a final status. Progress arrives in OnCommApiNotify from the CommApi
 * dispatcher, is filtered by the current operation, and is applied on the SynchronizationContext
 * captured at construction, where a status change can start the next Dispatch. The type is marked
 * obsolete as an error, so code that references it does not compile.
 */
using System;
using System.Collections.Generic;
using CommApiInterop;
using System.Collections.ObjectModel;
using System.IO;
using ValteNor.Infrastructure;
using System.Threading;

namespace ValteNor.Services
{
    [Obsolete("Please use the new implementation FancyFileTransferService which is built on TelriRio", true)]
    public class FileTransferService : IFileTransferService, ICommApiObserver
    {
        private IDisposable _unsubscriber;
        /// <summary>
        /// Waiting operations in start order; paused operations also come back here and wait until
        /// Queue marks them Pending again.
        /// </summary>
        private ObservableCollection<IFileTransferOperation> _pendingOperations = new ObservableCollection<IFileTransferOperation>();
        /// <summary>
        /// Operations that left the current slot in a final status; paused ones are never recorded
        /// here.
        /// </summary>
        private ObservableCollection<IFileTransferOperation> _completedOperations = new ObservableCollection<IFileTransferOperation>();
        private FileTransferOperation _currentOperation;
        /// <summary>
        /// Captured in the constructor, so the service must be created on the thread whose context
        /// should run notification updates.
        /// </summary>
        private SynchronizationContext SynchronizationContext { get; set; }
        public FileTransferService()
        {
            _unsubscriber = CommApi.Dispatcher.Subscribe(this);
            SynchronizationContext = SynchronizationContext.Current;
        }

        public ObservableCollection<IFileTransferOperation> PendingOperations
        {
            get
            {
                return _pendingOperations;
            }
        }

        public ObservableCollection<IFileTransferOperation> CompletedOperations
        {
            get
            {
                return _completedOperations;
            }
        }

        public IFileTransferOperation CurrentOperation
        {
            get
            {
                return _currentOperation;
            }
        }

        public event EventHandler<FileTransferOperationChangedEventArgs> CurrentOperationChanged;
        private void RaiseCurrentOperationChanged(FileTransferOperationChangedAction action)
        {
            var changed = CurrentOperationChanged;
            if (changed != null)
            {
                changed(this, new FileTransferOperationChangedEventArgs(action));
            }
        }

        public bool Queue(string path, string device, bool deleteFileAfterComplete)
        {
            // Resolves the device string to its raw address and name before building the
            // operation.
            var info = CommApi.GetBluetoothDeviceInfo(device);
            var operation = FileTransferOperation.Make(path, info.Raw8Address, info.Name, deleteFileAfterComplete);
            return Queue(operation);
        }

        public bool Queue(string path, byte[] raw8BluetoothAddress, string deviceName, bool deleteFileAfterComplete)
        {
            var operation = FileTransferOperation.Make(path, raw8BluetoothAddress, deviceName, deleteFileAfterComplete);
            return Queue(operation);
        }

        /// <summary>
        /// Returns false for a duplicate: the same object, or the same Path with a byte-equal
        /// Target.
        /// </summary>
        public bool Queue(IFileTransferOperation operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }

            if (_currentOperation != null)
            {
                if (object.ReferenceEquals(operation, _currentOperation) ||
                    ((operation.Path == _currentOperation.Path) && (operation.Target.SequenceEqual(_currentOperation.Target))))
                {
                    // same file transfer is already in progress.
                    return false;
                }
            }

            // Pending entries are always FileTransferOperation, because foreign implementations
            // are rebuilt below before being added.
            foreach (FileTransferOperation op in _pendingOperations)
            {
                if (object.ReferenceEquals(operation, op) ||
                    ((operation.Path == op.Path) && (operation.Target.SequenceEqual(op.Target))))
                {
                    // Example: pending [A, B], with B Paused for the same path and device; queuing
                    // it again gives [B, A] with B Pending, so B runs next.
                    if (op.Status != FileTransferOperationStatus.Pending)
                    {
                        // The existing operation is in waiting, so
                        // we remove it from the pending list, update
                        // its status and then push it to the top of the pending list.
                        _pendingOperations.Remove(op);
                        op.Status = FileTransferOperationStatus.Pending;
                        _pendingOperations.Insert(0, op);
                        Dispatch();
                        return true;
                    }

                    // it is the same operation which is in pending list already.
                    return false;
                }
            }

            // A foreign IFileTransferOperation is rebuilt from its path and target; its
            // delete-after-complete choice is not carried over and becomes false.
            if (!(operation is FileTransferOperation))
            {
                var op = FileTransferOperation.Make(operation.Path, operation.Target, operation.FriendlyTarget, false);
                operation = op;
            }
            _pendingOperations.Add(operation);
            Dispatch();
            return true;
        }

        /// <summary>
        /// Cancel only asks the transfer to stop; the final status and the move to the next
        /// operation come later through OnCommApiNotify.
        /// </summary>
        public bool CancelCurrentOperation()
        {
            if (_currentOperation != null)
            {
                _currentOperation.Cancel();
                RaiseCurrentOperationChanged(FileTransferOperationChangedAction.Modified);
                return true;
            }

            return false;
        }

        public bool Cancel(IFileTransferOperation operation)
        {
            if (operation == null)
            {
                return false;
            }

            if ((_currentOperation != null) && object.ReferenceEquals(_currentOperation, operation))
            {
                _currentOperation.Cancel();
                RaiseCurrentOperationChanged(FileTransferOperationChangedAction.Modified);
                return true;
            }

            // A pending operation never started, so it is marked Cancelled directly, which also
            // deletes its file when DeleteFileAfterComplete is set.
            if (_pendingOperations.Remove(operation))
            {
                var op = operation as FileTransferOperation;
                op.UpdateStatus(FileTransferOperationStatus.Cancelled);
                return true;
            }
            return false;
        }

        public bool PauseCurrentOperation()
        {
            // Succeeds only when the operation's Pause accepts: for OPP this needs IsPausable, and
            // for BIP it never happens.
            if ((_currentOperation != null) && _currentOperation.Pause())
            {
                RaiseCurrentOperationChanged(FileTransferOperationChangedAction.Modified);
                return true;
            }
            return false;
        }

        public event EventHandler Completed;
        private void RaiseCompleted()
        {
            var completed = Completed;
            if (completed != null)
            {
                completed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called by the CommApi dispatcher for every notification; everything but the current
        /// operation's service and event type is dropped.
        /// </summary>
        public void OnCommApiNotify(System.Guid serviceId, System.UInt32 eventType, System.IntPtr data, System.UInt32 dataSize)
        {
            if (_currentOperation == null)
            {
                return;
            }
            
            if (_currentOperation.IsDesiredNotifyEvent(serviceId, eventType))
            {
                // The event is copied out of the native buffer here, before posting, so the posted
                // work never reads data later.
                var ev = CommApi.ToStructure<CommApi.APP_NOTIFY_EVENT>(data, dataSize);
                SynchronizationContext.PostAndExecuteSecure((obj) =>
                    {
                        // Only a real change raises the event and calls Dispatch, and Dispatch
                        // moves on only if the new status is Paused or final.
                        if (_currentOperation.Update(ev))
                        {
                            RaiseCurrentOperationChanged(FileTransferOperationChangedAction.Modified);
                            Dispatch();
                        }
                    }, null);
            }
        }

        /// <summary>
        /// Starts the next transfer when the slot is free. For any other status, such as Sending or
        /// Cancelling, it does nothing, so one transfer runs at a time.
        /// </summary>
        private void Dispatch()
        {
            if (_currentOperation == null)
            {
                var next = GetOperation();
                Do(next);
                return;
            }

            
            switch (_currentOperation.Status)
            {
            case FileTransferOperationStatus.Paused:
                {
                    var next = GetOperation();
                    // The paused operation goes to the end of the pending list and is not recorded
                    // as completed; GetOperation skips it while it stays Paused.
                    _pendingOperations.Add(_currentOperation);
                    Do(next, false);
                }
                break;
            case FileTransferOperationStatus.Cancelled:
            case FileTransferOperationStatus.Completed:
            case FileTransferOperationStatus.Error:
                {
                    var next = GetOperation();
                    Do(next);
                }
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Moves the old current operation to the completed list unless told not to, makes
        /// operation current, and starts it. A null operation empties the slot and raises Completed
        /// instead. Example: the last operation reaches Completed with nothing pending, so it is
        /// recorded, current becomes null, and Completed fires.
        /// </summary>
        private void Do(FileTransferOperation operation, bool recordCurrentOperation = true)
        {
            if (_currentOperation != null)
            {
                if (recordCurrentOperation)
                {
                    _completedOperations.Add(_currentOperation);
                }
            }
            
            _currentOperation = operation;
            RaiseCurrentOperationChanged(FileTransferOperationChangedAction.Set);
            if (operation != null)
            {
                operation.Execute();
            }
            else
            {
                RaiseCompleted();
            }
        }
   
        /// <summary>
        /// Takes the first pending operation that is not Paused out of the list; when there is none
        /// it returns null, and Remove(null) leaves the list unchanged. Example: pending [P1
        /// Paused, A, B] gives A and leaves [P1, B].
        /// </summary>
        private FileTransferOperation GetOperation()
        {
            FileTransferOperation operation = null;
            foreach (FileTransferOperation op in _pendingOperations)
            {
                if (op.Status != FileTransferOperationStatus.Paused)
                {
                    operation = op;
                    break;
                }
            }

            _pendingOperations.Remove(operation);
            return operation;
        }
    }

    internal abstract class FileTransferOperation : IFileTransferOperation
    {
        /// <summary>
        /// BIP is used for files that CommApi.IsBipTypeFile accepts, OPP for everything else.
        /// </summary>
        public static FileTransferOperation Make(string path, byte[] raw8BluetoothAddress, string deviceName, bool deleteFileAfterComplete = false)
        {
            if (CommApi.IsBipTypeFile(path))
            {
                // bip
                return new BipFileTransferOperation(path, raw8BluetoothAddress, deviceName, deleteFileAfterComplete);
            }
            else
            {
                // opp
                return new OppFileTransferOperation(path, raw8BluetoothAddress, deviceName, deleteFileAfterComplete);
            }
        }

        internal abstract void Execute();
        internal abstract void Cancel();
        internal abstract bool Pause();
        internal abstract bool IsDesiredNotifyEvent(System.Guid serviceId, System.UInt32 eventType);
        internal abstract bool Update(CommApi.APP_NOTIFY_EVENT ev);

        public FileTransferOperation(string path, byte[] raw8BluetoothAddress, string deviceName, bool deleteFileAfterComplete)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (raw8BluetoothAddress == null)
            {
                throw new ArgumentNullException("raw8BluetoothAddress");
            }

            // FileInfo.Length throws when the file does not exist, so an operation needs an
            // existing file, and Size is fixed at this moment.
            FileInfo info = new FileInfo(path);
            this.Path = path;
            this.Name = System.IO.Path.GetFileName(path);
            this.Target = raw8BluetoothAddress;
            this.Size = (ulong)info.Length;
            this.Position = 0;
            this.FriendlyTarget = deviceName;
            this.IsPausable = false;
            this.CreationTime = DateTime.Now;
            this.Status = FileTransferOperationStatus.Pending;
            this.DeleteFileAfterComplete = deleteFileAfterComplete;
        }

    
        public string Name { get; private set; }
        public string Path { get; private set; }
        public UInt64 Size { get; private set; }
        public Byte[] Target { get; private set; }
        public string FriendlyTarget { get; private set; }
        
        public FileTransferOperationStatus Status { get; internal set; }
        public bool IsPausable { get; internal set; }
        public DateTime CreationTime { get; private set; }
        public UInt64 Position { get; internal set; }

        internal bool DeleteFileAfterComplete { get; private set; }

        internal void CleanUp()
        {
            if (DeleteFileAfterComplete)
            {
                File.Delete(Path);
            }
        }

        /// <summary>
        /// Accepts progress only when the reported length equals Size, and returns true only when
        /// the position moved. Example: with Size 1000 and Position 0, the event (500, 1000) sets
        /// 500 and returns true; the same event again returns false; (500, 2000) is ignored.
        /// </summary>
        protected bool UpdatePosition(UInt64 position, UInt64 length)
        {
            if (Size != length) 
                return false;
            
            if (Position != position)
            {
                Position = position;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Completed, Cancelled and Error are final, so once one is reached, later updates return
        /// false. Entering a final status runs CleanUp first, so a file marked for deletion is
        /// deleted once. Example: Sending to Completed deletes the file, and a late Error then
        /// changes nothing.
        /// </summary>
        internal bool UpdateStatus(FileTransferOperationStatus status)
        {
            if (Status == FileTransferOperationStatus.Completed ||
                Status == FileTransferOperationStatus.Cancelled ||
                Status == FileTransferOperationStatus.Error)
            {
                // Skip if the processing file transfer operation is in one of those status  
                // because it is the final status for one file transfer.
                return false;
            }
            
            if (status == FileTransferOperationStatus.Completed ||
                status == FileTransferOperationStatus.Cancelled ||
                status == FileTransferOperationStatus.Error)
            {
                CleanUp();
            }

            Status = status;
            
            return true;
        }

        /// <summary>
        /// Returns true only when the flag actually changes, so repeated pausable events raise no
        /// change notification.
        /// </summary>
        protected bool UpdateIsPausable(bool isPausable)
        {
            if (IsPausable == isPausable)
                return false;

            IsPausable = isPausable;
            
            return true;
        }
    }

    internal class OppFileTransferOperation : FileTransferOperation
    {
        internal OppFileTransferOperation(string path, byte[] raw8BluetoothAddress, string deviceName, bool deleteFileAfterComplete)
            : base(path, raw8BluetoothAddress, deviceName, deleteFileAfterComplete)
        {

        }

        internal override void Execute()
        {
            CommApi.Dispatcher.InvokeOppSendFile(Path, Target);
        }

        internal override void Cancel()
        {
            CommApi.Dispatcher.InvokeOppCancelSendingFile();
            // Status is set directly here; the final status comes later from the OPP events
            // handled in Update.
            Status = FileTransferOperationStatus.Cancelling;
        }

        internal override bool Pause()
        {
            if (IsPausable)
            {
                Status = FileTransferOperationStatus.Pausing;
                CommApi.Dispatcher.InvokeOppPauseSendingFile();
                return true;
            }
            return false;
        }

        internal override bool IsDesiredNotifyEvent(Guid serviceId, uint eventType)
        {
            // Only OPP service notifications of this single event type are handled.
            return serviceId == CommApi.OppServiceId && eventType == 906u;
        }

        /// <summary>
        /// Outcome events (SUCCESS, FAILURE, PAUSED) only record _pendingStatus and return false;
        /// the SEND_NOTIF that follows applies it through UpdateStatus. Example: START sets
        /// Sending, INPROGRESS moves Position, and SUCCESS stores Completed. SEND_NOTIF then sets
        /// Completed and returns true, which lets Dispatch start the next file.
        /// </summary>
        internal override bool Update(CommApi.APP_NOTIFY_EVENT ev)
        {
            switch ((CommApi.CApi_OPP_CB_EVENT)ev.btEvent)
            {
                case CommApi.CApi_OPP_CB_EVENT.CAPI_OPP_CB_SEND_START:
                    return UpdateStatus(FileTransferOperationStatus.Sending);
                case CommApi.CApi_OPP_CB_EVENT.CAPI_OPP_CB_SEND_INPROGRESS:
                    return UpdatePosition(ev.curPos, ev.maxPos);
                case CommApi.CApi_OPP_CB_EVENT.CAPI_OPP_CB_SEND_SUCCESS:
                    _pendingStatus = FileTransferOperationStatus.Completed;
                    break;
                case CommApi.CApi_OPP_CB_EVENT.CAPI_OPP_CB_SEND_FAILURE:
                    _pendingStatus = FileTransferOperationStatus.Error;
                    break;
                case CommApi.CApi_OPP_CB_EVENT.CAPI_OPP_CB_SEND_PAUSED:
                    _pendingStatus = FileTransferOperationStatus.Paused;
                    break;
                case CommApi.CApi_OPP_CB_EVENT.CAPI_OPP_CB_SEND_COMPLETED:
                    // SEND_COMPLETED maps to Sending, not Completed; the final status arrives only
                    // with SEND_NOTIF.
                    return UpdateStatus(FileTransferOperationStatus.Sending);
                case CommApi.CApi_OPP_CB_EVENT.CAPI_OPP_CB_SEND_PAUSABLE:
                    return UpdateIsPausable(true);
                case CommApi.CApi_OPP_CB_EVENT.CAPI_OPP_CB_SEND_NON_PAUSABLE:
                    return UpdateIsPausable(false);
                case CommApi.CApi_OPP_CB_EVENT.CAPI_OPP_CB_SEND_NOTIF:
                    return UpdateStatus(_pendingStatus);
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Defaults to Error, so a SEND_NOTIF with no earlier outcome event ends the transfer as
        /// Error.
        /// </summary>
        private FileTransferOperationStatus _pendingStatus = FileTransferOperationStatus.Error;
    }


    internal class BipFileTransferOperation : FileTransferOperation
    {
        internal BipFileTransferOperation(string path, byte[] raw8BluetoothAddress, string deviceName, bool deleteFileAfterComplete)
            : base(path, raw8BluetoothAddress, deviceName, deleteFileAfterComplete)
        {

        }

        internal override void Execute()
        {
            CommApi.Dispatcher.InvokeBipSendFile(Path, Target);
        }

        internal override void Cancel()
        {
            CommApi.Dispatcher.InvokeBipCancelSendingFile();
            Status = FileTransferOperationStatus.Cancelling;
            // Set ahead of time so the SEND_NOTIF that follows a cancel ends the operation as
            // Cancelled.
            _pendingStatus = FileTransferOperationStatus.Cancelled;
        }

        internal override bool Pause()
        {
            // unsupported
            return false;
        }

        internal override bool IsDesiredNotifyEvent(Guid serviceId, uint eventType)
        {
            // Only BIP service notifications of this single event type are handled.
            return serviceId == CommApi.BipServiceId && eventType == 300u;
        }

        /// <summary>
        /// Same two-step scheme as OPP: SUCCESS or FAILURE only stores _pendingStatus, and
        /// SEND_NOTIF applies it. BIP has no pause or pausable events.
        /// </summary>
        internal override bool Update(CommApi.APP_NOTIFY_EVENT ev)
        {
            switch ((CommApi.CApi_Bip_CB_Event)ev.btEvent)
            {
                case CommApi.CApi_Bip_CB_Event.CAPI_BIP_CB_SEND_INPROGRESS:
                    return UpdatePosition(ev.curPos, ev.maxPos);
                case CommApi.CApi_Bip_CB_Event.CAPI_BIP_CB_SEND_SUCCESS:
                    _pendingStatus = FileTransferOperationStatus.Completed;
                    break;
                case CommApi.CApi_Bip_CB_Event.CAPI_BIP_CB_SEND_FAILURE:
                    // A BIP failure ends as Cancelled, not Error.
                    _pendingStatus = FileTransferOperationStatus.Cancelled;
                    break;
                case CommApi.CApi_Bip_CB_Event.CAPI_BIP_CB_SEND_START:
                    return UpdateStatus(FileTransferOperationStatus.Sending);
                case CommApi.CApi_Bip_CB_Event.CAPI_BIP_CB_SEND_NOTIF:
                    return UpdateStatus(_pendingStatus);
                default:
                    break;
            }
            return false;
        }
        /// <summary>
        /// Starts as Error, so a SEND_NOTIF without an earlier SUCCESS, FAILURE or cancel ends the
        /// transfer as Error.
        /// </summary>
        private FileTransferOperationStatus _pendingStatus = FileTransferOperationStatus.Error;
    }
}
