/*
 * Turns a bool into an image for binding: true gives the success image, false the no-entry image,
 * and a non-bool gives null. ConvertBack throws, so bindings must be one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace DalnoLin.Controls;

public class BooleanToImageConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool b)
        {
            return new BitmapImage(new Uri(b ? "pack://application:,,,/Images/success.png": "pack://application:,,,/Images/No-entry.png"));
        }

        return null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
