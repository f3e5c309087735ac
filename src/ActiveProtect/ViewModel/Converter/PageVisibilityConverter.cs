using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ActiveProtect.ViewModel.Converter
{
    /// <summary>
    /// Visible when the menus window's page (the value) is the one named by the parameter.
    /// </summary>
    public class PageVisibilityConverter : IValueConverter
    {
        public static readonly PageVisibilityConverter Instance = new PageVisibilityConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value != null && value.ToString() == parameter as string ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
