/*
 * Extension methods asking WPF's DesignerProperties whether a DependencyObject is shown in a
 * designer or running, passing the check through FromNotNull.
 */
namespace TelteRo
{
	using System.ComponentModel;
	using System.Windows;

	

	public static class DependencyObjectExtensions
	{
		public static bool IsInDesignMode(this DependencyObject self)
		{
			return self.FromNotNull(x => DesignerProperties.GetIsInDesignMode(x));
		}

		public static bool IsInRuntimeMode(this DependencyObject self)
		{
			return self.FromNotNull(x => !DesignerProperties.GetIsInDesignMode(x));
		}
	}
}
