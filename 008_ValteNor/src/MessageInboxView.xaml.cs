using System.Windows;
using System.Windows.Controls;

namespace ValteNor
{
    /// <summary>
    /// The message page of the message window; its view model is MessageInboxViewModel. Choosing a
    /// folder that holds messages lists them with the texts the sync read; choosing a message makes
    /// it the current one.
    /// </summary>
    public partial class MessageInboxView : UserControl
    {
        public MessageInboxView()
        {
            InitializeComponent();
        }

        private MessageInboxViewModel Model { get { return DataContext as MessageInboxViewModel; } }

        private void Folders_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            MapNodeItem node = e.NewValue as MapNodeItem;
            if (Model == null || node == null || !node.IsLeafNode || Model.IsBusy)
                return;
            Model.CurrentNode = node;
            Model.UpdateMsgList();
        }

        private void Messages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Model != null)
                Model.CurMsg = messages.SelectedItem as MapMsgListElement;
        }
    }
}
