using System;
using System.Globalization;
using System.Windows.Data;

namespace VallaZa.Wpf.Common.Converters
{
    /// <summary>
    /// Lets an IValueConverter sit on a MultiBinding: values[0] is the value, values[1] (when
    /// present) the converter parameter. ConvertBack reuses the last parameter seen.
    /// </summary>
    public class MultiValueConverterAdapter : IMultiValueConverter
    {
        public IValueConverter Converter { get; set; }

        private object lastParameter;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (Converter == null)
                return values[0];
            if (values.Length > 1)
                lastParameter = values[1];
            return Converter.Convert(values[0], targetType, lastParameter, culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            var result = new object[targetTypes.Length];
            for (int i = 1; i < result.Length; i++)
                result[i] = Binding.DoNothing;
            result[0] = Converter == null ? value : Converter.ConvertBack(value, targetTypes[0], lastParameter, culture);
            return result;
        }
    }
}
