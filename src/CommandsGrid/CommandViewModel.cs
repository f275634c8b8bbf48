/*
 * Presents one plugin command for binding, each property reading through to the wrapped command at
 * the moment it is read. It adds a formatted creation time, a state-based removability rule and a
 * remove command that only raises RemoveRequested; CommandViewModelList listens to that event and
 * takes the item out. Because values are not cached, the owning list refreshes bindings by raising
 * a change for all properties.
 */
using System;
using TelteRo.MVVM;
using TelteRo.Utils;

namespace TelteRo.CommandsGrid
{
  public class CommandViewModel : TelteRo.MVVM.WrappedViewModelBase<TelteRo.Modularity.Commands.ReadOnlyPluginCommand>
  {
    RelayCommand requestRemoveCommand;

    public CommandViewModel()
    { }

    public CommandViewModel(TelteRo.Modularity.Commands.ReadOnlyPluginCommand sourceModel)
        : base(sourceModel)
    { }

    // read only interface

    public string Id
    {
      get { return FromSourceModel(x => x.Id); }
    }

    public string DisplayName
    {
      get { return FromSourceModel(x => x.DisplayName); }
    }

    public string DeviceName
    {
      get { return FromSourceModel(x => x.DeviceName); }
    }

    public string DeviceTypeName
    {
      get { return FromSourceModel(x => x.DeviceTypeName); }
    }

    public int SequenceNumber
    {
      get { return FromSourceModel(x => x.SequenceNumber); }
    }

    public bool IsRemoved
    {
      get { return FromSourceModel(x => x.IsRemoved); }
    }

    public Modularity.Commands.PluginCommandState State
    {
      get { return FromSourceModel(x => x.State); }
    }

    public string ClientSideErrorMessage
    {
      get { return FromSourceModel(x => x.ClientSideErrorMessage); }
    }

    public string CreatedUtc
    {
      get { return FromSourceModel(x => x.CreatedUtc); }
    }

    /// <summary>
    /// Blank text gives null; text parsed with the invariant culture is re-formatted by
    /// DateTime.ToString in the current culture, and text that fails to parse is shown unchanged.
    /// </summary>
    public string CreatedUIFriendly
    {
      get
      {
        var createdUtcStr = CreatedUtc;
        if (String.IsNullOrWhiteSpace(createdUtcStr))
          return null;

        DateTime createdUtc;
        if (DateTime.TryParse(createdUtcStr, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out createdUtc))
          return createdUtc.ToString();

        // failed to parse
        return createdUtcStr;
      }
    }

    /// <summary>
    /// Only Cancelled, Ignored, IgnoredDuplicate and Error make a command removable; every other
    /// state returns false, which also disables RequestRemoveCommand.
    /// </summary>
    public bool CanRemove
    {
      get
      {
        var state = State;
        return state == Modularity.Commands.PluginCommandState.Cancelled
            || state == Modularity.Commands.PluginCommandState.Ignored
            || state == Modularity.Commands.PluginCommandState.IgnoredDuplicate
            || state == Modularity.Commands.PluginCommandState.Error;
      }
    }

    public RelayCommand RequestRemoveCommand
    {
      // Created on first access and kept in requestRemoveCommand, so bindings see the same
      // instance each time.
      get { return this.NotNull(ref requestRemoveCommand, CreateRequestRemoveCommand); }
    }

    protected virtual RelayCommand CreateRequestRemoveCommand()
    {
      return new RelayCommand(RequestRemove, CanRequestRemove);
    }

    protected virtual void RequestRemove()
    {
      OnRemoveRequested(EventArgs.Empty);
    }

    /// <summary>
    /// Reads State anew on each query, so the command's enabled state follows the wrapped command.
    /// </summary>
    protected virtual Boolean CanRequestRemove()
    {
      return CanRemove;
    }


    // events

    public event EventHandler RemoveRequested;

    protected virtual void OnRemoveRequested(EventArgs args)
    {
      RemoveRequested.Raise(this, args);
    }

  }
}
