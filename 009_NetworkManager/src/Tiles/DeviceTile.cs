/*
 * Shows a network adapter as a tile, with a small overlay image that marks the adapter as offline.
 * The DeviceTile constructor registers with QUARALORInterface.Instance for the device's IPv4
 * address and for access-point changes. Both callbacks set m_bConnected, the address callback also
 * stores m_uIpAddress, and each then calls UpdateIcon. UpdateIcon clears the offline image only
 * when the tile is connected and has a nonzero address. WifiTile and WiredTile choose colors, a
 * background image and a label, and WifiTile also registers for signal strength so it can swap its
 * background among six images.
 */
using System;
using System.Drawing;
using DevExpress.XtraEditors;

using NetworkManager.ServerAPI;
using NetworkManager.ServerAPI.Handlers;
using NetworkManager.Log;
using NetworkManager.Utilities;

namespace NetworkManager.Tiles
{
    //------------------------------------------------
    public class DeviceTile : TileWrapper, IDisposable
    {
        /// <summary>
        /// Its DeviceId keys every stat registration, and its Type decides how access-point changes
        /// are read.
        /// </summary>
        protected DeviceInfo m_kDeviceInfo;
        private DeviceStatHandler m_kHandler;
        /// <summary>
        /// Overlay element built by CreateConnectionElement. It stays null until a subclass calls
        /// that method, and UpdateIcon does nothing while it is null.
        /// </summary>
        private TileItemElement m_kElement;
        /// <summary>
        /// Written by both callbacks, so the state comes from whichever event arrived last.
        /// </summary>
        private bool m_bConnected;
        /// <summary>
        /// Last IPv4 address as a number. A value of 0 means no address and keeps the tile offline.
        /// </summary>
        private uint m_uIpAddress;

        public DeviceInfo DEVICE
        {
            set { m_kDeviceInfo = value; }
        }

        //-------------------------------------------------------
        public DeviceTile(string _sName, DeviceInfo _kInfo)
            : base(_sName, false)
        {
            m_kDeviceInfo = _kInfo;
            // The handler is kept in a field so Dispose can unregister the same instance that was
            // registered.
            m_kHandler = new DeviceStatHandler(OnUpdateIpAddress);
            // This registration happens before a subclass creates m_kElement. An address update
            // arriving that early only stores its values, because UpdateIcon returns without
            // drawing.
            QUARALORInterface.Instance.RegisterDeviceStat(m_kDeviceInfo.DeviceId, DeviceData.AddressIPV4, m_kHandler);
            // Subscribing here keeps a reference from QUARALORInterface.Instance to this tile, so the
            // frame disposes a tile it discards.
            QUARALORInterface.Instance.AccessPointsChanged += new EventHandler<EventArgs>(OnAccessPointChange);
        }

        //-------------------------------------------------------
        public virtual void Dispose()
        {
            QUARALORInterface.Instance.UnRegisterDeviceStat(m_kDeviceInfo.DeviceId, DeviceData.AddressIPV4, m_kHandler);
            // A new delegate still removes the earlier subscription, because C# delegates for the
            // same method and target compare equal.
            QUARALORInterface.Instance.AccessPointsChanged -= new EventHandler<EventArgs>(OnAccessPointChange);
        }

        //-------------------------------------------------------
        protected void CreateConnectionElement(string _sName)
        {
            m_kElement = new TileItemElement();
            m_kElement.Image = Properties.Resources.NoConnection_Small;
            m_kElement.ImageAlignment = TileItemContentAlignment.BottomRight;
            m_kElement.ImageScaleMode = TileItemImageScaleMode.StretchVertical;
            // The label goes through Translator.TR, so it appears translated when the current
            // language has an entry for it.
            m_kElement.Text = Translator.TR(_sName);
            m_kTile.Elements.Add(m_kElement);
        }

        //-------------------------------------------------------
        private void OnAccessPointChange(object _sender, EventArgs _e)
        {
            // A device that is not wireless counts as connected whatever the access points report.
            // A wireless device counts as connected if at least one entry in m_kAccessPoints has
            // bConnected set, and the loop stops at the first such entry.
            if (m_kDeviceInfo == null)
            {
                m_bConnected = false;
            }
            else if (m_kDeviceInfo.Type != DeviceType.Wireless)
            {
                m_bConnected = true;
            }
            else
            {
                m_bConnected = false;
                foreach (QUARALORInterface.AccessPoint kAccessPoint in QUARALORInterface.Instance.m_kAccessPoints.Values)
                {
                    if (kAccessPoint.bConnected)
                    {
                        m_bConnected = true;
                        break;
                    }
                }
            }
            UpdateIcon();
        }

        //-------------------------------------------------------
        protected void UpdateIcon()
        {
            Console.WriteLine("OnAccessPointChange - " + m_kDeviceInfo.Type.ToString() + " = " + m_bConnected);
            if (m_kElement == null)
            {
                return;
            }
            bool bOnline = false;
            // Example: connected with address 0 keeps the no-connection image, while connected
            // with any nonzero address clears it.
            if (m_bConnected && m_uIpAddress != 0)
            {
                bOnline = true;
            }
            if (!bOnline)
            {
                m_kElement.Image = Properties.Resources.NoConnection_Small;
                return;
            }
            // With a null image the element shows only its text, which is how the online state
            // appears.
            m_kElement.Image = null;
        }

