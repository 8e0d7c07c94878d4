/*
 * Picks a status badge for a NetTemplateItem: the new label if it is new, else the sync image if
 * an update is available, else null. Any other value, null included, gives null, and ConvertBack
 * throws, so bindings must be one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using DalnoLin.Core.Classes;

namespace DalnoLin.Controls
{
    public class StatusToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            NetTemplateItem template = value as NetTemplateItem;

            if (template != null)
            {
                // Checked first, so a template that is both new and updatable shows only the new
                // label.
                if (template.IsNew)
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Images/label_new.png"));
                }
            
                if (template.MAJAvailable)
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Images/Sync.png"));
                }
            }
            
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
