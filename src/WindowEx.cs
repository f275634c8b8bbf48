/*
 * A window that remembers its last non-minimized state, so a minimized window can be brought back
 * to maximized or normal as it was before.
 */
namespace TelteRo
{
	using System;
	using System.Windows;

	
	

	public class WindowEx : Window
	{
		private WindowState lastRestoredWindowState;

		public WindowEx()
		{
			this.lastRestoredWindowState = this.WindowState;
			this.StateChanged += this.WindowState_Changed;
		}

		public WindowState LastRestoredWindowState
		{
			get => this.lastRestoredWindowState;
			private set => this.lastRestoredWindowState = value;
		}

		public bool RestoreIfRequired()
		{
			switch (this.WindowState)
			{
				case WindowState.Minimized:
					{
						var state = this.LastRestoredWindowState;
						// If the window started minimized, no restored state was ever recorded, so
						// Normal is used instead.
						if (state == WindowState.Minimized)
						{
							state = WindowState.Normal;
						}

						this.WindowState = state;

						return true;
					}

				default:
					return false;
			}
		}

		public bool RestoreIfRequiredAndActivate()
		{
			this.RestoreIfRequired();

			return this.Activate();
		}

		private void WindowState_Changed(object sender, EventArgs args)
		{
			var state = this.WindowState;
			switch (state)
			{
				// Minimizing is ignored so the remembered state stays the one to restore to.
				case WindowState.Minimized:
					return;
				default:
					this.LastRestoredWindowState = state;
					break;
			}
		}
	}
}
