/*
 * One-way WPF converter that picks a text brush from a log4net level: red for error and higher
 * severities, dark orange for warnings, and black for every other level and for null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

using log4net.Core;

namespace TelteRo.Logging
{
    public class LogLevelToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value casts to a null Level and stays black; a value of any other type throws
            // InvalidCastException.
            var level = (Level)value;
            var result = Brushes.Black;

            if (level != null)
            {
                // Levels are compared by value, so only these levels turn red, not every level
                // above Error.
                if (level == Level.Error ||
                    level == Level.Critical ||
                    level == Level.Fatal ||
                    level == Level.Emergency ||
                    level == Level.Alert)
                {
                    result = Brushes.Red;
                }
                else if (level == Level.Warn)
                {
                    result = Brushes.DarkOrange;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back from a brush to a level is not supported.
            throw new NotSupportedException();
        }
    }
}
