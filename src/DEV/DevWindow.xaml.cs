/*
 * Developer window whose buttons open the connector settings dialog, write sample warnings, errors
 * and exceptions to the application log, and show the commands grid. Each logging handler writes
 * the same short texts twice: once as plain strings and once with one shared identifier string, so
 * the two groups differ only in that identifier. The commands grid gets its view model from the
 * plugin manager of the application's broker.
 */
using System;
using System.Windows;
using log4net;
using TelteRo.CommandsGrid;
using TelteRo.Modularity;
using TelteRo.Settings;

namespace TelteRo.DEV
{
	public partial class DevWindow : Window
	{
		public DevWindow()
		{
			InitializeComponent();
		}

		private void ConnectorToken_Click(object sender, RoutedEventArgs e)
		{
			var configuration = new ConnectorSettingsDialog();

			// ShowDialog is modal and blocks until the dialog closes.
			configuration.ShowDialog();
		}

		private void LogTestWarn_Click(object sender, RoutedEventArgs e)
		{
			App.CurrentApp.Log.Warn("asd");
			App.CurrentApp.Log.Warn("asdasdasd");
			App.CurrentApp.Log.Warn("asasdasdasdasdd");

			// The three texts repeat, now wrapped in LogMessage objects that all carry one
			// identifier string.
			App.CurrentApp.Log.Warn(new LogMessage("{B5119252-EB15-4D2A-960C-3A99BA15FB96}", "asd"));
			App.CurrentApp.Log.Warn(new LogMessage("{B5119252-EB15-4D2A-960C-3A99BA15FB96}", "asdasdasd"));
			App.CurrentApp.Log.Warn(new LogMessage("{B5119252-EB15-4D2A-960C-3A99BA15FB96}", "asasdasdasdasdd"));

			// The exception is never thrown; it is marked with Warning() and passed straight to
			// the logger.
			App.CurrentApp.Log.Exception(new ApplicationException("My sample warning exception.").Warning());
		}

		private void LogTestErr_Click(object sender, RoutedEventArgs e)
		{
			App.CurrentApp.Log.Error("asd");
			App.CurrentApp.Log.Error("asdasd");
			App.CurrentApp.Log.Error("asdasdasd");

			App.CurrentApp.Log.Error(new LogMessage("{DA2B2C69-7BBC-47BE-A083-426037863B23}", "asd"));
			App.CurrentApp.Log.Error(new LogMessage("{DA2B2C69-7BBC-47BE-A083-426037863B23}", "asdasd"));
			App.CurrentApp.Log.Error(new LogMessage("{DA2B2C69-7BBC-47BE-A083-426037863B23}", "asdasdasd"));
		}

		private void LogTestEx_Click(object sender, RoutedEventArgs e)
		{
			// The three exceptions share one fingerprint string, and the next three repeat their
			// messages without one.
			var ex1 = new Exception("asd").Fingerprint("{4AAC44D5-733A-4568-8965-E4646FFC45B5}");
			App.CurrentApp.Log.Error(ex1.Message, ex1);
			
			var ex2 = new Exception("asdasd").Fingerprint("{4AAC44D5-733A-4568-8965-E4646FFC45B5}");
			App.CurrentApp.Log.Error(ex2.Message, ex2);
			
			var ex3 = new Exception("asdasdasd").Fingerprint("{4AAC44D5-733A-4568-8965-E4646FFC45B5}");
			App.CurrentApp.Log.Error(ex3.Message, ex3);
			

			var ex11 = new Exception("asd");
			App.CurrentApp.Log.Error(ex11.Message, ex11);
			
			var ex22 = new Exception("asdasd");
			App.CurrentApp.Log.Error(ex22.Message, ex22);
			
			var ex33 = new Exception("asdasdasd");
			App.CurrentApp.Log.Error(ex33.Message, ex33);
		}

		private void ShowCommandsGrid_Click(object sender, RoutedEventArgs e)
		{
			var pluginManager = App.CurrentApp.Broker.Plugins;
			var vm = new CommandListViewModel(pluginManager);
			var view = new CommandsGridView() { DataContext = vm };
			// A bare window hosts the grid view; Show returns at once and leaves it non-modal.
			var window = new Window() { Content = view };

			window.Show();
		}
	}
}
