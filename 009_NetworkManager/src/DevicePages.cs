/*
 * Shows one network adapter's details inside a _Layout. Subclasses call AddRow to map each
 * DeviceData stat to a value label. Initialize receives a DeviceInfo and registers one handler per
 * stat with QUARALORInterface; each handler writes Describe of the stat's data into its label. The
 * Adapter row is filled once with the device name and is not registered. When the hosting layout
 * raises InActivate, the handlers are unregistered.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using NetworkManager.Layout;
using NetworkManager.ServerAPI;
using NetworkManager.ServerAPI.Handlers;
using NetworkManager.Utilities;

namespace NetworkManager
{
    /// <summary>
    /// The details of one network adapter, kept up to date from its device stats while the page
    /// is open.
    /// </summary>
    public class DevicePage : XtraForm, IInitialize
    {
        /// <summary>
        /// Two columns, so each AddRow call adds a caption in the first column and its value label
        /// in the second.
        /// </summary>
        private readonly TableLayoutPanel m_kTable = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Location = new Point(40, 30) };
        /// <summary>
        /// Keyed by stat, so adding the same stat twice leaves both rows shown, but only the later
        /// label is updated.
        /// </summary>
        private readonly Dictionary<DeviceData, Label> m_kValues = new Dictionary<DeviceData, Label>();
        private readonly List<KeyValuePair<DeviceData, DeviceStatHandler>> m_kHandlers = new List<KeyValuePair<DeviceData, DeviceStatHandler>>();
        private DeviceInfo m_kDevice;

        protected DevicePage(string _sTitle)
        {
            Text = Translator.TR(_sTitle);
            LookAndFeel.SkinName = "Metropolis Dark";
            LookAndFeel.UseDefaultLookAndFeel = false;
            Font = new Font("Century Gothic", 12f);
            ClientSize = new Size(984, 562);
            Controls.Add(m_kTable);
            AddRow(DeviceData.Type, "Adapter:");
        }

        protected void AddRow(DeviceData _eStat, string _sLabel)
        {
            m_kTable.Controls.Add(new Label { Text = Translator.TR(_sLabel), AutoSize = true, Margin = new Padding(4, 6, 24, 6) });
            Label kValue = new Label { Text = "-", AutoSize = true, Margin = new Padding(4, 6, 4, 6) };
            m_kTable.Controls.Add(kValue);
            m_kValues[_eStat] = kValue;
        }

        /// <summary>The text a stat shows.</summary>
        public static string Describe(object _kStat)
        {
            // The casts are type tests: signal strength is shown with "%", link speeds with
            // "Mbps", any other stat through ToString, and null as "-".
            DeviceStatSignalStrength kSignal = _kStat as DeviceStatSignalStrength;
            if (kSignal != null) return kSignal.SignalStrength + " %";
            DeviceStatLinkTx kTx = _kStat as DeviceStatLinkTx;
            if (kTx != null) return kTx.LinkTx + " Mbps";
            DeviceStatLinkRx kRx = _kStat as DeviceStatLinkRx;
            if (kRx != null) return kRx.LinkRx + " Mbps";
            return _kStat == null ? "-" : _kStat.ToString();
        }

        void IInitialize.Initialize(object _kArgs)
        {
            m_kDevice = _kArgs as DeviceInfo;
            // When the page is opened through Navigation.GoTo, Parent is already the _Layout,
            // because the page is wrapped before Initialize is called. InActivate is hooked even
            // when no device is given.
            _Layout kParent = this.Parent as _Layout;
            kParent.InActivate += OnInActivate;
            m_kValues[DeviceData.Type].Text = m_kDevice == null ? "-" : m_kDevice.Name;
            if (m_kDevice == null) return;
            foreach (DeviceData eStat in m_kValues.Keys)
            {
                if (eStat == DeviceData.Type) continue;
                Label kValue = m_kValues[eStat];
                // kValue is declared inside the loop, so each handler writes to its own row's
                // label.
                DeviceStatHandler kHandler = a => kValue.Text = Describe(a.Data);
                // The delegate is kept with its stat so the same instance can be passed to
                // UnRegisterDeviceStat later.
                m_kHandlers.Add(new KeyValuePair<DeviceData, DeviceStatHandler>(eStat, kHandler));
                QUARALORInterface.Instance.RegisterDeviceStat(m_kDevice.DeviceId, eStat, kHandler);
            }
        }

        void IInitialize.OnTransitioned()
        {
        }

        private void OnInActivate(object _kSender, EventArgs _e)
        {
            ((_Layout)_kSender).InActivate -= OnInActivate;
            foreach (KeyValuePair<DeviceData, DeviceStatHandler> kHandler in m_kHandlers)
            {
                // m_kDevice is not null here whenever the list has entries, because handlers are
                // added only after the null check in Initialize.
                QUARALORInterface.Instance.UnRegisterDeviceStat(m_kDevice.DeviceId, kHandler.Key, kHandler.Value);
            }
            // Clearing the list means a second InActivate would unregister nothing.
            m_kHandlers.Clear();
        }
    }

    public class WiredPage : DevicePage
    {
        public WiredPage()
            : base("Wired Adapter")
        {
            // Rows show in the order they are added, below the Adapter row.
            AddRow(DeviceData.AddressIPV4, "IPv4 Address:");
            AddRow(DeviceData.MaskIPV4, "Subnet Mask:");
            AddRow(DeviceData.GatewayIPV4, "Default Gateway:");
            AddRow(DeviceData.LinkTx, "Link Speed (send):");
            AddRow(DeviceData.LinkRx, "Link Speed (receive):");
        }
    }

    public class WirelessPage : DevicePage
    {
        public WirelessPage()
            : base("Wireless Adapter")
        {
            AddRow(DeviceData.AddressIPV4, "IPv4 Address:");
            AddRow(DeviceData.MaskIPV4, "Subnet Mask:");
            AddRow(DeviceData.GatewayIPV4, "Default Gateway:");
            AddRow(DeviceData.SignalStrength, "Signal Strength:");
            AddRow(DeviceData.LinkTx, "Link Speed (send):");
            AddRow(DeviceData.LinkRx, "Link Speed (receive):");
        }
    }
}
