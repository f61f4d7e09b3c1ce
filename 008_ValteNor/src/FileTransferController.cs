/*
 * Connects a file transfer view model to a notification icon. The icon is shown only after the
 * manager's view closes while a transfer is current or operations are pending, and its text
 * follows the tracked transfer's name and progress. Clicking the icon reopens the view.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using ValteNor;

namespace ValteNor
{
    public sealed class FileTransferController
    {
        public FileTransferController()
        {
            var vm = new FileTaskManagerViewModel();
            vm.PropertyChanged += FileTaskManagerViewModel_PropertyChanged;
            this.FileTaskManagerViewModel = vm;

            var ni = new ShellTransferNotifyIcon();
            ni.MouseClick += ShellTransferNotifyIcon_MouseClick;
            this.ShellTransferNotifyIcon = ni;
        }

        public FileTaskManagerViewModel FileTaskManagerViewModel { get; private set;  }
        public ShellTransferNotifyIcon ShellTransferNotifyIcon { get; private set; }

        public FileTaskManagerViewModel ShowTransferManager()
        {
            this.FileTaskManagerViewModel.ShowView();
            return this.FileTaskManagerViewModel;
        }

        public FileTaskManagerViewModel CloseTransferManager()
        {
            // Runs before CloseView, so any View change raised by closing is judged against the
            // queue as it stands after deletion.
            this.FileTaskManagerViewModel.DeleteAllPendingOperations();
            this.FileTaskManagerViewModel.CloseView();
            return this.FileTaskManagerViewModel;
        }

        void ShellTransferNotifyIcon_MouseClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShowTransferManager();
        }

        void FileTaskManagerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = this.FileTaskManagerViewModel;
            var ni = this.ShellTransferNotifyIcon;

            // A null View means the manager window is closed; with work still left, the icon takes
            // over. An open view, or a closed one with nothing left, hides the icon and stops
            // tracking.
            if (e.PropertyName == "View")
            {
                if (vm.View == null)
                {
                    if (vm.CurrentTransfer != null || vm.PendingOperations.Count > 0)
                    {
                        ni.IsVisible = true;
                        TrackTransferDetail(vm.CurrentTransfer);
                        return;
                    }
                }
                ni.IsVisible = false;
                TrackTransferDetail(null);
            }
            else if (e.PropertyName == "CurrentTransfer")
            {
                // While the icon is hidden, transfer changes are not tracked; they are picked up
                // the next time the view closes.
                if (ni.IsVisible)
                {
                    TrackTransferDetail(vm.CurrentTransfer);
                }
            }
        }

        private FileTransferDetail _transferDetail;

        /// <summary>
        /// Unsubscribes the old detail first, so at most one detail updates the icon; passing null
        /// only detaches. The text is set at once instead of waiting for the next Progress change.
        /// </summary>
        void TrackTransferDetail(FileTransferDetail detail)
        {
            if (_transferDetail != null)
            {
                _transferDetail.PropertyChanged -= TransferDetail_PropertyChanged;
            }
            _transferDetail = detail;
            if (_transferDetail != null)
            {
                _transferDetail.PropertyChanged += TransferDetail_PropertyChanged;
                this.ShellTransferNotifyIcon.UpdateText(_transferDetail.Name, _transferDetail.Progress);
            }
        }

        void TransferDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Name changes on their own do not refresh the text; the new name appears with the
            // next Progress change.
            if (e.PropertyName == "Progress")
            {
                this.ShellTransferNotifyIcon.UpdateText(_transferDetail.Name, _transferDetail.Progress);
            }
        }
    }
}
