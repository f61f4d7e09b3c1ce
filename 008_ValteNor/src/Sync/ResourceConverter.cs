/*
 * Binding converter that treats the bound value as an application resource key. A non-string value
 * gives null, a key found in Application.Current.Resources gives that resource, and an unknown key
 * is returned as it is, so the key text is displayed instead.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ValteNor.Sync
{
    class ResourceConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string key = value as string;
            if (key == null)
            {
                return null;
            }

            object resource = Application.Current.Resources[key];
            if (resource != null)
            {
                return resource;
            }

            return key;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only.
            throw new NotSupportedException("Not implemented.");
        }

        #endregion
    }
}
