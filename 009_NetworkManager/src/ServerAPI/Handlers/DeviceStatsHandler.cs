using System.IO;

namespace NetworkManager.ServerAPI.Handlers
{
	/// <summary>
	/// One stat value of one device. The handler has read the device id and the stat kind; Init
	/// keeps them and each kind reads its own value after them.
	/// </summary>
	public class DeviceStat
	{
		private ulong m_uDeviceId;
		private DeviceData m_eData;

		public ulong DeviceId
		{
			get { return m_uDeviceId; }
		}

		public DeviceData Data
		{
			get { return m_eData; }
		}

		public virtual void Init( ulong _iDevId, DeviceData _eData, BinaryReader _kReader )
		{
			m_uDeviceId = _iDevId;
			m_eData = _eData;
		}
	}

	/// <summary>
	/// An IPv4 address, mask or gateway: a UInt32 with the first octet in the high byte.
	/// </summary>
	public class DeviceStatAddressIPV4 : DeviceStat
	{
		private uint m_uAddress;

		public uint AddressUInt32
		{
			get { return m_uAddress; }
		}

		public override string ToString()
		{
			return (m_uAddress >> 24) + "." + ((m_uAddress >> 16) & 0xff) + "." + ((m_uAddress >> 8) & 0xff) + "." + (m_uAddress & 0xff);
		}

		public override void Init( ulong _iDevId, DeviceData _eData, BinaryReader _kReader )
		{
			base.Init( _iDevId, _eData, _kReader );
			m_uAddress = _kReader.ReadUInt32();
		}
	}

	/// <summary>
	/// The Wi-Fi signal strength in percent (0 to 100).
	/// </summary>
	public class DeviceStatSignalStrength : DeviceStat
	{
		private int m_iSignalStrength;

		public int SignalStrength
		{
			get { return m_iSignalStrength; }
		}

		public override void Init( ulong _iDevId, DeviceData _eData, BinaryReader _kReader )
		{
			base.Init( _iDevId, _eData, _kReader );
			m_iSignalStrength = _kReader.ReadInt32();
		}
	}

	/// <summary>
	/// SMsg_DeviceStat: UInt64 device id, Int32 stat kind, then the value of that kind. A kind
	/// with no reader leaves the stream at an unknown offset, so it is fatal like an unknown
	/// opcode.
	/// </summary>
	class DeviceStatsHandler : IMessageHandler
	{
		#region IMessageHandler

		void IMessageHandler.OnMessage( BinaryReader _kReader, BinaryWriter _kOutput )
		{
			ulong uDeviceId = _kReader.ReadUInt64();
			DeviceData eData = (DeviceData)_kReader.ReadInt32();

			DeviceStat kStat;
			switch( eData )
			{
				case DeviceData.AddressIPV4:
				case DeviceData.MaskIPV4:
				case DeviceData.GatewayIPV4:
					kStat = new DeviceStatAddressIPV4();
					break;
				case DeviceData.SignalStrength:
					kStat = new DeviceStatSignalStrength();
					break;
				case DeviceData.LinkTx:
					kStat = new DeviceStatLinkTx();
					break;
				case DeviceData.LinkRx:
					kStat = new DeviceStatLinkRx();
					break;
				default:
					throw new InvalidDataException( "Unhandled device stat: " + eData.ToString() );
			}

			kStat.Init( uDeviceId, eData, _kReader );
			QUARALORInterface.Instance.UpdateDeviceStat( uDeviceId, eData, kStat );
		}

		#endregion
	}
}
