using System.Windows.Controls;

namespace ValteNor
{
    /// <summary>The SMS page of the phone and message windows; its view model is PhoneShortMessageViewModel.</summary>
    public partial class PhoneShortMessageView : UserControl
    {
        public PhoneShortMessageView()
        {
            InitializeComponent();
        }
    }
}
