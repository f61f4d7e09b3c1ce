/*
 * Answers a hello message by reading the peer's 32-bit version and writing two 32-bit values back,
 * the second marked as version.
 */
using System;
using System.IO;
using System.Windows.Forms;

using NetworkManager.Log;

namespace NetworkManager.ServerAPI.Handlers
{
	class HelloHandler : IMessageHandler
	{
		#region IMessageHandler

		void IMessageHandler.OnMessage(BinaryReader _kReader, BinaryWriter _kOutput)
		{
			uint uVersion = _kReader.ReadUInt32();

			// Response.
		    _kOutput.Write( 2 );
			_kOutput.Write( 0xF0F0F0F0 ); // Version
		}

		#endregion
	}
}
