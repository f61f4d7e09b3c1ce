using System.Windows.Controls;
using ValteNor.Toolkit;
using Microsoft.Win32;
using System.Windows.Threading;
using ValteNor.Infrastructure;
using System.Windows.Media.Animation;
using CommApiInterop;
using System.Windows;

namespace ValteNor
{
    /// <summary>
    /// PhoneContactsView.xaml 的交互逻辑
    /// </summary>
    public partial class PhoneContactsView : UserControl
    {
        /// <summary>
        /// The phone's and the SIM's contacts, one tab each, with the view model's commands.
        /// </summary>
        public PhoneContactsView()
        {
            InitializeComponent();
        }

        /// <summary>Sends the selected contacts to the device chosen beside the button.</summary>
        private void SendContacts_Click(object sender, RoutedEventArgs e)
        {
            BluetoothDeviceInfo device = devices.SelectedItem as BluetoothDeviceInfo;
            ListView list = collections.SelectedContent as ListView;
            if (device == null || list == null)
                return;
            SendingContactsSnap snap = new SendingContactsSnap(device, new System.Collections.ArrayList(list.SelectedItems));
            PhoneContactsViewModel model = (PhoneContactsViewModel)DataContext;
            if (model.SendContactsCommand.CanExecute(snap))
                model.SendContactsCommand.Execute(snap);
        }
    }
}
