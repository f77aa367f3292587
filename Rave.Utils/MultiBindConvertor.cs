using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Rave.Utils
{
    /// <summary>
    /// Passes several bound values as one command parameter: Convert makes them an array and
    /// ConvertBack gives them back as text.
    /// </summary>
    public class MultiBindConvertor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return ((object[])value).Select(item => item == null ? null : item.ToString()).ToArray();
        }
    }
}
