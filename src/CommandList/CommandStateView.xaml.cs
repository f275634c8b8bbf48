using System.Windows.Controls;

namespace TelteRo.CommandList
{
  /// <summary>
  /// Interaction logic for CommandStateView.xaml
  /// </summary>
  public partial class CommandStateView : UserControl
  {
    /// <summary>
    /// The view adds no code of its own; all its content comes from the XAML.
    /// </summary>
    public CommandStateView()
    {
      InitializeComponent();
    }
  }
}