        //-------------------------------------------------------
        private void OnUpdateIpAddress(DeviceStatArgs _a)
        {
            try
            {
                // If the data is not an IPv4 stat, the 'as' cast yields null and the next line
                // throws. The catch only traces the exception, so the previous state stays.
                DeviceStatAddressIPV4 kAddress = _a.Data as DeviceStatAddressIPV4;
                m_uIpAddress = kAddress.AddressUInt32;
                // A zero address marks the tile disconnected even if an access point reported a
                // connection earlier. Any other address marks it connected.
                if (m_uIpAddress == 0)
                {
                    m_bConnected = false;
                }
                else
                {
                    m_bConnected = true;
                }
                UpdateIcon();
            }
            catch (Exception kEx)
            {
                QUARALORTrace.DMsg(kEx.ToString());
            }
        }
    }

    //------------------------------------------------
    public class WifiTile : DeviceTile
    {
        private DeviceStatHandler m_kSignalHandler;

        //-------------------------------------------------------
        public WifiTile(DeviceInfo _kInfo)
            : base("WirelessTile", _kInfo)
        {
            Font kFont = new Font(TileWrapper.TileFont, 10f);
            Color kBack = Color.FromArgb(255, 210, 71, 38);
            Color kBack2 = Color.FromArgb(255, 220, 87, 46);
            Color kBorder = Color.FromArgb(255, 219, 97, 64);
            // All three states get identical settings, so hovering over or selecting the tile does
            // not change its colors.
            SetAppearance(TileWrapper.TileState.Hover, kFont, kBack, kBack2, kBorder);
            SetAppearance(TileWrapper.TileState.Normal, kFont, kBack, kBack2, kBorder);
            SetAppearance(TileWrapper.TileState.Selected, kFont, kBack, kBack2, kBorder);
            CreateInitialElement();
            m_kSignalHandler = new DeviceStatHandler(OnUpdateSignal);
            // Registered only after CreateInitialElement has built the element and the background.
            QUARALORInterface.Instance.RegisterDeviceStat(m_kDeviceInfo.DeviceId, DeviceData.SignalStrength, m_kSignalHandler);
        }

        //-------------------------------------------------------
        public override void Dispose()
        {
            // Removes the signal handler first, then lets the base class undo the address and
            // access-point registrations.
            QUARALORInterface.Instance.UnRegisterDeviceStat(m_kDeviceInfo.DeviceId, DeviceData.SignalStrength, m_kSignalHandler);
            base.Dispose();
        }

        //-------------------------------------------------------
        private void OnUpdateSignal(DeviceStatArgs _a)
        {
            DeviceStatSignalStrength kSignal = _a.Data as DeviceStatSignalStrength;
            int iStrength = kSignal.SignalStrength;
            // The thresholds are strict. Above 90 gives level 5, 71 to 90 gives 4, 51 to 70 gives
            // 3, 31 to 50 gives 2, 11 to 30 gives 1, and 10 or less gives 0. Example: a strength
            // of 75 gives level 4 and the Wireless_80 image.
            int iLevel = 0;
            if (iStrength > 90)
            {
                iLevel = 5;
            }
            else if (iStrength > 70)
            {
                iLevel = 4;
            }
            else if (iStrength > 50)
            {
                iLevel = 3;
            }
            else if (iStrength > 30)
            {
                iLevel = 2;
            }
            else if (iStrength > 10)
            {
                iLevel = 1;
            }
            switch (iLevel)
            {
                case 0:
                    m_kTile.BackgroundImage = Properties.Resources.Wireless_0;
                    break;
                case 1:
                    m_kTile.BackgroundImage = Properties.Resources.Wireless_20;
                    break;
                case 2:
                    m_kTile.BackgroundImage = Properties.Resources.Wireless_40;
                    break;
                case 3:
                    m_kTile.BackgroundImage = Properties.Resources.Wireless_60;
                    break;
                case 4:
                    m_kTile.BackgroundImage = Properties.Resources.Wireless_80;
                    break;
                case 5:
                    m_kTile.BackgroundImage = Properties.Resources.Wireless_100;
                    break;
            }
            // Redraws the overlay from the current connection state. The signal level itself never
            // changes m_bConnected.
            UpdateIcon();
        }

        //-------------------------------------------------------
        private void CreateInitialElement()
        {
            m_kTile.ContentAnimation = TileItemContentAnimationType.Fade;
            // This full-strength image stays until the first signal update replaces it.
            m_kTile.BackgroundImage = Properties.Resources.Wireless_100;
            m_kTile.BackgroundImageAlignment = TileItemContentAlignment.MiddleCenter;
            CreateConnectionElement(Translator.TR("Killer Wireless"));
        }
    }

    //------------------------------------------------
    public class WiredTile : DeviceTile
    {
        //-------------------------------------------------------
        public WiredTile(DeviceInfo _kInfo)
            : base("WiredTile", _kInfo)
        {
            Font kFont = new Font(TileWrapper.TileFont, 10f);
            Color kBack = Color.FromArgb(255, 140, 0, 149);
            Color kBack2 = Color.FromArgb(255, 167, 0, 174);
            Color kBorder = Color.FromArgb(255, 163, 26, 171);
            SetAppearance(TileWrapper.TileState.Hover, kFont, kBack, kBack2, kBorder);
            SetAppearance(TileWrapper.TileState.Normal, kFont, kBack, kBack2, kBorder);
            SetAppearance(TileWrapper.TileState.Selected, kFont, kBack, kBack2, kBorder);
            CreateInitialElement();
        }

        //-------------------------------------------------------
        private void CreateInitialElement()
        {
            m_kTile.ContentAnimation = TileItemContentAnimationType.Fade;
            // Wired tiles register no signal handler, so this background never changes.
            m_kTile.BackgroundImage = Properties.Resources.LAN_Small;
            m_kTile.BackgroundImageAlignment = TileItemContentAlignment.MiddleCenter;
            CreateConnectionElement(Translator.TR("Killer Ethernet"));
        }
    }
}
