using System.Windows.Controls;

namespace ValteNor
{
    /// <summary>The message page of the message window; its view model is MessageInboxViewModel.</summary>
    public partial class MessageInboxView : UserControl
    {
        public MessageInboxView()
        {
            InitializeComponent();
        }
    }
}
