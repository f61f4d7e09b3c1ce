/*
 * Runs background work and defines the contracts shared by file transfer, audio, permission and
 * tray services. A UserTask runs Execute on a worker thread and catches any exception. It then
 * posts Completed, with the result or the error, to the synchronization context captured when the
 * task was queued. EchoWorker chains every queued task onto the previous one, so tasks run one at
 * a time in queue order. Queue builds a task from constructor arguments by reflection and finds
 * its UserTask<T> base to choose the result type.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using CommApiInterop;
using ValteNor.Infrastructure;
using ValteNor.NotifyIcons;

namespace ValteNor.Services
{
    public delegate void AsyncUserCallback(object result, Exception error);

    public class UserTaskCompletedEventArgs<T> : EventArgs
    {
        public UserTaskCompletedEventArgs(T result, Exception error)
        {
            Result = result;
            Error = error;
        }

        public T Result { get; private set; }
        public Exception Error { get; private set; }
    }

    public delegate void UserTaskCompletedEventArgsEventHandler<T>(object sender, UserTaskCompletedEventArgs<T> e);

    /// <summary>Work for the background worker; Completed is raised on the thread that queued it.</summary>
    public abstract class UserTask<T>
    {
        public event UserTaskCompletedEventArgsEventHandler<T> Completed;

        public abstract T Execute();

        internal void Run(SynchronizationContext context)
        {
            // If Execute throws, Result stays default(T) and Error carries the exception.
            T result = default(T);
            Exception error = null;
            try
            {
                result = Execute();
            }
            catch (Exception e)
            {
                error = e;
            }
            // Completion goes to the queuing thread's context rather than the worker thread.
            context.PostAndExecuteSecure(state =>
            {
                // Copying the handler first keeps a handler removed just after the null check from
                // being called as null.
                UserTaskCompletedEventArgsEventHandler<T> handler = Completed;
                if (handler != null)
                    handler(this, new UserTaskCompletedEventArgs<T>(result, error));
            }, null);
        }
    }

    /// <summary>Runs user tasks in the background, one after another, in the order queued.</summary>
    public static class EchoWorker
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Starts as an already completed task, so the first queued task runs at once.
        /// </summary>
        private static System.Threading.Tasks.Task _last = System.Threading.Tasks.Task.FromResult(0);

        public static void QueueUserTask<T>(UserTask<T> task)
        {
            if (task == null)
                throw new ArgumentNullException("task");
            // Captured on the queuing thread, because the continuation runs on a pool thread that
            // lacks this context.
            SynchronizationContext context = SynchronizationContext.Current;
            // The lock keeps the chain linear when several threads queue at once. Each task waits
            // for the previous one, however that one ended.
            lock (_lock)
                _last = _last.ContinueWith(t => task.Run(context));
        }

        /// <summary>Builds the task from the constructor arguments and queues it.</summary>
        public static void Queue<TTask>(params object[] args)
        {
            // Activator chooses the constructor that matches the given arguments.
            object task = Activator.CreateInstance(typeof(TTask), args);
            Type type = typeof(TTask);
            // Walks up the base types; a class deriving from UserTask<Phonebook> gives Phonebook
            // as T.
            while (type != null && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(UserTask<>)))
                type = type.BaseType;
            if (type == null)
                throw new ArgumentException(typeof(TTask).Name + " is no user task.");
            // Calls QueueUserTask synchronously, so the context it captures is still the caller's.
            typeof(EchoWorker).GetMethod("QueueUserTask").MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new[] { task });
        }
    }

    /// <summary>
    /// The state of a file transfer. The transfer window reads some states under other names:
    /// InProgress is Progressing, Cancelled is Canceled, and the older names equal the newer ones.
    /// </summary>
    public enum FileTransferOperationStatus
    {
        Ready,
        Progressing,
        Aborting,
        Pausing,
        Suspended,
        Completed,
        Canceled,
        Failed,
        /// <summary>
        /// The aliases share numbers with the main names, so a Status of Progressing also equals
        /// InProgress and Sending.
        /// </summary>
        InProgress = Progressing,
        Cancelled = Canceled,
        Pending = Ready,
        Sending = Progressing,
        Cancelling = Aborting,
        Paused = Suspended,
        Error = Failed,
    }

    /// <summary>
    /// What changed about the current transfer: a new one started (Set), or the running one
    /// progressed (Modified).
    /// </summary>
    public enum FileTransferOperationChangedAction
    {
        Start,
        Progress,
        /// <summary>
        /// Set and Start are the same value, as are Modified and Progress.
        /// </summary>
        Set = Start,
        Modified = Progress,
    }

    public class FileTransferOperationChangedEventArgs : EventArgs
    {
        public FileTransferOperationChangedEventArgs(FileTransferOperationChangedAction action)
        {
            Action = action;
        }

        public FileTransferOperationChangedAction Action { get; private set; }
    }

    public interface IFileTransferOperation
    {
        string Name { get; }
        string Path { get; }
        ulong Size { get; }
        byte[] Target { get; }
        string FriendlyTarget { get; }
        FileTransferOperationStatus Status { get; }
        bool IsPausable { get; }
        DateTime CreationTime { get; }
        ulong Position { get; }
    }

    public interface IFileTransferOperationObserver
    {
        void OnOperationProgress(IFileTransferOperation operation);
        void OnOperationCompleted(IFileTransferOperation operation);
    }

    public interface IFileTransferService
    {
        bool Queue(string path, string device, bool deleteFileAfterComplete = false);
        bool Queue(string path, byte[] raw8BluetoothAddress, string deviceName, bool deleteFileAfterComplete = false);
        bool Queue(IFileTransferOperation operation);
        bool Cancel(IFileTransferOperation operation);
        bool CancelCurrentOperation();
        bool PauseCurrentOperation();
        IFileTransferOperation CurrentOperation { get; }
        event EventHandler<FileTransferOperationChangedEventArgs> CurrentOperationChanged;
        ObservableCollection<IFileTransferOperation> PendingOperations { get; }
        ObservableCollection<IFileTransferOperation> CompletedOperations { get; }
        event EventHandler Completed;
    }

    public interface IAudioService
    {
        void ProcessAudioCommand(AudioCmd cmd);
    }

    public interface IShowUiService
    {
        UserPermission ShowPermissionDialog(uint uuid, string name, int timeout);
    }

    public interface IPriorityBasedNotifyIconManager
    {
        void Run();
        void DisplayNotifyIcon(SystemTrayIcon trayIcon, int priority, int notifyType, uint uuid, object extension);
    }
}
