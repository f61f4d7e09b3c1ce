/*
 * Drives a WPF window that queues files for Bluetooth sending and shows the running transfer,
 * pending transfers and finished ones. Files come in three ways: the public AddFiles call, the
 * file-open dialog, or a drag-and-drop. All of them end by queuing a ScheduleAddSendingFilesTask
 * against the shared IFileTransferService through EchoWorker. The service's events flow back in
 * through two handlers: one rebuilds CurrentTransfer and refreshes the cancel and pause commands,
 * and the other closes the window once nothing is pending. IsAddingFiles is shared state that
 * stops the window from closing while files are still being added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Collections;

using System.Windows;
using System.Windows.Input;
using WinFormsDialog = System.Windows.Forms.OpenFileDialog;
using WinFormsDialogResult = System.Windows.Forms.DialogResult;
using WinFormsApplication = System.Windows.Forms.Application;

using ValteNor.Infrastructure;
using ValteNor.Tasks;
using ValteNor.Services;
using ValteNor.Toolkit.Commands;

using CommApiInterop;
using Microsoft.Win32;

using Colut = System.Collections.ObjectModel;

namespace ValteNor
{
    /// <summary>
    /// Binds the transfer service's pending and completed collections straight to the view and adds
    /// commands that act on them.
    /// </summary>
    public class FileTaskManagerViewModel : WindowViewModel
    {
        /// <summary>
        /// Resolved once in the constructor and used by every command, so the service has to be
        /// registered with ServiceLocator before this view model is built.
        /// </summary>
        private readonly IFileTransferService _fileTransferService = null;

        /// <summary>
        /// Indicates whether files are currently being added.
        /// </summary>
        public bool IsAddingFiles
        {
            get;
            set;
        }

        /// <summary>
        /// Event subscriptions are made before any command exists, so a service event can arrive
        /// while the command properties are still null.
        /// </summary>
        public FileTaskManagerViewModel()
        {
            _fileTransferService = ServiceLocator.GetInstance<IFileTransferService>();
            _fileTransferService.CurrentOperationChanged += FileTransferService_CurrentOperationChanged;
            _fileTransferService.Completed += FileTransferService_Completed;

            this.AddFileCommand = new DelegateCommand<object>(new Action<object>(this.AddFile));
            this.CancelCurrentTransferCommand = new DelegateCommand<object>(this.CancelCurrentTransfer, this.CanCancelCurrentTransfer);
            this.PauseCurrentTransferCommand = new DelegateCommand<object>(this.PauseCurrentTransfer, this.CanPauseCurrentTransfer);

            this.DeletePendingOperationCommand = new DelegateCommand<IList>(this.DeletePendingOperation, this.CanDeletePendingOperation);
            this.ContinuePendingOperationCommand = new DelegateCommand<IList>(this.ContinuePendingOperation, this.CanContinuePendingOperation);
            this.ClearHistoryOperationCommand = new DelegateCommand<object>(this.ClearHistoryOperation, this.CanClearHistoryOperation);

            this.DropFilesCommand = new DelegateCommand<System.Windows.IDataObject>(this.DropFiles);
        }

        /// <summary>
        /// Backing field for CurrentTransfer, which the Modified branch of the operation-changed
        /// handler updates in place.
        /// </summary>
        private FileTransferDetail _transferSummary;

        /// <summary>
        /// Raises PropertyChanged only when a different reference is assigned. In-place updates
        /// through Assign therefore rely on FileTransferDetail raising its own notifications.
        /// </summary>
        public FileTransferDetail CurrentTransfer
        {
            get
            {
                return _transferSummary;
            }
            set
            {
                if (_transferSummary != value)
                {
                    _transferSummary = value;
                    this.RaisePropertyChanged("CurrentTransfer");
                }
            }
        }

        /// <summary>
        /// Returns the service's live collection rather than a copy, so the view sees the service's
        /// own adds and removals.
        /// </summary>
        public ObservableCollection<IFileTransferOperation> PendingOperations
        {
            get
            {
                return _fileTransferService.PendingOperations;
            }
        }

        public ObservableCollection<IFileTransferOperation> HistoryOperations
        {
            get
            {
                return _fileTransferService.CompletedOperations;
            }
        }

        /// <summary>
        /// Drops every source that no supported local Bluetooth service can send. With a device
        /// address, it queues to that device and shows the window. Without one, it falls back to
        /// the device-picker path. deleteFilesAfterComplete is passed through unchanged.
        /// </summary>
        public void AddFiles(IEnumerable<string> sources, byte[] raw8BluetoothAddress, bool deleteFilesAfterComplete = false)
        {
            List<string> workingFiles = new List<string>();
            try
            {
                //Check for the availibity of file transfer support
                foreach (var source in sources)
                {
                    // A BIP-type file whose service is missing is not rejected here; it still
                    // falls to the second check and is kept if that service is supported.
                    if (CommApi.IsBipTypeFile(source) && BluetoothIsLocalServiceSupported(0x111Bu))
                    {
                        workingFiles.Add(source);
                    }
                    else if (BluetoothIsLocalServiceSupported(0x1105u))
                    {
                        workingFiles.Add(source);
                    }
                }

                // If no file passes the checks, or any check throws, the method returns without
                // showing the window or setting IsAddingFiles.
                if (workingFiles.Count == 0)
                    return;
            }
            catch (Exception)
            {
                return;
            }

            try
            {
                // Set before queuing so that a Completed event raised meanwhile does not close the
                // window.
                IsAddingFiles = true;

                if (raw8BluetoothAddress != null)
                {
                    BluetoothDeviceInfo deviceInfo = CommApi.GetBluetoothDeviceInfo(raw8BluetoothAddress);
                    EchoWorker.Queue<ScheduleAddSendingFilesTask>(_fileTransferService, workingFiles, deviceInfo, deleteFilesAfterComplete);
                    this.ShowView();
                }
                else
                {
                    // With a List and a bool, this call binds to the private overload, which asks
                    // the user for a device.
                    AddFiles(workingFiles, deleteFilesAfterComplete);
                }
            }
            finally
            {
                IsAddingFiles = false;
            }
        }

        /// <summary>
        /// Shows the window first so the device dialog can be parented to ViewHandle. Nothing is
        /// queued if the dialog is dismissed. The dialog and drop paths call this directly and so
        /// skip the local service check.
        /// </summary>
        private void AddFiles(IEnumerable<string> sources, bool deleteFilesAfterComplete = false)
        {
            this.ShowView();

            SelectBluetoothDeviceDialog selectDeviceDialog = new SelectBluetoothDeviceDialog(this.ViewHandle);
            if (selectDeviceDialog.Show())
            {
                EchoWorker.Queue<ScheduleAddSendingFilesTask>(_fileTransferService, sources, selectDeviceDialog.DeviceInfo, deleteFilesAfterComplete);
            }
        }

        #region RP_CommandProperty

        public DelegateCommand<object> CancelCurrentTransferCommand
        {
            get
            {
                return _cancelCurrentTransferCommand;
            }
            private set
            {
                if (_cancelCurrentTransferCommand != value)
                {
                    _cancelCurrentTransferCommand = value;
                    this.RaisePropertyChanged("CancelCurrentTransferCommand");
                }
            }
        }
        private DelegateCommand<object> _cancelCurrentTransferCommand;

        private void CancelCurrentTransfer(object parameter)
        {
            _fileTransferService.CancelCurrentOperation();
        }

        /// <summary>
        /// Cancel is enabled only while a transfer exists and is InProgress. The service's
        /// operation-changed handler re-evaluates it.
        /// </summary>
        private bool CanCancelCurrentTransfer(object parameter)
        {
            FileTransferDetail transfer = this.CurrentTransfer;
            return transfer != null && transfer.Status == FileTransferOperationStatus.InProgress;
        }

        public DelegateCommand<object> PauseCurrentTransferCommand
        {
            get
            {
                return _pauseCurrentTransferCommand;
            }
            private set
            {
                if (_pauseCurrentTransferCommand != value)
                {
                    _pauseCurrentTransferCommand = value;
                    this.RaisePropertyChanged("PauseCurrentTransferCommand");
                }
            }
        }
        private DelegateCommand<object> _pauseCurrentTransferCommand;

        private void PauseCurrentTransfer(object parameter)
        {
            _fileTransferService.PauseCurrentOperation();
        }

        /// <summary>
        /// Pause also needs IsPausable, so an in-progress transfer that cannot pause leaves Pause
        /// disabled while Cancel stays enabled.
        /// </summary>
        private bool CanPauseCurrentTransfer(object parameter)
        {
            FileTransferDetail transfer = this.CurrentTransfer;
            return transfer != null && transfer.IsPausable && transfer.Status == FileTransferOperationStatus.InProgress;
        }

        public ICommand DeletePendingOperationCommand
        {
            get
            {
                return _deletePendingOperationCommand;
            }
            private set
            {
                if (_deletePendingOperationCommand != value)
                {
                    _deletePendingOperationCommand = value;
                    this.RaisePropertyChanged("DeletePendingOperationCommand");
                }
            }
        }
        private ICommand _deletePendingOperationCommand;

        private void DeletePendingOperation(System.Collections.IList operations)
        {
            this.DeleteOperations(operations);
        }

        private void DeleteOperations(IList operations)
        {
            // Hands the selected items to EchoWorker as they are; no copy is made here.
            EchoWorker.Queue<ScheduleCancelSendingFilesTask>(_fileTransferService, operations);
        }

        public void DeleteAllPendingOperations()
        {
            // Passes the service's live pending collection, not the view's selection.
            EchoWorker.Queue<ScheduleCancelPendingFilesTask>(_fileTransferService, this.PendingOperations);
        }

        private bool CanDeletePendingOperation(System.Collections.IList operations)
        {
            // Disabled for a null or empty selection, so DeleteOperations is never queued with
            // nothing to do.
            return operations != null && operations.Count > 0;
        }

        public ICommand ContinuePendingOperationCommand
        {
            get
            {
                return _continuePendingOperationCommand;
            }
            private set
            {
                if (_continuePendingOperationCommand != value)
                {
                    _continuePendingOperationCommand = value;
                    this.RaisePropertyChanged("ContinuePendingOperationCommand");
                }
            }
        }
        private ICommand _continuePendingOperationCommand;

        private void ContinuePendingOperation(System.Collections.IList parameter)
        {
            // Copies the selection into an array first, so changes to the bound list while
            // operations are re-queued do not disturb the loop.
            IFileTransferOperation[] operations = new IFileTransferOperation[parameter.Count];
            parameter.CopyTo(operations, 0);
            foreach (IFileTransferOperation operation in operations)
            {
                if (operation.Status == FileTransferOperationStatus.Cancelled)
                {
                    _fileTransferService.Queue(operation);
                }
            }
        }

        /// <summary>
        /// Enabled if at least one selected item is Cancelled. For example, a selection of one
        /// InProgress and one Cancelled item enables it, and only the Cancelled one is re-queued.
        /// </summary>
        private bool CanContinuePendingOperation(IList parameter)
        {
            if (parameter == null)
                return false;
            foreach (IFileTransferOperation operation in parameter)
            {
                if (operation.Status == FileTransferOperationStatus.Cancelled)
                    return true;
            }
            return false;
        }

        public ICommand ClearHistoryOperationCommand
        {
            get
            {
                return _clearHistoryOperationCommand;
            }
            private set
            {
                if (_clearHistoryOperationCommand != value)
                {
                    _clearHistoryOperationCommand = value;
                    this.RaisePropertyChanged("ClearHistoryOperationCommand");
                }
            }
        }
        private ICommand _clearHistoryOperationCommand;

        private void ClearHistoryOperation(object parameter)
        {
            // Clears the service's completed collection itself, so the history is emptied at its
            // source, not only in this view.
            if (this.HistoryOperations != null)
            {
                this.HistoryOperations.Clear();
            }
        }

        private bool CanClearHistoryOperation(object parameter)
        {
            return this.HistoryOperations != null && this.HistoryOperations.Count > 0;
        }

        public ICommand AddFileCommand
        {
            get;
            private set;
        }

        private void AddFile(object parameter)
        {
            this.IsAddingFiles = true;
            try
            {
                // Uses the WinForms dialog, which the using block disposes. FileNames holds every
                // chosen path because Multiselect is on.
                using (WinFormsDialog dialog = new WinFormsDialog())
                {
                    dialog.Multiselect = true;
     
                    if (dialog.ShowDialog() != WinFormsDialogResult.OK)
                    {
                        return;
                    }

                    // A string array binds to the private overload, so the user still picks the
                    // target device after choosing files.
                    this.AddFiles(dialog.FileNames);
                }
            }
            finally
            {
                this.IsAddingFiles = false;
            }
        }

        public ICommand DropFilesCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Drops are filtered to paths that exist on disk and then go through the same
        /// device-picker path as the dialog.
        /// </summary>
        private void DropFiles(System.Windows.IDataObject parameter)
        {
            IEnumerable<string> filenames = GetDroppedFiles(parameter);
            AddFiles(filenames);
        }

        // Obtains the dragged files from the specified data object.
        private static IEnumerable<string> GetDroppedFiles(System.Windows.IDataObject dobj)
        {
            // Returns null when the drop carries no FileDrop data, such as plain text, and the
            // method then yields nothing.
            string[] filenames = dobj.GetData(System.Windows.DataFormats.FileDrop) as string[];
            if (filenames == null)
                yield break;

            foreach (string filename in filenames)
            {
                // Skips directories and vanished paths, since File.Exists is false for them.
                if (!File.Exists(filename))
                    continue;

                yield return filename;
            }
        }

        #endregion

        #region events

        /// <summary>
        /// Mirrors the service's current operation into CurrentTransfer. A Modified change updates
        /// the existing detail in place; any other action, or the first operation, builds a new
        /// one. A null current operation clears it.
        /// </summary>
        private void FileTransferService_CurrentOperationChanged(object sender, FileTransferOperationChangedEventArgs e)
        {
            IFileTransferOperation currentOperation = _fileTransferService.CurrentOperation;
            if (currentOperation != null)
            {
                if (e.Action == FileTransferOperationChangedAction.Modified)
                {
                    _transferSummary.Assign(currentOperation);
                }
                else
                {
                    this.CurrentTransfer = new FileTransferDetail(currentOperation);  
                }
            }
            else
            {
                this.CurrentTransfer = null;
            }

            // CurrentTransfer drives both predicates, so both commands must re-query after every
            // change for the buttons to update.
            this.CancelCurrentTransferCommand.RaiseCanExecuteChanged();
            this.PauseCurrentTransferCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Closes the window only when the service reports completion, no add is in progress, and
        /// nothing is left pending.
        /// </summary>
        private void FileTransferService_Completed(object sender, EventArgs e)
        {
            if (!this.IsAddingFiles && this.PendingOperations.Count == 0)
            {
                this.CloseView();
            }
        }

        #endregion

        /// <summary>
        /// Looks up a 16-bit Bluetooth service id under a fixed HKLM key. A value other than "0"
        /// counts as supported. A missing key or value throws inside the try and yields false.
        /// </summary>
        private static bool BluetoothIsLocalServiceSupported(uint uuid16)
        {
			try 
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PRITEBEX\VistaAddOn\Supported"))
                {
                    // Expands the 16-bit id into the 128-bit Bluetooth base UUID form. For
                    // example, 0x1105u formats as "00001105", giving
                    // 00001105-0000-1000-8000-00805f9b34fb, and the value is looked up with braces
                    // around it.
                    string uuid128 = string.Format(@"{0}-0000-1000-8000-00805f9b34fb", uuid16.ToString("x8"));
                    return key.GetValue("{" + uuid128 + "}").ToString() != "0";
                }
			} 
            catch (Exception) 
            {
				return false;
			}
        }
    }
}
