/*
 * Window code-behind that handles keyboard shortcuts and file drops on its pending-operation list.
 */
using System.Windows;
using System.Windows.Input;
using ValteNor.Toolkit;

namespace ValteNor {
	public partial class FileTaskManagerView : Window {

        public FileTaskManagerView() {
            InitializeComponent();
		}

        #region Event Handlers
        /// <summary>
        /// Ctrl+A selects all items. Delete clicks the delete button only while that button is
        /// enabled.
        /// </summary>
        private void HomeTabItem_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                pendingOperationList.SelectAll();
            else if (e.Key == Key.Delete && deleteButton.IsEnabled)
                deleteButton.PerformClick();
        }

        /// <summary>
        /// DataContext must be a FileTaskManagerViewModel or the cast throws. CanExecute decides
        /// whether the drop is accepted.
        /// </summary>
        private void PendingOperationList_Drop(object sender, DragEventArgs e)
        {
            ICommand drop = ((FileTaskManagerViewModel)DataContext).DropFilesCommand;
            if (drop.CanExecute(e.Data))
                drop.Execute(e.Data);
        }
        #endregion
    }
}
