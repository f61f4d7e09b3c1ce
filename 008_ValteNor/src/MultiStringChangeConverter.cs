/*
 * Multi-binding converter that returns the first bound value whose text is non-empty and contains
 * no unset-value marker. It returns an empty string when none qualifies and null when the array
 * itself is null. Conversion back is not supported.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace ValteNor
{
	public class MultiStringChangeConverter : IMultiValueConverter
	{
	    public MultiStringChangeConverter()
	    {
	    	Receive = "Receive From:";
	    	Send = "Sent to:";
	    	Separator = string.Empty;
	    }
	    
	    public string Receive
	    {
	    	get;
			 	set;
	    }
	    
	    public string Separator
	    {
	    	get;
			 	set;
	    }
	    
	    public string Send
	    {
	    	get;
			 	set;
	    }
	    
	    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
	    {
	        if (values == null)
	        {
	            return null;
	        }
	
	        int i = 0;
	
	        foreach (var value in values)
	        {
						if(value != null)
						{
	            var item = value.ToString();
							// For example, values [null, "", "abc"] give "abc". A value whose text
							// contains UnsetValue, as DependencyProperty.UnsetValue prints, is
							// passed over.
							if(item.Length > 0 && item.Contains("UnsetValue") == false)
							{
		            return item;
							}
						}
						
						i++;
	        }
	        
	        return string.Empty;
	    }
	
	    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
	    {
	        throw new NotSupportedException();
	    }
	}
}
