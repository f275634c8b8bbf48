/*
 * Window that shows the whole log history of a CustomLoggerViewModel in a text box. It loads the
 * text when the window loads and when the data context changes. It then rebuilds the text on each
 * message-added event from the view model. On each rebuild it moves any selection down by the
 * length of the new line.
 */
using System;
using System.Windows;

namespace TelteRo.Logging
{
	public partial class CustomLoggerWindow : WindowEx
	{
		public CustomLoggerWindow()
		{
			InitializeComponent();

			Loaded += CustomLoggerWindow_Loaded;
			DataContextChanged += CustomLoggerWindow_DataContextChanged;
		}

		private void CustomLoggerWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.IsInDesignMode())
			{
				return;
			}

			// The text is reloaded before events are moved, so a window given a new view model
			// shows its history at once.
			RefetchMessages();

			(e.OldValue as CustomLoggerViewModel).ForNotNull(UnhookViewModel);
			(e.NewValue as CustomLoggerViewModel).ForNotNull(HookViewModel);
		}

		private void HookViewModel(CustomLoggerViewModel viewModel)
		{
			viewModel.MessageAdded += ViewModel_MessageAdded;
		}

		private void UnhookViewModel(CustomLoggerViewModel viewModel)
		{
			viewModel.MessageAdded -= ViewModel_MessageAdded;
		}

		private void ViewModel_MessageAdded(object sender, ValueEventArgs<CustomLoggerMessage> e)
		{
			var logMessage = e.FromNotNull(x => x.Value);

			if (Check.IsNull(logMessage))
			{
				return;
			}

			var newMessage = logMessage.Message;

			if (string.IsNullOrEmpty(newMessage))
			{
				return;
			}
            // AllMessages is read after the view model has inserted the message, so this text
            // already contains the new line at the top.
            var oldText = (DataContext as CustomLoggerViewModel).FromNotNull(x => x.AllMessages);

		    GuiSync.SyncCall(() =>
		    {
		        var actualSelectionLength = txtMessages.SelectionLength;
		        var actualSelectionFrom = txtMessages.SelectionStart;
		        txtMessages.Text = oldText;

		        // With no selected text, nothing else is restored after the text is replaced.
		        if (actualSelectionLength < 1)
		        {
		            return;
		        }

		        // The new message is first in the text, so the old lines move down by its length
		        // plus one newline, e.g. "abc" with "\r\n" shifts a selection from 10 to 15.
		        var selectionShift = newMessage.Length + Environment.NewLine.Length;
		        txtMessages.SelectionStart = actualSelectionFrom + selectionShift;
		        txtMessages.SelectionLength = actualSelectionLength;
		    });
		}

		private void CustomLoggerWindow_Loaded(object sender, RoutedEventArgs e)
		{
			if (this.IsInDesignMode())
			{
				return;
			}

		    RefetchMessages();
        }

		private void RefetchMessages()
		{
            txtMessages.Text = (DataContext as CustomLoggerViewModel).FromNotNull(x => x.AllMessages);
		}
	}
}
