/*
 * A notifying list of command view models over a ThreadSafeList, with Read, ReadOnly and Write
 * passing actions through to that inner list. Each add, insert, set and remove override hooks or
 * unhooks the item's RemoveRequested, so a view model that requests removal takes itself out of
 * the list. Change notifications are pushed to the GUI thread through GuiSync, and Sort and Clear
 * run inside Write with SilentAction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using TelteRo.Collections;
using TelteRo.Utils;
using TelteRo.Linq;
using System.Windows.Threading;

namespace TelteRo.CommandsGrid
{
  public sealed class CommandViewModelList : NotifyList<CommandViewModel>
  {
    public CommandViewModelList() : base(new ThreadSafeList<CommandViewModel>()) { }
    /// <summary>
    /// The cast relies on the constructor passing a ThreadSafeList as the inner list.
    /// </summary>
    private ThreadSafeList<CommandViewModel> InnerList { get { return (ThreadSafeList<CommandViewModel>)GetInnerList(); } }

    public void ReadOnly(Action readAction) { InnerList.ReadOnly(readAction); }
    public TResult ReadOnly<TResult>(Func<TResult> readFunc) { return InnerList.ReadOnly(readFunc); }
    public void Read(Action readAction) { InnerList.Read(readAction); }
    public TResult Read<TResult>(Func<TResult> readFunc) { return InnerList.Read(readFunc); }
    public void Write(Action writeAction) { InnerList.Write(writeAction); }
    public TResult Write<TResult>(Func<TResult> writeFunc) { return InnerList.Write(writeFunc); }

    /// <summary>
    /// Quicksort with CommandViewModelComparer runs inside the inner list's write access.
    /// </summary>
    public void Sort()
    {
      var lst = InnerList;
      lst.Write(() =>
                {
                  SilentAction(() =>
                               {
                                 lst.Quicksort(CommandViewModelComparer.Default);
                               });
                });
    }

    /// <summary>
    /// Each item goes through RemoveAt so RemoveAtInternal unhooks it; walking down from Count - 1
    /// keeps the remaining indices valid while removing.
    /// </summary>
    protected override void ClearInternal()    // prevent many UI events delete if someone does a direct call
    {
      Write(() =>
            {
              SilentAction(() =>
                           {
                             for (int i = Count - 1; i >= 0; --i)
                             {
                               RemoveAt(i);
                             }
                           });
            });
    }

    protected override void AddInternal(CommandViewModel item)
    {
      base.AddInternal(item);
      HookItem(item);
    }

    protected override void InsertInternal(Int32 index, CommandViewModel item)
    {
      base.InsertInternal(index, item);
      HookItem(item);
    }

    protected override void RemoveAtInternal(Int32 index, CommandViewModel item)
    {
      base.RemoveAtInternal(index, item);
      UnhookItem(item);
    }

    protected override Boolean RemoveInternal(CommandViewModel item)
    {
      var result = base.RemoveInternal(item);
      UnhookItem(item);
      return result;
    }

    /// <summary>
    /// The old item must be read before the replacement, since afterwards the index holds the new
    /// value.
    /// </summary>
    protected override void SetItemInternal(Int32 index, CommandViewModel value)
    {
      var oldItem = this[index];

      base.SetItemInternal(index, value);
      HookItem(value);

      UnhookItem(oldItem);
    }

    // raised on the main context, otherwise the gui gets messed up
    protected override void OnCollectionChangedForce(NotifyCollectionChangedEventArgs args)
    {
      GuiSync.SyncCall(() => base.OnCollectionChangedForce(args));
    }

    #region Events

    private void HookItem(CommandViewModel item)
    {
      item.RemoveRequested += Item_RemoveRequested;
    }

    private void UnhookItem(CommandViewModel item)
    {
      item.RemoveRequested -= Item_RemoveRequested;
    }

    /// <summary>
    /// A sender no longer in the list is only unhooked so its handler stops firing; a listed one is
    /// removed.
    /// </summary>
    private void Item_RemoveRequested(object sender, EventArgs e)
    {
      var vw = sender as CommandViewModel;
      if (Check.IsNull(vw))
        return;
      
      if (!Contains(vw))
      {
        UnhookItem(vw);
        return;
      }

      this.Remove(vw);
    }

    #endregion
  }
}
