/*
 * Decodes access-point messages and passes them to the QUARALORInterface singleton. A clear
 * message empties its access-point table. Add and update messages read the same fields in the same
 * order: key, name, an online byte where any nonzero value means true, then upload and download
 * limits as 32-bit integers.
 */
using System.IO;
using System.Windows.Forms;

using NetworkManager.Log;

namespace NetworkManager.ServerAPI.Handlers
{
	class APClearHandler : IMessageHandler
	{
		#region IMessageHandler

		void IMessageHandler.OnMessage(BinaryReader _kReader, BinaryWriter _kOutput)
		{
			QUARALORInterface.Instance.ClearAPList();
		}

		#endregion
	}

	class APAddHandler : IMessageHandler
	{
		#region IMessageHandler

		void IMessageHandler.OnMessage(BinaryReader _kReader, BinaryWriter _kOutput)
		{
			string sKey   = _kReader.ReadString();
			string sName  = _kReader.ReadString();
			bool   bOnline = _kReader.ReadByte() != 0;
			int    iUp =     _kReader.ReadInt32();
			int    iDown =   _kReader.ReadInt32();

			QUARALORInterface.Instance.AddAP(sKey, sName, bOnline, iUp, iDown);
		}

		#endregion
	}

	class APUpdateHandler : IMessageHandler
	{
		#region IMessageHandler

		void IMessageHandler.OnMessage(BinaryReader _kReader, BinaryWriter _kOutput)
		{
			string sKey   = _kReader.ReadString();
			string sName  = _kReader.ReadString();
			bool   bOnline = _kReader.ReadByte() != 0;
			int    iUp =     _kReader.ReadInt32();
			int    iDown =   _kReader.ReadInt32();

			// UpdateAP changes only keys already in the table, so an update that arrives before
			// its add is dropped rather than creating an entry.
			QUARALORInterface.Instance.UpdateAP(sKey, sName, bOnline, iUp, iDown);
		}

		#endregion
	}
}
