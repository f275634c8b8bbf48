/*
 * Keeps a sortable list of command view models in step with the commands a PluginManager reports.
 * The list is built on first read of Items by a full refetch, rebuilt whenever the source model
 * changes, emptied on CommandsCleared and merged command by command on CommandsChanged. Merging
 * removes, refreshes or adds view models and then re-sorts the list with CommandViewModelComparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelteRo.Collections;
using TelteRo.Linq;
using TelteRo.Utils;

namespace TelteRo.CommandsGrid
{
  public class CommandListViewModel : TelteRo.MVVM.WrappedViewModelBase<TelteRo.Modularity.PluginManager>
  {
    CommandViewModelList items;
    // lock, since the list is meant for concurrent access
    readonly object syncRoot = new object();

    public CommandListViewModel()
    { }

    public CommandListViewModel(TelteRo.Modularity.PluginManager sourceModel)
        : base(sourceModel)
    { }

    // concurrency read locking
    public CommandViewModelList Items
    {
      // Double-checked creation: a lock-free read serves the common case, and the re-check under
      // syncRoot stops two threads from both creating a list. The field is assigned before
      // RefetchItems runs, so the Items read inside RefetchItems takes the fast path instead of
      // recursing into this getter.
      get
      {
        var lst = items;
        if (Check.IsNotNull(lst))
          return lst;

        lock (syncRoot)
        {
          lst = items;
          if (Check.IsNotNull(lst))
            return lst;

          items = lst = new CommandViewModelList();
          RefetchItems();
        }
        return lst;
      }

      private set { SetPropertyField(ref items, value); }
    }

    public void RefetchItems()
    {
      var vwModels = Items;
      // Clearing before adding replaces the whole contents with one new view model per non-null
      // command from GetCommands.
      vwModels.SilentAction(() => // duplicates should never happen (SilentAction - optimisation)
            {
              var src = FromSourceModel(x => x.GetCommands());
              var srcVws = src.IgnoreNulls().Select(x => new CommandViewModel(x));

              // synchronize list modification
              vwModels.Clear();   // clear before add
              vwModels.AddRange(srcVws);
            });
    }

    /// <summary>
    /// Subscribing here makes every source-model swap trigger a full refetch, while the hook pair
    /// below handles per-event updates.
    /// </summary>
    protected override void Init()
    {
      base.Init();
      SourceModelChanged += CommandListViewModel_SourceModelChanged;
    }

    protected override void HookSourceModel(Modularity.PluginManager model)
    {
      base.HookSourceModel(model);
      model.CommandsCleared += SourceModel_CommandsCleared;
      model.CommandsChanged += SourceModel_CommandsChanged;
    }

    protected override void UnhookSourceModel(Modularity.PluginManager model)
    {
      base.UnhookSourceModel(model);
      model.CommandsCleared -= SourceModel_CommandsCleared;
      model.CommandsChanged -= SourceModel_CommandsChanged;
    }

    private void SourceModel_CommandsCleared(object sender, EventArgs e)
    {
      // synchronize list modification
      Items.Clear();
    }

    private void SourceModel_CommandsChanged(object sender, Modularity.Commands.ReadOnlyPluginCommandEventArgs e)
    {
      var commands = X.FromNotNull(e, x => x.Commands);
      if (Check.IsNull(commands))
        return;

      MergeCommands(commands);
    }

    private void CommandListViewModel_SourceModelChanged(object sender, ValueChangeEventArgs<Modularity.PluginManager> e)
    {
      RefetchItems();
    }

    /// <summary>
    /// Per command: it is dropped when removed unless its state is IgnoredDuplicate, or whenever
    /// its state is Error or Cancelled. For example a removed IgnoredDuplicate command stays
    /// listed, but a non-removed Error command is taken out. Commands that stay either refresh
    /// every view model already wrapping them through OnPropertyChanged with an empty name, which
    /// tells bindings that all properties changed, or get a new view model appended.
    /// </summary>
    private void MergeCommands(Modularity.Commands.ReadOnlyPluginCommand[] commands)
    {
      // filter/shorten command list
      var validCommands = commands.IgnoreNulls().ToArray();
      // With nothing left after dropping nulls, the list is left as is and not re-sorted.
      if (validCommands.Length < 1)
        return;

      // synchronize list modification
      var lst = Items;
      lst.SilentAction(() => // duplicates should never happen (SilentAction - optimisation)
            {
              foreach (var srcCommand in validCommands)
              {
                var state = srcCommand.State;

                var removeCommand = (srcCommand.IsRemoved && state != Modularity.Commands.PluginCommandState.IgnoredDuplicate)
                    || state == Modularity.Commands.PluginCommandState.Error
                    || state == Modularity.Commands.PluginCommandState.Cancelled;
                if (removeCommand)
                {
                  lst.RemoveWhere(x => Check.IsNotNull(x) && Object.Equals(x.SourceModel, srcCommand));
                  continue;
                }

                var vwCommands = lst.Where(x => Check.IsNotNull(x) && Object.Equals(x.SourceModel, srcCommand)).ToArray();
                if (vwCommands.Length > 0)
                  vwCommands.Each(x => x.OnPropertyChanged(string.Empty)).Go();
                else
                {
                  var newVwCommand = new CommandViewModel(srcCommand);
                  lst.Add(newVwCommand);
                }
              }
              // Sorting once after all changes puts appended items into comparer order.
              lst.Sort();
            });
    }
  }
}
