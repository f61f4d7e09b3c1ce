/*
 * Decodes bandwidth-control messages. Global limit messages become a BWCGlobalStats handed to
 * QUARALORInterface. Per-application add, delete and stats messages are each read into a fresh App
 * record and queued on AppContainer with the matching action, and a list message clears
 * AppContainer's applications. Each handler must read its fields in exactly the order the peer
 * writes them, since the reader holds no field markers.
 */
using NetworkManager.ServerAPI.BWC;
using System.IO;
using NetworkManager.Log;

namespace NetworkManager.ServerAPI.Handlers
{
	class BwcStatHandler : IMessageHandler
	{
		#region IMessageHandler

		void IMessageHandler.OnMessage( System.IO.BinaryReader _kReader, System.IO.BinaryWriter _kOutput )
		{
			// The three values are read in the service's order: upload limit, download limit, then
			// the enabled flag, the order SendGlobalStats writes them in.
			int iUpLimit = _kReader.ReadInt32();
			int iDownLimit = _kReader.ReadInt32();
			int iEnabled = _kReader.ReadInt32();

			QUARALORInterface.Instance.OnBwcStats( new BWCGlobalStats( iUpLimit, iDownLimit, iEnabled ) );
		}

		#endregion
	}
	
	class BwcAppListHandler : IMessageHandler
	{
		#region IMessageHandler

		void IMessageHandler.OnMessage( System.IO.BinaryReader _kReader, System.IO.BinaryWriter _kOutput )
		{
			QUARALORTrace.DMsg("BwcAppListHandler CLEAR");
			AppContainer.Instance.ClearApplications();
		}
		#endregion
	}
	class BwcAppAddHandler : IMessageHandler
	{
		#region IMessageHandler

		void IMessageHandler.OnMessage( System.IO.BinaryReader _kReader, System.IO.BinaryWriter _kOutput )
		{
			// A new App is built for every message. Only the fields this message carries are
			// filled in, and the container receives it tagged with the Add action.
			App kApp = new App();
			kApp.m_sKey			= _kReader.ReadString();
			kApp.m_sDesc		= _kReader.ReadString();
			kApp.m_uGroup       = _kReader.ReadUInt32();
			kApp.m_iUp			= _kReader.ReadInt32();
			kApp.m_iDown		= _kReader.ReadInt32();
			kApp.m_iPriority    = _kReader.ReadInt32();
			kApp.m_bIsGame	    = _kReader.ReadInt32();
		    // Online and blocked arrive as 32-bit integers and count as true only when positive,
		    // so zero and negative values both mean false.
		    kApp.m_bOnline = _kReader.ReadInt32() > 0;
		    kApp.m_bBlocked = _kReader.ReadInt32() > 0;

			QUARALORTrace.DMsg("BwcAppAddHandler Key: " + kApp.m_sKey + " - " + kApp.m_sDesc);
			// A record with an empty key is read fully but never queued, which keeps the stream
			// aligned for the next message.
			if(kApp.m_sKey.Length > 0)
			{
				AppContainer.Instance.PushApp(AppContainer.AppAction.Add, kApp);
			}
		}
		#endregion
	}
	class BwcAppDelHandler : IMessageHandler
	{
		#region IMessageHandler

		void IMessageHandler.OnMessage( System.IO.BinaryReader _kReader, System.IO.BinaryWriter _kOutput )
		{
			// Only the key is sent for a delete, so every other field of this App stays at its
			// default.
			App kApp = new App();
			kApp.m_sKey			= _kReader.ReadString();

			QUARALORTrace.DMsg("BwcAppDelHandler - Key: " + kApp.m_sKey);
			AppContainer.Instance.PushApp(AppContainer.AppAction.Delete, kApp);
		}
		#endregion
	}
	class BwcAppStatsHandler : IMessageHandler
	{
		#region IMessageHandler

		void IMessageHandler.OnMessage( System.IO.BinaryReader _kReader, System.IO.BinaryWriter _kOutput )
		{
			App kApp = new App();
			kApp.m_sKey			= _kReader.ReadString();
			kApp.m_iCurrentUp	= _kReader.ReadInt32();
			kApp.m_iCurrentDown = _kReader.ReadInt32();
			kApp.m_uTotalUp  = _kReader.ReadUInt64();
			kApp.m_uTotalDown= _kReader.ReadUInt64();

			// The key GLOBAL marks the whole-system totals rather than an application. Only its
			// current up and down rates go to GlobalStats, and its 64-bit totals are read but not
			// stored.
			if(kApp.m_sKey == "GLOBAL")
			{
				QUARALORInterface.Instance.GlobalStats.SetCurrent(kApp.m_iCurrentUp, kApp.m_iCurrentDown);
			}
			else if(kApp.m_sKey.Length > 0)
			{
				AppContainer.Instance.PushApp(AppContainer.AppAction.Modify, kApp);
			}
		}
		#endregion
	}

	class BwcTop5AppsHandler : IMessageHandler
	{
		#region IMessageHandler

		void IMessageHandler.OnMessage( System.IO.BinaryReader _kReader, System.IO.BinaryWriter _kOutput )
		{
			// The message always holds exactly five key and 64-bit value pairs. All five are read
			// even if some keys are empty, and the array is passed to AppContainer in arrival
			// order.
			AppContainer.Top5Application[] kApps = new AppContainer.Top5Application[5];
			for (int i = 0; i < 5; i++)
			{
				string sAppKey = _kReader.ReadString();
				ulong uValue = _kReader.ReadUInt64();
				kApps[i] = new AppContainer.Top5Application(sAppKey, uValue);
			}
			AppContainer.Instance.SetTop5Apps(kApps);
		}
		#endregion
	}
}
