/*
 * Keeps the command rows of one device, updating them from incoming command snapshots and removing
 * rows that ask to leave. UpdateOrCreateCommand matches by command Id: a new Id becomes a new row,
 * a known one only has its State refreshed, and a snapshot marked removed triggers the row's
 * removal request. Rows are subscribed to while in Commands, so their removal requests take them
 * out and their state changes recompute HasErrors. That flag is reported through HasErrorsChanged,
 * and when the last row leaves, RemoveDeviceRequested asks the owning device type to remove this
 * device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using TelteRo.Modularity.Commands;
using TelteRo.MVVM;

namespace TelteRo.CommandList
{
    public class DeviceViewModel : ViewModelBase
    {
        public event EventHandler RemoveDeviceRequested;
        public event EventHandler<ValueChangeEventArgs<bool>> HasErrorsChanged;

        #region Properties

        string name;
        public string Name
        {
            get { return this.name; }
            set { this.SetPropertyField(ref this.name, value, "Name"); }
        }

        bool hasErrors;
        public bool HasErrors
        {
            get { return this.hasErrors; }
            // OnHasErrorChanged is the change callback, forwarding the change to the owning
            // DeviceTypeViewModel through HasErrorsChanged.
            set { this.SetPropertyField(ref this.hasErrors, value, this.OnHasErrorChanged, "HasErrors"); }
        }
        
        ObservableCollection<DeviceCommandViewModel> commands;
        public ObservableCollection<DeviceCommandViewModel> Commands
        {
            get
            {
                // Created lazily with its change handler attached, so every add or remove goes
                // through CommandsCollectionChanged.
                if (this.commands == null)
                {
                    this.commands = new ObservableCollection<DeviceCommandViewModel>();
                    this.commands.CollectionChanged += this.CommandsCollectionChanged;
                }
                return this.commands;
            }
        }

        public DeviceCommandViewModel UpdateOrCreateCommand(ReadOnlyPluginCommand cmd)
        {
            // FirstOrDefault takes the first row with the same Id, so a known Id updates that row
            // rather than adding another.
            DeviceCommandViewModel commandVM = this.Commands.FirstOrDefault(x => x.Id == cmd.Id);
            if (commandVM == null)
            {
                commandVM = new DeviceCommandViewModel
                                {
                                    Id = cmd.Id,
                                    Name = cmd.DisplayName,
                                    State = cmd.State,
                                    SequenceNumber = cmd.SequenceNumber,
                                    DeviceTypeName = cmd.DeviceTypeName
                                };
                this.Commands.Add(commandVM);
            }
            else
            {
                // Only State is refreshed for a known command; name, sequence number and device
                // type keep the values from when the row was created.
                commandVM.State = cmd.State;
            }

            // Checked for new and existing rows alike; the request goes through the row's event,
            // which this device handles by removing the row from Commands.
            if (cmd.IsRemoved)
            {
                commandVM.RaiseRemoveCommandRequested();
            }

            return commandVM;
        }

        #endregion

        #region Private

        void CommandsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change that leaves the collection empty raises the request, so the device
            // disappears once its last row is removed.
            if (this.Commands.Count < 1)
            {
                this.RemoveDeviceRequested.Raise(this, EventArgs.Empty);
            }

            // ReSharper disable PossibleMultipleEnumeration
            if (e.OldItems != null)
            {
                var cmds = e.OldItems.Cast<DeviceCommandViewModel>();
                // Removed rows are unsubscribed so their later events no longer reach this device.
                this.UnhookCommands(cmds);
            }

            if (e.NewItems != null)
            {
                var cmds = e.NewItems.Cast<DeviceCommandViewModel>();
                // New rows are hooked after they are in the collection, so their removal requests
                // and state changes reach this device.
                this.HookCommands(cmds);
            }
            // ReSharper restore PossibleMultipleEnumeration

            this.RecomputeHasErrorsProperty();
        }

        void OnHasErrorChanged(ValueChangeEventArgs<bool> args)
        {
            this.HasErrorsChanged.Raise(this, args);
        }

        void UnhookCommands(IEnumerable<DeviceCommandViewModel> oldItems)
        {
            if (oldItems == null)
            {
                return;
            }

            foreach (var oldCmd in oldItems)
            {
                oldCmd.RemoveCommandRequested -= this.DeviceCommandViewModelRemoveCommandRequested;
                oldCmd.CommandStateChanged -= this.DeviceCommandViewModel_CommandStateChanged;
            }
        }

        void HookCommands(IEnumerable<DeviceCommandViewModel> newItems)
        {
            if (newItems == null)
            {
                return;
            }

            foreach (var newCmd in newItems)
            {
                newCmd.RemoveCommandRequested += this.DeviceCommandViewModelRemoveCommandRequested;
                newCmd.CommandStateChanged += this.DeviceCommandViewModel_CommandStateChanged;
            }
        }

        void DeviceCommandViewModelRemoveCommandRequested(object sender, EventArgs e)
        {
            var removedCommand = sender as DeviceCommandViewModel;
            if (removedCommand == null)
            {
                return;
            }

            // Removing raises CollectionChanged, which unhooks the row, recomputes HasErrors and
            // may ask for this device to be removed.
            this.Commands.Remove(removedCommand);
        }

        void DeviceCommandViewModel_CommandStateChanged(object sender, ValueChangeEventArgs<PluginCommandState> args)
        {
            this.RecomputeHasErrorsProperty();
        }

        void RecomputeHasErrorsProperty()
        {
            // Example: rows in Executing and Error give true; when the Error row is dismissed, the
            // collection change recomputes this to false.
            this.HasErrors = this.Commands.Any(x => x.State == PluginCommandState.Error);
        }

        #endregion
    }
}
