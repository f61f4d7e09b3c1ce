/*
 * Turns a string binding value into a frozen bitmap loaded from the assembly's Resources/Icons
 * folder; conversion works one way only.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValteNor.Sync
{
	internal class StringToImageConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, 
			object parameter, CultureInfo culture)
		{
			// No image for a value that names none.
			string imageName = value as string;
			return imageName == null ? null : GetIconFromResource(imageName);
		}

		public object ConvertBack(object value, Type targetType, 
			object parameter, CultureInfo culture)
		{
			throw new NotImplementedException("Not iimplemented.");
		}

		#endregion

		protected ImageSource GetIconFromResource(string id)
		{
			string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
			string builder = "pack://application:,,,/";
			builder += assemblyName;
			builder += ";component/Resources/Icons/";
			builder += id;

			BitmapImage image = new BitmapImage();
			image.BeginInit();
			image.UriSource = new Uri(builder);
			image.EndInit();
			// Freezing makes the image read-only and usable from threads other than the one that
			// created it.
			image.Freeze();
			return image;
		}
	}
}
