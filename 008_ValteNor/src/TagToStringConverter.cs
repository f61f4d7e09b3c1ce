/*
 * One-way binding converter that shows any value as its ToString() text and passes null through as
 * null. Converting back throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace ValteNor
{
    public class TagToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
