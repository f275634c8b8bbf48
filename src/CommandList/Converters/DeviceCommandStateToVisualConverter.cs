/*
 * Turns a command state bound from the view into a 20 by 20 element. Most states get a colored
 * icon, looked up as a Path in the application resources by its own key and painted with its own
 * palette brush. Executing gets an indeterminate ProgressBar instead, and any state without its
 * own case gets a gray question icon. Conversion runs only from state to element.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using TelteRo.Modularity.Commands;

namespace TelteRo.CommandList.Converters
{
    public class DeviceCommandStateToVisualConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            PluginCommandState state;
            // A value that is not a PluginCommandState, including null, is treated as the enum's
            // zero value and then goes through the switch like any other state.
            if (value is PluginCommandState)
            {
                state = (PluginCommandState)value;
            }
            else
            {
                state = default(PluginCommandState);
            }

            // Stays null when the looked-up resource is not a Path, so the binding then receives
            // null and shows nothing for the row.
            FrameworkElement content = null;

            Path icon;
            Application app = Application.Current;
            switch (state)
            {
                case PluginCommandState.PendingSend:
                    // FindResource searches the application resources and throws if the key is not
                    // found; the as-cast only guards against a resource of another type.
                    icon = app.FindResource("receive_square_icon") as Path;

                    if (icon != null)
                    {
                        icon.Fill = CalmezoPalette.GreenBrush;
                        
                        icon.Width = 20;
                        icon.Height = 20;
                        content = icon;
                    }
                    break;
                case PluginCommandState.Pending:
                    icon = app.FindResource("infinity_square_icon") as Path;

                    if (icon != null)
                    {
                        icon.Fill = CalmezoPalette.GreenBrush;
                        icon.Width = 20;
                        icon.Height = 20;

                        content = icon;
                    }
                    break;
                case PluginCommandState.Executing:
                    // Executing is the one state shown as a newly built control instead of a
                    // resource icon; the indeterminate bar animates without needing a progress
                    // value.
                    content = new ProgressBar { IsIndeterminate = true, Width = 20, Height = 20 };
                    break;
                case PluginCommandState.Executed:
                    icon = app.FindResource("check_square_icon") as Path;
                    if (icon != null)
                    {
                        icon.Fill = CalmezoPalette.BlueBrush;
                        icon.Width = 20;
                        icon.Height = 20;

                        content = icon;
                    }
                    break;
                case PluginCommandState.Cancelled:
                    icon = app.FindResource("cancel_square_icon") as Path;
                    if (icon != null)
                    {
                        icon.Fill = CalmezoPalette.GrayBrush;
                        icon.Width = 20;
                        icon.Height = 20;

                        content = icon;
                    }
                    break;
                case PluginCommandState.Error:
                    icon = app.FindResource("error_square_icon") as Path;
                    if (icon != null)
                    {
                        icon.Fill = CalmezoPalette.OrangeBrush;
                        icon.Width = 20;
                        icon.Height = 20;

                        content = icon;
                    }
                    break;
                default:
                    // Reached by any enum value not listed above, which gets a neutral gray
                    // question icon.
                    icon = app.FindResource("question_square_icon") as Path;
                    if (icon != null)
                    {
                        icon.Fill = CalmezoPalette.GrayBrush;
                        icon.Width = 20;
                        icon.Height = 20;

                        content = icon;
                    }
                    break;
            }

            return content;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding is one way; converting an element back into a state is not supported and
            // throws.
            throw new NotSupportedException();
        }
    }
}
