using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Timers;
using log4net.Core;
using TelteRo.Linq;
using TelteRo.MVVM;

namespace TelteRo.Logging
{
	/// <summary>
	/// Keeps a capped, newest-first history and a status message that falls back to a default after
	/// three seconds.
	/// </summary>
	public class CustomLoggerViewModel : ViewModelBase
	{
		private const int MaxMsgCount = 300;
		/// <summary>
		/// Milliseconds; the status line returns to the default three seconds after the latest
		/// message.
		/// </summary>
		private const double RemoveMessageTimerInterval = 3000;
		private const string DefaultMessage = "logger";

		private ObservableCollection<CustomLoggerMessage> messages;
		private CustomLoggerMessage lastMessage;
		private Timer removeMessageTimer;
		private DateTime lastMessageTime;

		public CustomLoggerViewModel()
		{
			LastMessage = GetDefaultMessage();
			CustomLogger.Instance.MessageLogged += CustomLogger_MessageLogged;
			// The timer raises Elapsed on a thread-pool thread, not the UI thread.
			removeMessageTimer = new Timer();
			removeMessageTimer.Elapsed += Timer_Elapsed;
		}

		public event EventHandler<ValueEventArgs<CustomLoggerMessage>> MessageAdded;

		/// <summary>
		///     The message history collection.
		/// </summary>
		public ObservableCollection<CustomLoggerMessage> Messages
		{
			get { return X.NotNull(ref this.messages, CreateMessages); }
		}

		/// <summary>
		///     Returns all messages as a single string.
		/// </summary>
		public string AllMessages
		{
			get
			{
				var sb = new StringBuilder();

				var messages = Messages;

				// The collection is locked while it is enumerated, the same lock that guards
				// writes.
				lock (messages)
				{

					foreach (var message in messages.IgnoreNulls())
					{
						sb.AppendLine(message.Message);
					}
				}

				return sb.ToString();
			}
		}

		public CustomLoggerMessage LastMessage
		{
			get { return this.lastMessage; }
			set
			{
				SetPropertyField(ref this.lastMessage, value);
			}
		}

		protected virtual void OnMessageAdded(ValueEventArgs<CustomLoggerMessage> args)
		{
			MessageAdded.Raise(this, args);
		}

		private ObservableCollection<CustomLoggerMessage> CreateMessages()
		{
			return new ObservableCollection<CustomLoggerMessage>();
		}

		private void CustomLogger_MessageLogged(object sender, ValueEventArgs<CustomLoggerMessage> e)
		{
			var msg = e.FromNotNull(x => x.Value);

			if (Check.IsNull(msg)) {
				return;
			}

			GuiSync.SyncCall(() =>
			{
				var messages = Messages;
				lock (messages) {
					// The oldest entry sits at the end because new ones are inserted at index 0.
					// It is dropped before the insert, so the list never holds more than
					// MaxMsgCount entries.
					if (messages.Count >= MaxMsgCount) {
						messages.RemoveAt(Messages.Count - 1);
					}

					messages.Insert(0, msg);
					// Raised inside the lock, so handlers reading AllMessages see the list with
					// the new message in it.
					OnMessageAdded(new ValueEventArgs<CustomLoggerMessage>(msg));
				    LastMessage = msg;
                    // Setting Interval and starting again restarts the countdown, so a burst of
                    // messages keeps the latest one shown.
                    lastMessageTime = DateTime.Now;
                    removeMessageTimer.Interval = RemoveMessageTimerInterval;
					removeMessageTimer.Start();
				}
				// AllMessages is computed, so its change has to be announced by hand.
				OnPropertyChanged(()=> AllMessages);
			});

		}

		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Run where the messages are shown, so the two cannot interleave; an elapse signalled
			// before the latest message is stale and leaves it and its restarted timer alone.
			GuiSync.SyncCall(() =>
			{
				if (e.SignalTime <= lastMessageTime) {
					return;
				}

				LastMessage = GetDefaultMessage();

				removeMessageTimer.Stop();
			});
		}

		private CustomLoggerMessage GetDefaultMessage()
		{
			return new CustomLoggerMessage(Level.Info, DefaultMessage);
		}
	}
}
