/*
 * Holds one command row for the list and turns user actions and state changes into requests that
 * its owning DeviceViewModel handles. The cancel button asks for the command to be cancelled, or
 * asks for the row to be removed when the command is in Error. Reaching Cancelled or Executed also
 * asks for removal. State changes are forwarded through CommandStateChanged so the owner can
 * recompute its error flag.
 */
using System;
using System.Windows.Input;
using TelteRo.Modularity.Commands;
using TelteRo.MVVM;

namespace TelteRo.CommandList
{
    public class DeviceCommandViewModel : ViewModelBase
    {
        #region Fields and Events

        ICommand cancelCommand;

        public event EventHandler CancelCommandRequested;
        public event EventHandler RemoveCommandRequested;
        public event EventHandler<ValueChangeEventArgs<PluginCommandState>> CommandStateChanged;

        #endregion

        #region Commands

        public ICommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                {
                    // Created on first access and then reused, so the view always binds to the
                    // same command object.
                    this.cancelCommand = new RelayCommand(this.CancelCommandExecute);
                }

                return this.cancelCommand;
            }
        }

        #endregion

        #region Properties

        string deviceTypeName;
        public string DeviceTypeName
        {
            get { return this.deviceTypeName; }
            set { this.SetPropertyField(ref this.deviceTypeName, value, "DeviceTypeName"); }
        }

        string id;
        public string Id
        {
            get { return this.id; }
            set { this.SetPropertyField(ref this.id, value, "Id"); }
        }

        string name;
        public string Name
        {
            get { return this.name; }
            set { this.SetPropertyField(ref this.name, value, "Name"); }
        }

        int sequenceNumber;
        public int SequenceNumber
        {
            get { return this.sequenceNumber; }
            set { this.SetPropertyField(ref this.sequenceNumber, value, "SequenceNumber"); }
        }

        PluginCommandState state;
        public PluginCommandState State
        {
            get { return this.state; }
            // Passes OnCommandStateValueChanged as the change callback, so state changes reach
            // listeners and may trigger removal.
            set { this.SetPropertyField(ref this.state, value, this.OnCommandStateValueChanged, "State"); }
        }

        #endregion

        public void RaiseRemoveCommandRequested()
        {
			RemoveCommandRequested.Raise(this, EventArgs.Empty);
        }

        protected virtual void OnCancelCommandRequested(EventArgs args)
        {
            this.CancelCommandRequested.Raise(this, args);
        }

		#region Private

		void CancelCommandExecute()
		{
			// An errored command has nothing left to cancel, so the same button dismisses the row
			// instead of raising CancelCommandRequested.
			if (this.State == PluginCommandState.Error)
			{
				this.RaiseRemoveCommandRequested();
                return;
			}

            this.OnCancelCommandRequested(EventArgs.Empty);
		}

        void OnCommandStateValueChanged(ValueChangeEventArgs<PluginCommandState> valueChangeEventArgs)
        {
			// Raised before any removal request so listeners see the new state, for example to
			// recompute an error flag, while the row is still in its list.
			this.CommandStateChanged.Raise(this, valueChangeEventArgs);

            var state = valueChangeEventArgs.NewValue;
            // Cancelled and Executed are treated as finished; Error is not, so errored rows stay
            // visible until dismissed through the cancel command.
            if (state == PluginCommandState.Cancelled || state == PluginCommandState.Executed)
            {
				this.RaiseRemoveCommandRequested();
            }
        }

		#endregion
	}
}
