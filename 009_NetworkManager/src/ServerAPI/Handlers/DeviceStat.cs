/*
 * Two DeviceStat subclasses that each read one extra 32-bit link value after base Init has
 * consumed its part of the reader. Each exposes it through a read-only property. Calling base Init
 * first keeps the reader at the right position.
 */
using System.IO;

namespace NetworkManager.ServerAPI.Handlers
{
	public class DeviceStatLinkTx : DeviceStat
	{
		private int m_iLinkTx;

		public int LinkTx
		{
			get { return m_iLinkTx; }
		}

		public override void Init( ulong _iDevId, DeviceData _eData, BinaryReader _kReader )
		{
			base.Init( _iDevId, _eData, _kReader );
			
			m_iLinkTx = _kReader.ReadInt32();
		}
	}

	public class DeviceStatLinkRx : DeviceStat
	{
		private int m_iLinkRx;

		public int LinkRx
		{
			get { return m_iLinkRx; }
		}

		public override void Init( ulong _iDevId, DeviceData _eData, BinaryReader _kReader )
		{
			base.Init( _iDevId, _eData, _kReader );
			
			m_iLinkRx = _kReader.ReadInt32();
		}
	}
}
