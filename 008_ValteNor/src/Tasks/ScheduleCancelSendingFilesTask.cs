using System;
using System.Collections;
using System.Windows;
using System.Windows.Threading;
using ValteNor.Services;
using ValteNor.Infrastructure;

namespace ValteNor.Tasks
{
    /// <summary>
    /// Represents a task that schedules to cancel sending files operations.
    /// </summary>
    public class ScheduleCancelSendingFilesTask : UserTask<object>
    {
        private IFileTransferService _service;
        private IList _operations;

        /// <summary>
        /// Initializes a new instance of the ScheduleCancelSendingFilesTask class.
        /// </summary>
        /// <param name="service">The file transfer service.</param>
        /// <param name="operations">The file transfer operation list.</param>
        public ScheduleCancelSendingFilesTask(IFileTransferService service, IList operations)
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
            // Snapshots the list first so cancellations that change the original collection cannot
            // break the enumeration.
            IFileTransferOperation[] array = new IFileTransferOperation[_operations.Count];
            _operations.CopyTo(array, 0);

            // Application.Current must exist, since each cancel is posted to the UI dispatcher.
            Dispatcher dispatcher = Application.Current.Dispatcher;
            foreach (IFileTransferOperation item in array)
            {
                // ApplicationIdle lets each cancel run only after the UI has finished pending
                // work; a failing cancel is logged and does not stop the others.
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

            return null;
        }
    }
}
