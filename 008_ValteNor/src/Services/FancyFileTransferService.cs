/*
 * Runs Bluetooth file sends one at a time from a queue. Queue adds or restarts an operation and
 * calls Dispatch, which picks the next operation on a thread-pool thread and, for paths
 * IsBipTypeFile accepts, first waits briefly for service information. It then posts Do to the
 * captured synchronization context. Do records the previous operation, makes the picked one
 * current and hands it to the BIP or OPP executor. The executors report progress and completion
 * back through the observer methods, and each completion triggers the next Dispatch; _starting and
 * _dispatchAgain keep a single dispatch choosing at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommApiInterop.TelriRio;
using CommApiInterop;
using System.Threading;
using System.ComponentModel;
using System.IO;
using ValteNor.Infrastructure;

namespace ValteNor.Services
{
    /// <summary>
    /// Acts as the observer of its own two executors; their progress and completion callbacks come
    /// back through OnOperationProgress and OnOperationCompleted.
    /// </summary>
    public class FancyFileTransferService : IFileTransferService, IFileTransferOperationObserver, IDisposable
    {
        /// <summary>
        /// Context of the thread that built the service; Do and the queue pick in GetOperation are
        /// marshalled onto it, so that thread is where PendingOperations and CompletedOperations
        /// change.
        /// </summary>
        private SynchronizationContext _synchronizationContext{get;set;}

        /// <summary>
        /// Each executor holds this service only through a WeakReference, so its callbacks stop
        /// reaching the service once the service is collected.
        /// </summary>
        private readonly BipFileTransferOperationExecutor _bipWorker;
        private readonly OppFileTransferOperationExecutor _oppWorker;
        /// <summary>
        /// The operation last started by Do; it stays set after its send ends, so DispatchAsync
        /// reads its Status to choose the next step, and Do moves it to CompletedOperations when
        /// the next one starts.
        /// </summary>
        private FileTransferOperation _currentOperation;
        private bool _disposed;

        /// <summary>
        /// 1 from the dispatch that picks the next operation until Do has started it: a dispatch
        /// in between would pick the same operation again. Such a dispatch sets _dispatchAgain
        /// and runs once Do has.
        /// </summary>
        private int _starting;
        /// <summary>
        /// Set to 1 by every dispatch before it tries to take _starting; EndStart clears it and, if
        /// it was 1, queues one more dispatch, so any number of requests made during a start
        /// collapse into a single rerun.
        /// </summary>
        private int _dispatchAgain;

        private readonly int BIPServiceClassID_UUID6 = 4379;

        private readonly int OPPServiceClassID_UUID6 = 4357;
        
        public FancyFileTransferService()
        {
            PendingOperations = new ObservableCollection<IFileTransferOperation>();
            CompletedOperations = new ObservableCollection<IFileTransferOperation>();

            _bipWorker = new BipFileTransferOperationExecutor(this);
            _oppWorker = new OppFileTransferOperationExecutor(this);
            // SynchronizationContext.Current is read once here, so the context in force on the
            // constructing thread is the one used for all later queue access.
            _synchronizationContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Looks the device up by its string identifier to get the raw address and name; with
        /// deleteFileAfterComplete the file is deleted once the operation reaches Completed, Failed
        /// or Canceled through UpdateStatus.
        /// </summary>
        public bool Queue(string path, string device,bool deleteFileAfterComplete=false)
        {
            var d = CommApi.GetBluetoothDeviceInfo(device);
            var operation = new FileTransferOperation(path, d.Raw8Address, d.Name, deleteFileAfterComplete);
            return Queue(operation);
        }

        public bool Queue(string path, byte[] raw8BluetoothAddress, string deviceName, bool deleteFileAfterComplete = false)
        {
            var operation = new FileTransferOperation(path, raw8BluetoothAddress, deviceName, deleteFileAfterComplete);
            return Queue(operation);
        }

        /// <summary>
        /// Adds the specified file transfer operation to the transfer queue or execute immediately.
        /// </summary>
        /// <param name="operation">The operation to be accepted.</param>
        /// <returns>true to enqueue the operation, false to refuse it.</returns>
        public bool Queue(IFileTransferOperation operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }

            // if the operation has been executed by current control
            if(_currentOperation!=null)
            {
                // An operation matches if it is the same object or has the same path and equal
                // address bytes; a match with the current operation is refused even after that
                // send has ended, because _currentOperation stays set until Do replaces it.
                if(object.ReferenceEquals(operation, _currentOperation)
                    ||(operation.Path==_currentOperation.Path && operation.Target.SequenceEqual(_currentOperation.Target)))
                {
                    return false;
                }
            }

            // Each entry is cast to the nested type, which holds because Queue only ever adds that
            // type.
            foreach (FileTransferOperation pending in PendingOperations)
            {
                if (object.ReferenceEquals(operation, pending)
					|| (operation.Path == pending.Path && operation.Target.SequenceEqual(pending.Target)))
                {
                	// A matching pending entry is refused outright when IsBluetoothDeviceExist
                	// returns false, whatever its status.
                	if (!CommApi.IsBluetoothDeviceExist())
                	{
                		return false;
                	}
                    //if the status is not ready, restart it.
                    else if (pending.Status != FileTransferOperationStatus.Ready)
                    {
                        // A matching entry that is not Ready, for example a Suspended one, moves
                        // to the front as Ready, so GetOperation, which takes the first
                        // non-Suspended entry, picks it next; the new object passed in is dropped.
                        // Dispatch is then requested even if a send is running, in which case it
                        // only ends its start.
                        PendingOperations.Remove(pending);
                        pending.Status = FileTransferOperationStatus.Ready;
                        PendingOperations.Insert(0, pending);
                        Dispatch();
                        return true;
                    }
                    // A matching entry that is already Ready is waiting its turn, so the duplicate
                    // is refused.
                    return false;
                }
            }

            // Other implementations are copied into the nested type with path, target and friendly
            // name; the copy starts Ready and never deletes its file.
            if (!(operation is FileTransferOperation))
            {
                var newOperation = new FileTransferOperation(operation.Path, operation.Target, operation.FriendlyTarget);
                operation = newOperation;
            }
            PendingOperations.Add(operation);

            Dispatch();
            return true;
        }

        /// <summary>
        /// Cancels or removes an existing operation.
        /// </summary>
        public bool Cancel(IFileTransferOperation operation)
        {
            if (operation == null)
                return false;

            //if it is current, cancels it.
            if (_currentOperation != null && object.ReferenceEquals(_currentOperation, operation))
            {
                // The BIP executor's Operation tells which executor runs the current send;
                // anything else is taken to be on the OPP executor. Abort throws
                // InvalidOperationException when that executor holds no operation, for instance
                // after its completion handler has cleared it.
                if (object.ReferenceEquals(_bipWorker.Operation, _currentOperation))
                {
                    _bipWorker.Abort();
                }
                else
                {
                    _oppWorker.Abort();
                }
                // True means the abort was requested: the status is Aborting now, and the final
                // status comes later from the executor's completion handler.
                return true;
            }
            else 
            {
                //remove from the pending queue.
                var binded = PendingOperations.Remove(operation);
                // Removing a pending entry marks it Failed through UpdateStatus, which runs
                // CleanUp, so a file queued with deleteFileAfterComplete is deleted here as well.
                if (binded)
                {
                    //due to it hasn't been sent, the data needn't be cleanup.
                    ((FancyFileTransferService.FileTransferOperation)operation).UpdateStatus(FileTransferOperationStatus.Failed);

                    //do not raise event due to it hasn't been sent.
                }
                
                return binded;
            }
        }

        /// <summary>
        /// Gets a IFileTransferOperation that identify the current execution.
        /// </summary>
        public IFileTransferOperation CurrentOperation
        {
            get { return _currentOperation; }
        }

        /// <summary>
        /// Occurs when the current operation has been changed.
        /// </summary>
        public event EventHandler<FileTransferOperationChangedEventArgs> CurrentOperationChanged;
        /// <summary>
        /// Handler exceptions are logged and swallowed, so a failing subscriber cannot break Do or
        /// the executor callbacks that raise this event.
        /// </summary>
        private void RaiseCurrentOperationChanged(FileTransferOperationChangedAction action)
        {
            var handler = CurrentOperationChanged;
            if (handler != null)
            {
                try
                {
                    handler(this, new FileTransferOperationChangedEventArgs(action));
                }
                catch (Exception e)
                {
                    Logging.Warn("Error happened in FancyFileTransferService.RaiseCurrentOperationChanged with {0}.", e.Message);
                }
            }
        }

        /// <summary>
        /// Gets an ordered collection of the pending file transfer queue.
        /// </summary>
        public ObservableCollection<IFileTransferOperation> PendingOperations { get; private set; }

        /// <summary>
        /// Gets an ordered collection of the completed file transfer queue.
        /// </summary>
        public ObservableCollection<IFileTransferOperation> CompletedOperations { get; private set; }

        /// <summary>
        /// Occurs when a file transfer process finishes.
        /// </summary>
        public event EventHandler Completed;
        /// <summary>
        /// Raised only from Do when the pick is null, that is when a dispatch after a finished or
        /// suspended send finds nothing left to start.
        /// </summary>
        private void RaiseCompleted()
        {
            var handler = Completed;
            if (handler != null)
            {
                try
                {
                    handler(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    Logging.Warn("Error happened in FancyFileTransferService.RaiseCompleted with {0}.", e.Message);
                }
            }
        }

        /// <summary>
        /// Cancels the current operation.
        /// </summary>
        public bool CancelCurrentOperation()
        {
            // Uses the same executor choice as Cancel, but an exception from Abort is logged and
            // reported as false instead of thrown.
            if (_currentOperation != null)
            {
                try
                {
                    if (object.ReferenceEquals(_bipWorker.Operation, _currentOperation))
                    {
                        _bipWorker.Abort();
                    }
                    else
                    {
                        _oppWorker.Abort();
                    }
                }
                catch (Exception e)
                {
                    Logging.Warn("Error happened in FancyFileTransferService.CancelCurrentOperation with {0}, current operation is {1}", e.Message,
                        object.ReferenceEquals(_bipWorker.Operation, _currentOperation)?"BipWorker":"OppWorker");
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pauses the current operation.
        /// </summary>
        public bool PauseCurrentOperation()
        {
            // Only the OPP executor can pause. IsPausable starts false and is copied from the OPP
            // client on each of its progress reports; the BIP executor never changes it, so a BIP
            // send is refused here.
            if (_currentOperation != null && _currentOperation.IsPausable)
            {
                try
                {
                    _oppWorker.Pause();
                }
                catch (Exception exception)
                {
                    Logging.Warn("Error happened in FancyFileTransferService.PauseCurrentOperation with {0}", exception.Message);
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raises the progress event.
        /// </summary>
        /// <param name="operation">Specified by observer, must be operation.</param>
        public void OnOperationProgress(IFileTransferOperation operation)
        {
            // Called for every executor progress report, abort and pause; each becomes a Progress
            // change, and the argument is not passed on.
            RaiseCurrentOperationChanged(FileTransferOperationChangedAction.Progress);
        }

        /// <summary>
        /// Dispatches the next operation.
        /// </summary>
        /// <param name="operation">Specified by observer, must be operation.</param>
        public void OnOperationCompleted(IFileTransferOperation operation)
        {
            // An executor that finishes, fails or suspends a send starts the next dispatch here;
            // the catch block in Do also calls this after Execute throws.
            Dispatch();
        }

        /// <summary>
        /// Executes a dispatch task to find the next operation to be executed.
        /// </summary>
        /// <remarks>
        /// In this method, a async task will be executed.
        /// </remarks>
        private void Dispatch()
        {
            // The work runs on a thread-pool thread because DispatchAsync may sleep for several
            // seconds while it waits for device service information.
            WaitCallback callback = DispatchAsync;
            ThreadPool.QueueUserWorkItem(callback);
        }

        private void DispatchAsync(object para)
        {
            // One dispatch at a time until Do has started what it picked; one asked for
            // meanwhile runs after that.
            Interlocked.Exchange(ref _dispatchAgain, 1);
            if (Interlocked.CompareExchange(ref _starting, 1, 0) != 0)
            {
                return;
            }
            // Cleared only after the flag is taken, so any request made from here until EndStart
            // sets it again and causes one rerun.
            Interlocked.Exchange(ref _dispatchAgain, 0);

            int StatusCheckCount, i;
            // With no current operation (the first send, or after Do found no device), the next
            // queued operation is started.
            if (_currentOperation == null)
            {
                // GetOperation gives null on an empty queue, which a dispatch asked again may
                // find; nothing is started then.
                FileTransferOperation operation = GetOperation();
                if (operation == null)
                {
                    EndStart();
                    return;
                }
                // For paths IsBipTypeFile accepts, up to five checks one second apart wait for the
                // device to report BIP support, and an OPP report on the first pass ends the wait
                // at once. Example: if neither service is reported, five BIP checks and five
                // one-second sleeps take about 5 s, and Do then chooses the executor again on its
                // own.
                StatusCheckCount = 5;
                if (CommApi.IsBipTypeFile(operation.Path))
                {
                    for (i = 0; i < StatusCheckCount; i++)
                    {
                        Logging.Info("####This file is bip file####");
                        if (IsDeviceServiceSupport(operation.Target, BIPServiceClassID_UUID6))
                        {
                            Logging.Info("remote device support BIP Service######");
                            break;
                        }

                        if ((i == 0) && (IsDeviceServiceSupport(operation.Target, OPPServiceClassID_UUID6)))
                        {
                            Logging.Info("remote device support OPP Service######");
                            break;
                        }
                        Thread.Sleep(1000);
                        if (i == StatusCheckCount - 1)
                        {
                            break;
                        }
                    }
                }                

                // Do runs on the context thread while _starting is still 1, and Do's EndStart
                // releases it; the delegate captures this dispatch's pick.
                _synchronizationContext.PostAndExecuteSecure(delegate { Do(operation); }, null);
            }
            else
            {
                // With a current operation, its Status decides. A Suspended one goes back to the
                // queue and the next is started without being recorded as completed. A finished
                // one is recorded by Do. Any other status (Ready, Progressing, Aborting, Pausing)
                // means a send is still running, so this dispatch only ends its start.
                switch (_currentOperation.Status)
                {
                    case FileTransferOperationStatus.Suspended:
                        Logging.Info("Receive Suspended event in DispatchAsync()!");
                        // The pick happens before the suspended operation is re-added, and
                        // GetOperation skips Suspended entries anyway, so it is not picked
                        // straight back.
                        FileTransferOperation operation = GetOperation();
                        _synchronizationContext.PostAndExecuteSecure(delegate {
                            // _currentOperation is read when the posted delegate runs, before Do
                            // replaces it, so the suspended operation is the one re-queued; no
                            // other Do can run in between while _starting is 1.
                            PendingOperations.Add(_currentOperation);
                            Do(operation, false);
                        }, null);
                        break;
                    case FileTransferOperationStatus.Completed:
                    case FileTransferOperationStatus.Canceled:
                    case FileTransferOperationStatus.Failed:
                        // A null pick here, from an empty queue, makes Do clear the current
                        // operation and raise Completed.
                        FileTransferOperation operation0 = GetOperation();
                        _synchronizationContext.PostAndExecuteSecure(delegate { Do(operation0); }, null);
                        break;
                    default:
                        // A rerun requested meanwhile comes back to this same branch until the
                        // running send changes its status.
                        EndStart();
                        break;
                }
            }
        }

        /// <summary>
        /// Runs on the context thread. recordCurrentOperation is false only for a suspended
        /// operation, which has already been put back in the queue instead of CompletedOperations.
        /// </summary>
        private void Do(FileTransferOperation operation, bool recordCurrentOperation = true)
        {
            if (_currentOperation != null)
            {
                if (recordCurrentOperation == true)
                {
                    CompletedOperations.Add(_currentOperation);
                }
            }

            // With no device, the pick goes back to the end of the queue and the current operation
            // becomes null, so the next Queue call or completion retries it through
            // DispatchAsync's first branch.
            if (CommApi.IsBluetoothDeviceExist())
            {
                _currentOperation = operation;
                // EndStart comes after _currentOperation is set, so a rerun dispatch sees the new
                // current operation and does not start a second send.
                EndStart();
                RaiseCurrentOperationChanged(FileTransferOperationChangedAction.Start);
                if (operation != null)
                {
                    try
                    {
                        // BIP is used only when IsBipTypeFile accepts the path, the device reports
                        // the BIP service at this moment, and the file is not empty; every other
                        // case, a zero-length file included, goes to the OPP executor.
                        if (CommApi.IsBipTypeFile(operation.Path) &&
                            IsDeviceServiceSupport(operation.Target, BIPServiceClassID_UUID6) && (operation.Size > 0))
                        {
                            _bipWorker.Execute(operation);
                        }
                        else
                        {
                            _oppWorker.Execute(operation);
                        }
                    }
                    catch (Exception e)
                    {
                        // A send the client refuses has failed; the queue moves on as after any
                        // other failure.
                        Logging.Warn("Error happened in FancyFileTransferService.Do with {0}", e.Message);
                        operation.UpdateStatus(FileTransferOperationStatus.Failed);
                        OnOperationCompleted(operation);
                    }
                }
                else
                {
                    // The queue had nothing to start, and the current operation has just been set
                    // to null.
                    RaiseCompleted();
                    return;
                }
            }
            else
            {
                _currentOperation = null;
                EndStart();
                if (operation != null)
                {
                    PendingOperations.Add(operation);
                }
                RaiseCurrentOperationChanged(FileTransferOperationChangedAction.Progress);
            }
        }

        /// <summary>Ends a dispatch's start and runs the dispatch asked for meanwhile.</summary>
        private void EndStart()
        {
            // _starting is released before _dispatchAgain is read. A dispatch arriving in between
            // either takes _starting itself or leaves _dispatchAgain at 1 for this read, so no
            // request is lost; at worst one extra dispatch runs and finds nothing new.
            Interlocked.Exchange(ref _starting, 0);
            if (Interlocked.Exchange(ref _dispatchAgain, 0) == 1)
            {
                Dispatch();
            }
        }

        private bool IsDeviceServiceSupport(byte[] address, int serviceId)
        {
            // The device is looked up on every call, so the answer can differ between
            // DispatchAsync's wait and Do's executor choice.
            var info = CommApi.GetBluetoothDeviceInfo(address);

            return info.IsServiceSupported(serviceId);
        }

        private FileTransferOperation GetOperation()
        {
            FileTransferOperation operation = null;

            // The pick and the removal run on the sync context's thread, which owns the collection
            // and where Queue adds to it, so no add lands in the middle of the walk.
            _synchronizationContext.SendAndExecuteSecure(delegate
            {
                // Suspended entries are skipped. If the queue is empty or every entry is
                // Suspended, operation stays null and Remove(null) removes nothing.
                foreach (FileTransferOperation Pendingoperation in this.PendingOperations)
                {
                    if (Pendingoperation.Status != FileTransferOperationStatus.Suspended)
                    {
                        operation = Pendingoperation;
                        break;
                    }
                }

                this.PendingOperations.Remove(operation);
            }, null);

            return operation;
        }

        /// <summary>
        /// Disposes both clients once; a second call does nothing, and queued operations and
        /// _currentOperation are left as they are.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing)
                {
                    _oppWorker.Dispose();
                    _bipWorker.Dispose();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Runs one BipClient send at a time: Execute stores the operation and starts the send, the
        /// client's events update Position and Status, and completion clears Operation before the
        /// observer is told.
        /// </summary>
        internal class BipFileTransferOperationExecutor : IDisposable
        {
            private readonly BipClient _bipClient;
            private readonly WeakReference _observer;
            private bool _disposed;

            public BipFileTransferOperationExecutor(IFileTransferOperationObserver observer)
            {
                // With the weak reference, the executor does not keep the service alive; once the
                // service is collected, Observer returns null and callbacks still update the
                // operation but notify no one.
                _observer = new WeakReference(observer);
                _bipClient = new BipClient();

                _bipClient.SendFileProgressChanged += BipClient_SendFileProgressChanged;
                _bipClient.SendFileCompleted += BipClient_SendFileCompleted;
            }

            public FileTransferOperation Operation { get; private set; }

            public void Execute(FileTransferOperation operation)
            {
                if (operation == null)
                {
                    throw new ArgumentNullException("operation");
                }
                this.Operation = operation;
                // Starts the send and returns at once; results arrive through the two handlers
                // wired in the constructor.
                _bipClient.SendFileAsync(Operation.Path, CommApi.ToPlain6BluetoothAddress(operation.Target));
            }

            public void Abort()
            {
                if (Operation == null)
                {
                    throw new InvalidOperationException();
                }
                // Status becomes Aborting before the cancel request, and listeners see it through
                // the progress notice; the completion handler later sets Failed when e.Error is
                // set and Completed otherwise.
                Operation.Status = FileTransferOperationStatus.Aborting;
                _bipClient.CancelAsync();
                IFileTransferOperationObserver observer = Observer;
                if (observer != null)
                {
                    observer.OnOperationProgress(Operation);
                }
            }

            private IFileTransferOperationObserver Observer
            {
                get
                {
                    return (_observer != null && _observer.IsAlive) ? (IFileTransferOperationObserver)_observer.Target : null;
                }
            }

            private void BipClient_SendFileCompleted(object sender, AsyncCompletedEventArgs e)
            {
                if (Operation == null)
                {
                    return;
                }
                if (e.Error != null)
                {
                    Operation.UpdateStatus(FileTransferOperationStatus.Failed);
                }
                else
                {
                    Operation.UpdateStatus(FileTransferOperationStatus.Completed);
                }
                IFileTransferOperationObserver observer = Observer;
                if (observer != null)
                {
                    FileTransferOperation operation = Operation;
                    // Operation is cleared before the observer is called, so an Execute caused by
                    // the resulting dispatch is not undone by this handler afterwards.
                    Operation = null;
                    observer.OnOperationCompleted(operation);
                }
            }

            private void BipClient_SendFileProgressChanged(object sender, SendFileProgressChangedEventArgs e)
            {
                // Status and Position are set directly rather than through UpdateStatus, so
                // progress never triggers file cleanup.
                Operation.Status = FileTransferOperationStatus.Progressing;
                Operation.Position = e.BytesSent;

                IFileTransferOperationObserver observer = Observer;
                if (observer != null)
                {
                    observer.OnOperationProgress(Operation);
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                if (_disposed == false)
                {
                    if (disposing)
                    {
                        _bipClient.Dispose();
                    }

                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the BIP executor and adds Pause and a Suspended outcome: a
        /// paused send completes with e.Suspended, and the operation is handed back with status
        /// Suspended.
        /// </summary>
        internal class OppFileTransferOperationExecutor : IDisposable
        {
            private readonly OppClient _oppClient;
            private readonly WeakReference _observer;
            private bool _disposed;

            public OppFileTransferOperationExecutor(IFileTransferOperationObserver observer)
            {
                _observer = new WeakReference(observer);
                _oppClient = new OppClient();

                _oppClient.SendFileProgressChanged += OppClient_SendFileProgressChanged;
                _oppClient.SendFileCompleted+= OppClient_SendFileCompleted;
            }

            public FileTransferOperation Operation { get; private set; }

            public void Execute(FileTransferOperation operation)
            {
                if (operation == null)
                {
                    throw new ArgumentNullException("operation");
                }
                this.Operation = operation;
                _oppClient.SendFileAsync(Operation.Path, CommApi.ToPlain6BluetoothAddress(operation.Target));         
            }

            public void Abort()
            {
                if (Operation == null)
                {
                    throw new InvalidOperationException();
                }
                Operation.Status = FileTransferOperationStatus.Aborting;
                _oppClient.CancelAsync();
                IFileTransferOperationObserver observer = Observer;
                if (observer != null)
                {
                    observer.OnOperationProgress(Operation);
                }

            }

            /// <summary>
            /// Shows Pausing until the completion handler sees e.Suspended and sets Suspended; like
            /// Abort, it throws when no operation is held.
            /// </summary>
            public void Pause()
            {
                if (Operation == null)
                {
                    throw new InvalidOperationException();
                }
                Operation.Status = FileTransferOperationStatus.Pausing;
                _oppClient.PauseAsync();
                IFileTransferOperationObserver observer = Observer;
                if (observer != null)
                {
                    observer.OnOperationProgress(Operation);
                }
            }

            private IFileTransferOperationObserver Observer
            {
                get
                {
                    return (_observer != null && _observer.IsAlive) ? (IFileTransferOperationObserver)_observer.Target : null;
                }
            }

            private void OppClient_SendFileCompleted(object sender, SendFileCompletedEventArgs e)
            {
                if (Operation == null)
                {
                    return;
                }
                if (e.Error != null)
                {
                    Operation.UpdateStatus(FileTransferOperationStatus.Failed);
                }
                else if (e.Suspended)
                {
                    // Set directly, since Suspended is not one of UpdateStatus's final states; the
                    // file is kept, and DispatchAsync's Suspended branch re-queues the operation.
                    Operation.Status = FileTransferOperationStatus.Suspended;
                }
                else
                {
                    Operation.UpdateStatus(FileTransferOperationStatus.Completed);
                }
                IFileTransferOperationObserver observer = Observer;
                if (observer != null)
                {
                    FileTransferOperation operation = Operation;
                    Operation = null;
                    observer.OnOperationCompleted(operation);
                }
            }

            private void OppClient_SendFileProgressChanged(object sender, SendFileProgressChangedEventArgs e)
            {
                Operation.Status = FileTransferOperationStatus.Progressing;
                Operation.Position = e.BytesSent;
                // IsPausable follows the client on every report, and PauseCurrentOperation checks
                // this value.
                Operation.IsPausable = _oppClient.IsPausable;

                IFileTransferOperationObserver observer = Observer;
                if (observer != null)
                {
                    observer.OnOperationProgress(Operation);
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                if (_disposed == false)
                {
                    if (disposing)
                    {
                        _oppClient.Dispose();
                    }

                    _disposed = true;
                }
            }
        }

        internal class FileTransferOperation: IFileTransferOperation
        {
            public FileTransferOperation(string path, byte[] raw8BluetoothAddress, string deviceName, bool deleteFileAfterComplete = false)
            {
                if (path == null)
                {
                    throw new ArgumentNullException("path");
                }
                if (raw8BluetoothAddress == null)
                {
                    throw new ArgumentNullException("raw8BluetoothAddress");
                }

                FileInfo fi = new FileInfo(path);

                this.Path = path;
                this.Name = System.IO.Path.GetFileName(path);
                this.Target = raw8BluetoothAddress;
                // FileInfo.Length throws FileNotFoundException when the file does not exist, so
                // Queue fails for a missing path before anything is added; Size is the length at
                // this moment.
                this.Size = (ulong)fi.Length;
                this.Position = 0;
                this.FriendlyTarget = deviceName;
                this.IsPausable = false;

                this.CreationTime = DateTime.Now;
                this.Status = FileTransferOperationStatus.Ready;

                DeleteFileAfterComplete = deleteFileAfterComplete;
            }

            public string Name { get; private set; }

            public string Path { get; private set; }

            public ulong Size { get; private set; }

            public byte[] Target { get; private set; }

            public string FriendlyTarget { get; private set; }

            public FileTransferOperationStatus Status { get; internal set; }

            public bool IsPausable { get; internal set; }

            public DateTime CreationTime { get; private set; }

            public ulong Position { get; internal set; }

            internal bool DeleteFileAfterComplete { get; private set; }

            /// <summary>
            /// Deletes the source file only when that was requested at creation; UpdateStatus calls
            /// it on reaching a final status.
            /// </summary>
            internal void CleanUp()
            {
                if (DeleteFileAfterComplete)
                {
                    File.Delete(Path);
                }
            }

            /// <summary>
            /// Updates the state of this operation.
            /// </summary>
            internal bool UpdateStatus(FileTransferOperationStatus status)
            {
                // Completed, Failed and Canceled are final: after one is reached, further updates
                // return false and change nothing, so cleanup runs once. Example: a send marked
                // Failed that later gets Completed stays Failed.
                if (this.Status == FileTransferOperationStatus.Completed
                    || this.Status == FileTransferOperationStatus.Failed
                    || this.Status == FileTransferOperationStatus.Canceled)
                {
                    return false;
                }

                if (status == FileTransferOperationStatus.Completed
                    || status == FileTransferOperationStatus.Failed
                    || status == FileTransferOperationStatus.Canceled)
                {
                    CleanUp();
                }

                this.Status = status;

                return true;
            }

            /// <summary>
            /// Returns false and leaves the value alone when it already matches, true when it
            /// changed.
            /// </summary>
            protected bool UpdateIsPausable(bool isPausable)
            {
                if (this.IsPausable == isPausable)
                {
                    return false;
                }

                this.IsPausable = isPausable;
                return true;
            }
        }
    }
}
