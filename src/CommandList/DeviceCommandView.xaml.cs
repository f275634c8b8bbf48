/*
 * Code-behind for the device command view; it only loads XAML.
 */
using System.Windows.Controls;

namespace TelteRo.CommandList
{
  public partial class DeviceCommandView : UserControl
  {
    public DeviceCommandView()
    {
      InitializeComponent();
    }
  }
}
