using System;
using System.Collections;
using System.Windows;
using System.Windows.Threading;
using ValteNor.Services;
using ValteNor.Infrastructure;

namespace ValteNor.Tasks
{
    /// <summary>
    /// Represents a task that schedules to cancel pending files operations.
    /// </summary>
    public class ScheduleCancelPendingFilesTask : UserTask<object>
    {
        private IFileTransferService _service;
        private IList _operations;

        /// <summary>
        /// Initializes a new instance of the ScheduleCancelPendingFilesTask class.
        /// </summary>
        /// <param name="service">The file transfer service.</param>
        /// <param name="operations">The file transfer operation list.</param>
        public ScheduleCancelPendingFilesTask(IFileTransferService service, IList operations)
        {
            _service = service;
            _operations = operations;
        }

        /// <summary>
        /// Executes the task.
        /// </summary>
        /// <returns>Null.</returns>
        public override object Execute()
        {
            // The list is copied into an array so changes made to it by the cancellations cannot
            // invalidate this loop.
            IFileTransferOperation[] array = new IFileTransferOperation[_operations.Count];
            _operations.CopyTo(array, 0);

            Dispatcher dispatcher = Application.Current.Dispatcher;
            foreach (IFileTransferOperation item in array)
            {
                // Completed operations are skipped; every other status, including failed or
                // already cancelled ones, is still passed to Cancel.
                if (item.Status != FileTransferOperationStatus.Completed)
                {
                    // Each cancel is posted separately at idle priority on the UI dispatcher, so
                    // one that throws is logged without affecting the rest.
                    dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action<IFileTransferOperation>)(op =>
                    {
                        try
                        {
                            _service.Cancel(op);
                        }
                        catch (Exception ex)
                        {
                            Logging.Warn("Despatcher Error : Tasks.ScheduleCancelSendingFilesTask.Execute : {0}.", ex.Message);
                        }
                    }), item);
                }
            }

            return null;
        }
    }
}
