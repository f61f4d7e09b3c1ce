using System;
using System.Windows.Media.Imaging;
using ValteNor.Infrastructure;

namespace ValteNor
{
    /// <summary>
    /// The program's Bluetooth tray icon: shown while an adapter is present, with the radio's
    /// state in its picture and tip.
    /// </summary>
    public sealed class adapterIcon
    {
        private static adapterIcon _instance;
        private Toolkit.NotifyIcon _icon;
        private bool _radioOn = true;

        public static adapterIcon Instance
        {
            get { return _instance ?? (_instance = new adapterIcon()); }
        }

        /// <summary>Shows the icon, making it the first time.</summary>
        public void addNotifyIcon()
        {
            if (_icon == null)
                _icon = new Toolkit.NotifyIcon();
            Update();
            _icon.IsVisible = true;
        }

        /// <summary>Removes the icon.</summary>
        public void hideNotifyIcon()
        {
            if (_icon == null)
                return;
            _icon.IsVisible = false;
            _icon.Dispose();
            _icon = null;
        }

        /// <summary>The adapter went away: the icon is hidden until it comes back.</summary>
        public void hideRealNotifyIcon()
        {
            if (_icon != null)
                _icon.IsVisible = false;
        }

        /// <summary>The adapter came back.</summary>
        public void showRealNotifyIcon()
        {
            addNotifyIcon();
        }

        public void OnSwitchRadio(bool on)
        {
            _radioOn = on;
            Logging.Info("Bluetooth radio is {0}.", on ? "on" : "off");
            if (_icon != null)
                Update();
        }

        public bool IsRadioOn
        {
            get { return _radioOn; }
        }

        private void Update()
        {
            _icon.Icon = new BitmapImage(new Uri("pack://application:,,,/ValteNor;component/Resources/Icons/" + (_radioOn ? "Bluetooth.ico" : "BluetoothOff.ico")));
            _icon.Text = _radioOn ? "Bluetooth" : "Bluetooth (radio off)";
        }
    }
}
