/*
 * Lets the user pick a keyboard hot key from a combo box and keeps the choice in a per-user
 * registry value. The constructor fills the list with items tagged by numeric codes, then selects
 * the stored code. OK writes the selected tag back and closes the window, while Cancel closes it
 * without writing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Data;

namespace ValteNor
{
    /// <summary>
    /// HidSetting.xaml 的交互逻辑
    /// </summary>
    public partial class HidSetting : Window
    {
        public HidSetting()
        {
            InitializeComponent();
           
            initial();
        }

        /// <summary>
        /// Item tags form three consecutive runs: 65–90 for the letters, 48–57 for the digits and
        /// 112–123 for F1–F12.
        /// </summary>
        private void initial()
        {
            Key key = Key.A;
            int value = 65;
            //A-Z
            for (int i = 0; i < 26;i++ )
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = key;
                item.Tag = value;
                // The WPF Key values for A–Z are consecutive, so adding one steps to the next
                // letter's name.
                key = key + 1;
                value = value + 1;
                showHotKey.Items.Add(item);
            }

            //0-9
            key = Key.D0;
            value = 48;
            for (int i = 0; i < 10;i++ )
            {
                ComboBoxItem item = new ComboBoxItem();
                // Digit items show the loop counter as content, so they display as plain numbers
                // 0–9.
                item.Content = i;
                item.Tag = value;
                key = key + 1;
                value = value + 1;
                showHotKey.Items.Add(item);
            }
            //F1-F12
            key = Key.F1;
            value = 112;
            for( int i = 0;i < 12;i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = key;
                item.Tag = value;
                key = key + 1;
                value = value + 1;
                showHotKey.Items.Add(item);
            }

            //valueset
            RegistryKey rk1 = Registry.CurrentUser;
            // CreateSubKey opens the key and creates it if it is absent, so the read also works on
            // a first run.
            RegistryKey rk1_sub = rk1.CreateSubKey(@"SOFTWARE\Pritebex\VistaAddOn\HID");
            int keyvalue = 0;
            keyvalue = (int)rk1_sub.GetValue("KeyboardSwitch", 0);
            // A missing or non-positive value falls back to 81, which is 65+16, the seventeenth
            // letter item.
            if (keyvalue <= 0)
            {
                keyvalue = 81;
            }
            rk1.Close();
            rk1_sub.Close();
            // Selection works by matching the number against each item's Tag, so the stored value
            // must be one of the listed codes.
            showHotKey.SelectedValuePath = "Tag";
            showHotKey.SelectedValue = keyvalue;
        }
        private void onBtnCancle(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void onBtnOk(object sender, RoutedEventArgs e)
        {
            int keyvalue = (int)showHotKey.SelectedValue;
            RegistryKey rk1 = Registry.CurrentUser;
            RegistryKey rk1_sub = rk1.CreateSubKey(@"SOFTWARE\Pritebex\VistaAddOn\HID");
            // keyvalue is an int, so SetValue stores it as a DWORD, which the cast in initial
            // reads back.
            rk1_sub.SetValue("KeyboardSwitch", keyvalue);
            rk1.Close();
            rk1_sub.Close();
            Close();
        }
    }
}
