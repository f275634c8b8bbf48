/*
 * Code-behind for the commands grid; it marks every preview double-click inside the control as
 * handled.
 */
using System.Windows.Controls;
using System.Windows;

namespace TelteRo.CommandsGrid
{
  public partial class CommandsGridView : UserControl
  {
    public CommandsGridView()
    {
      this.InitializeComponent();
      // The true argument runs the handler even for events already marked handled.
      this.AddHandler(Control.PreviewMouseDoubleClickEvent, new RoutedEventHandler(Thumb_PreviewMouseDoubleClick), true);
    }

    private void Thumb_PreviewMouseDoubleClick(object sender, RoutedEventArgs e)
    {
      e.Handled = true;
    }
  }
}
