/*
 * Groups commands under device-type view models keyed by device-type name, creating a group the
 * first time a name is seen and letting that group update or create the command itself. The
 * collection is created on first read, and its change handler subscribes each added type to
 * RemoveTypeRequested and unsubscribes each removed one, so a type asking to be removed is dropped
 * from the list here. Clear unhooks explicitly because a reset carries no old items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using TelteRo.MVVM;
using TelteRo.Utils;
using System;


namespace TelteRo.CommandList
{
  public class DeviceCommandListViewModel : ViewModelBase
  {
    /// <summary>
    /// Stays null until DeviceTypes is first read, so code here goes through the property to get
    /// the hooked collection.
    /// </summary>
    ObservableCollection<DeviceTypeViewModel> deviceTypes;

    public ObservableCollection<DeviceTypeViewModel> DeviceTypes
    {
      get
      {
        if (deviceTypes == null)
        {
          deviceTypes = new ObservableCollection<DeviceTypeViewModel>();
          deviceTypes.CollectionChanged += DeviceTypesCollectionChanged;
        }
        return deviceTypes;
      }
    }

    public void Clear()
    {
      // Clearing is done on the GUI thread because the collection is bound to the view. Clear
      // raises Reset with no OldItems, so the types are unhooked here first.
      GuiSync.SyncCall(() =>
      {
        UnhookItems(DeviceTypes);
        DeviceTypes.Clear();
      });
    }

    public DeviceCommandViewModel UpdateOrCreateCommand(Modularity.Commands.ReadOnlyPluginCommand cmd)
    {
      // SingleOrDefault throws if two types share a name; this method adds a type only when no
      // match exists, which keeps names unique within its own additions.
      var devTypeVw = DeviceTypes.SingleOrDefault(x => x.Name == cmd.DeviceTypeName);
      if (devTypeVw == null)
      {
        devTypeVw = new DeviceTypeViewModel
        {
          Name = cmd.DeviceTypeName,
        };
        DeviceTypes.Add(devTypeVw);
      }
      return devTypeVw.UpdateOrCreateCommand(cmd);
    }

    private void DeviceTypesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.OldItems != null)
      {
        var oldTypes = e.OldItems.Cast<DeviceTypeViewModel>();
        UnhookItems(oldTypes);
      }
      if (e.NewItems != null)
      {
        var newTypes = e.NewItems.Cast<DeviceTypeViewModel>();
        HookItems(newTypes);
      }
    }

    private void HookItems(IEnumerable<DeviceTypeViewModel> newItems)
    {
      if (newItems == null)
        return;

      foreach (var model in newItems)
      {
        model.RemoveTypeRequested += DeviceTypeViewModelRemoveTypeRequested;
      }
    }
    private void UnhookItems(IEnumerable<DeviceTypeViewModel> oldItems)
    {
      if (oldItems == null)
        return;

      foreach (var model in oldItems)
      {
        model.RemoveTypeRequested -= DeviceTypeViewModelRemoveTypeRequested;
      }
    }

    private void DeviceTypeViewModelRemoveTypeRequested(object sender, EventArgs e)
    {
      // Senders of any other type are ignored; Remove raises CollectionChanged with the old item,
      // which unhooks it.
      var vw = sender as DeviceTypeViewModel;
      if (vw != null)
      {
        DeviceTypes.Remove(vw);
      }
    }
  }
}
