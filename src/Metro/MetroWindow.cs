/*
 * Window that binds the standard system close, maximize, minimize and restore commands to itself.
 * This lets custom chrome buttons use them. Whether maximize, restore and minimize can run follows
 * the window's ResizeMode.
 */
using System.Windows;
using System.Windows.Input;

namespace TelteRo.Metro
{
	public class MetroWindow : Window
	{
		public MetroWindow()
		{
			CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
			CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
			CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
			CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));
		}

		private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
		{
			// Maximize and restore run only for CanResize or CanResizeWithGrip.
			e.CanExecute = ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip;
		}

		private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
		{
			// Minimize is allowed under CanMinimize as well as under both resizable modes.
			e.CanExecute = ResizeMode != ResizeMode.NoResize;
		}

		private void OnCloseWindow(object target, ExecutedRoutedEventArgs e) {
			// Each handler passes the request to the matching SystemCommands helper for this
			// window.
			SystemCommands.CloseWindow(this);
		}
		private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e) {
			SystemCommands.MaximizeWindow(this);
		}
		private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e) {
			SystemCommands.MinimizeWindow(this);
		}
		private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e) {
			SystemCommands.RestoreWindow(this);
		}
    }
}
