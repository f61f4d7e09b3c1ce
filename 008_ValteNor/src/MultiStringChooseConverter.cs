/*
 * Picks the first bound value whose text is non-empty and does not contain UnsetValue, for display
 * in a multi-binding. It returns an empty string when none does and null for a null array, and it
 * refuses conversion back.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace ValteNor
{
	public class MultiStringChooseConverter : IMultiValueConverter
	{
	    public MultiStringChooseConverter()
	    {
	    	Separator = string.Empty;
	    	EmptyBack = string.Empty;
	    }
	    
	    public string Separator
	    {
	    	get;
			 	set;
	    }
	    
	    public string EmptyBack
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
        
	        foreach (var value in values)
	        {
						if(value != null)
						{
	            // Any value type is accepted because ToString supplies the text, so a number 5
	            // returns "5".
	            var item = value.ToString();
							if(item.Length > 0 && item.Contains("UnsetValue") == false)
							{
		            return item;
							}
						}
	        }
	        
	        return string.Empty;
	    }
	
	    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
	    {
	        throw new NotSupportedException();
	    }
	}
}
