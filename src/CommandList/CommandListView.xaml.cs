using System.Windows.Controls;

namespace TelteRo.CommandList
{
  /// <summary>
  /// Interaction logic for CommandListView.xaml
  /// </summary>
  public partial class CommandListView : UserControl
  {
    /// <summary>
    /// The view adds no code of its own; all its content comes from the XAML.
    /// </summary>
    public CommandListView()
    {
      InitializeComponent();
    }
  }
}
