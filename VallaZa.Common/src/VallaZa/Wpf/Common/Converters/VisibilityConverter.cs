/*
 * Both converters map a bound value to Visibility after first deciding whether the value counts as
 * visible. With a parameter, the value's string must equal the parameter's string, ignoring case.
 * Without one, null is false, a bool is itself, a string must be non-empty, a collection must be
 * non-empty, an int must be non-zero, and any other value is true. VisibilityConverter returns
 * Visible for true and Collapsed for false, while NegatedVisibilityConverter inverts this. Both
 * work one way only, and ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace VallaZa.Wpf.Common.Converters
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var visible = false;
            if ( parameter != null )
            {
                // For example, value 3 with parameter "3" gives Visible, and an enum value Red
                // with parameter "red" also matches because case is ignored.
                visible = value != null &&  value.ToString().Equals( parameter.ToString(), StringComparison.InvariantCultureIgnoreCase );
            }
            else if( value == null )
            {
                visible = false;
            }
            else if( typeof( bool ) == value.GetType() )
            {
                visible = (bool)value;
            }
            else if( typeof( string ) == value.GetType( ) )
            {
                visible = ! string.IsNullOrEmpty( value.ToString() );
            }
            else if ( value is System.Collections.IList )
            {
                visible = ( (System.Collections.IList)value ).Count > 0;
            }
            else if ( typeof ( int ) == value.GetType() )
            {
                visible = ( (int)value ) != 0;
            }
            else if ( value is System.Collections.ICollection )
            {
                visible = ( value as System.Collections.ICollection ).Count > 0 ;
            }
            else
            {
                visible = true;
            }


            return visible ? Visibility.Visible : Visibility.Collapsed;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class NegatedVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var visible = false;
            if (parameter != null)
            {
                visible = value != null && value.ToString().Equals(parameter.ToString(), StringComparison.InvariantCultureIgnoreCase);
            }
            else if (value == null)
            {
                visible = false;
            }
            else if (typeof(bool) == value.GetType())
            {
                visible = (bool)value;
            }
            else if (typeof(string) == value.GetType())
            {
                visible = !string.IsNullOrEmpty(value.ToString());
            }
            else if (value is System.Collections.ICollection)
            {
                visible = ((System.Collections.ICollection)value).Count > 0;
            }
            else if (typeof(int) == value.GetType())
            {
                visible = ((int)value) != 0;
            }
            else
            {
                visible = true;
            }
            // The result is inverted, so a null value, an empty string or false gives Visible
            // here.
            return !visible ? Visibility.Visible : Visibility.Collapsed;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
