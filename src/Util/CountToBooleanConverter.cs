/*
 * Turns a boxed int count into a bool for one-way XAML bindings: 0 gives false, and any other
 * value, negatives included, gives true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZendeVik.Util
{
    public class CountToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
