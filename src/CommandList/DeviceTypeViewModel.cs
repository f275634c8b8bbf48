/*
 * Groups the command rows of one device type by device name, creating device entries as commands
 * arrive and dropping them as they empty out. Commands enter through UpdateOrCreateCommand, which
 * finds or adds the DeviceViewModel and hands the command on to it. Each device is subscribed to
 * while it is in Devices: its removal request takes it out of the collection, and its error flag
 * feeds this type's HasErrors. When the last device leaves, RemoveTypeRequested asks the owner to
 * drop this type as well.
 */
using TelteRo.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using TelteRo.Modularity.Commands;

namespace TelteRo.CommandList
{
    public class DeviceTypeViewModel : ViewModelBase
    {
        public event EventHandler RemoveTypeRequested;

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
            set { this.SetPropertyField(ref this.hasErrors, value, "HasErrors"); }
        }

        ObservableCollection<DeviceViewModel> devices;
        public ObservableCollection<DeviceViewModel> Devices
        {
            get
            {
                // Created lazily with its change handler attached, so every add or remove,
                // including the first, goes through DevicesCollectionChanged.
                if (this.devices == null)
                {
                    this.devices = new ObservableCollection<DeviceViewModel>();
                    this.devices.CollectionChanged += this.DevicesCollectionChanged;
                }
                return this.devices;
            }
        }

        #endregion

        #region Public

        public DeviceCommandViewModel UpdateOrCreateCommand(ReadOnlyPluginCommand newCommand)
        {
            // Device names must be unique within a type; SingleOrDefault throws if two devices
            // share the command's device name.
            DeviceViewModel device = this.Devices.SingleOrDefault(x => x.Name == newCommand.DeviceName);
            if (device == null)
            {
                // A device is created only on demand, so an entry exists only once a command for
                // it has arrived.
                device = new DeviceViewModel { Name = newCommand.DeviceName };
                this.Devices.Add(device);
            }

            return device.UpdateOrCreateCommand(newCommand);
        }

        #endregion

        #region Private

        void DevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Checked on every change, so any change that leaves the collection empty, whether a
            // removal or a clear, raises the request.
            if (this.Devices.Count < 1)
            {
                this.RemoveTypeRequested.Raise(this, EventArgs.Empty);
            }

            // ReSharper disable PossibleMultipleEnumeration
            if (e.OldItems != null)
            {
                // Removed devices are unsubscribed so their later events no longer reach this
                // type.
                var vms = e.OldItems.Cast<DeviceViewModel>();
                this.UnhookItems(vms);
            }

            if (e.NewItems != null)
            {
                var vms = e.NewItems.Cast<DeviceViewModel>();
                // New devices are hooked so their removal requests and error changes reach this
                // type.
                this.HookItems(vms);
            }
            // ReSharper restore PossibleMultipleEnumeration

            this.RecomputeHasErrorsProperty();
        }

        void HookItems(IEnumerable<DeviceViewModel> newItems)
        {
            if (newItems == null)
            {
                return;
            }

            foreach (var newItem in newItems)
            {
                newItem.RemoveDeviceRequested += this.DeviceViewModelRemoveDeviceRequested;
                newItem.HasErrorsChanged += this.DeviceViewModel_HasErrorsChanged;
            }
        }

        void UnhookItems(IEnumerable<DeviceViewModel> oldItems)
        {
            if (oldItems == null)
            {
                return;
            }

            foreach (var oldItem in oldItems)
            {
                oldItem.RemoveDeviceRequested -= this.DeviceViewModelRemoveDeviceRequested;
                oldItem.HasErrorsChanged -= this.DeviceViewModel_HasErrorsChanged;
            }
        }

        void DeviceViewModelRemoveDeviceRequested(object sender, EventArgs e)
        {
            DeviceViewModel vm = sender as DeviceViewModel;
            if (vm != null)
            {
                // Removing raises CollectionChanged, which unhooks the device, recomputes
                // HasErrors and may in turn raise RemoveTypeRequested.
                this.Devices.Remove(vm);
            }
        }

        void DeviceViewModel_HasErrorsChanged(object sender, ValueChangeEventArgs<bool> e)
        {
            // Any device's flag change can change the aggregate, so the whole collection is
            // checked again.
            this.RecomputeHasErrorsProperty();
        }

        /// <summary>
        /// Example: devices with HasErrors false and true give true; once the erroring device
        /// clears its flag or is removed, this recomputes to false.
        /// </summary>
        void RecomputeHasErrorsProperty()
        {
            this.HasErrors = this.Devices.Any(x => x.HasErrors);
        }

        #endregion
    }
}
