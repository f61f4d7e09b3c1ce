/*
 * Turns a DeviceConnectionStatus into display text for WPF bindings. It uses the enum member's own
 * name as a key into the current application's resource dictionary. Each of the seven members has
 * its own case, any other value throws, and a key with no string resource yields an empty string.
 */
using System;
using System.Windows.Data;

namespace Prism.Modules.LowEnergy
{
	/// <summary>
	/// Device connection status
	/// </summary>
	public enum DeviceConnectionStatus
	{
		STATUS_CONNECTED,
		STATUS_DISCONNECTED,
		STATUS_CONNECTING,

		DEVCIE_STATE_CONNECTED,
		DEVCIE_STATE_DISCONNECT,
		DEVCIE_STATE_CONNECTING,
		DEVCIE_STATE_DISCONNECTING,
	}


	[ValueConversion(typeof(DeviceConnectionStatus), typeof(string))]
	public class BtnTextConverter:IValueConverter
	{
		
		#region IValueConverter Members

		public BtnTextConverter()
		{

		}

		/// <summary>
		/// Looks in the application-wide resources; a missing key or a non-string resource gives
		/// string.Empty rather than null, so a binding shows blank text.
		/// </summary>
		private string GetStringFromResource(string id)
		{
			string value = System.Windows.Application.Current.Resources[id] as string;
			if (value != null)
				return value;

			return string.Empty;
		}

		public object Convert( object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			System.String strConvertValue;

			// Unboxes directly, so value must be a boxed DeviceConnectionStatus or its underlying
			// int; null throws here.
			DeviceConnectionStatus status= (DeviceConnectionStatus)value;
			switch(status)
			{
				case DeviceConnectionStatus.STATUS_CONNECTED:
				strConvertValue = GetStringFromResource("STATUS_CONNECTED");
				break;
				case DeviceConnectionStatus.STATUS_DISCONNECTED:
				strConvertValue = GetStringFromResource("STATUS_DISCONNECTED");
				break;
				case DeviceConnectionStatus.STATUS_CONNECTING:
				strConvertValue = GetStringFromResource("STATUS_CONNECTING");
				break;


				case DeviceConnectionStatus.DEVCIE_STATE_CONNECTED:
				strConvertValue = GetStringFromResource("DEVCIE_STATE_CONNECTED");
				break;
				case DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT:
				strConvertValue = GetStringFromResource("DEVCIE_STATE_DISCONNECT");
				break;
				case DeviceConnectionStatus.DEVCIE_STATE_CONNECTING:
				strConvertValue = GetStringFromResource("DEVCIE_STATE_CONNECTING");
				break;
				case DeviceConnectionStatus.DEVCIE_STATE_DISCONNECTING:
				strConvertValue = GetStringFromResource("DEVCIE_STATE_DISCONNECTING");
				break;
                // Reached by an integer cast to the enum that names none of its members, e.g.
                // (DeviceConnectionStatus)7.
                default :
                    throw new System.ArgumentException("BtnTextConverter");
			}

			return strConvertValue;
		}

		public object ConvertBack( object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			throw new System.NotImplementedException();
		}


		#endregion
	}
}
