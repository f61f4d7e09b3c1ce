/*
 * Holds one tray request: a name plus an unmanaged data pointer and its size.
 */
using System;

namespace ValteNor.Remoting
{
	internal class TrayRequest
	{
		#region Properties (3)

		public string Name
		{
			get;
			set;
		}

		public IntPtr Data
		{
			get;
			set;
		}

		public uint DataSize
		{
			get;
			set;
		}

		#endregion Properties
	}
}
