/*
 * Decodes a device event and forwards it to QUARALORInterface.OnEvent, which updates the device
 * table. The event kind and the device type are read as 32-bit values and cast to enums without a
 * range check.
 */
using System;
using System.IO;
using System.Windows.Forms;

using NetworkManager.Log;

namespace NetworkManager.ServerAPI.Handlers
{
	class EventHandler : IMessageHandler
	{
		#region IMessageHandler

		void IMessageHandler.OnMessage(BinaryReader _kReader, BinaryWriter _kOutput)
		{
			DeviceEventType eEvent = (DeviceEventType)_kReader.ReadUInt32();
			ulong uDeviceId = _kReader.ReadUInt64();
			DeviceType eType = (DeviceType)_kReader.ReadUInt32();
			string sName = _kReader.ReadString();

			QUARALORInterface.Instance.OnEvent( eEvent, uDeviceId, eType, sName );
		}

		#endregion
	}
}
