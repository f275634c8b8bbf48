/*
 * Every mutator first runs a protected virtual ...Internal step that changes the inner list and
 * then reports the change, so subclasses can change how storage is altered without rewriting the
 * events. Reads such as Count, the indexer, Contains and enumeration go straight to the inner
 * list. SilentAction and OnCollectionChanged share one depth counter that decides whether a change
 * is reported. Changes made directly on the list returned by GetInnerList raise nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;

namespace TelteRo.Collections
{
  /// <summary>
  /// List over an inner IList that raises CollectionChanged for each change, or one Reset at the end
  /// of a SilentAction.
  /// </summary>
  public class NotifyList<T> : IList<T>, IList, INotifyCollectionChanged
  {
    private readonly IList<T> innerList;
    /// <summary>
    /// Number of SilentAction calls still running, counting nested ones. Interlocked keeps the
    /// increments and decrements atomic, but the counter is shared by all threads, so a change made
    /// on another thread during a silent action is suppressed as well.
    /// </summary>
    private int silentDepth;

    public NotifyList(IList<T> innerList)
    {
      // A null list fails here with ArgumentNullException instead of a NullReferenceException on
      // first use.
      Check.ThrowIfArgIsNull(innerList, nameof(innerList));
      this.innerList = innerList;
    }

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public int Count => innerList.Count;

    public bool IsReadOnly => false;

    bool IList.IsFixedSize => false;

    bool ICollection.IsSynchronized => false;

    /// <summary>
    /// Returns the wrapper itself, but no member here locks on it, so locking on it only
    /// synchronizes callers with each other.
    /// </summary>
    object ICollection.SyncRoot => this;

    public T this[int index]
    {
      get { return innerList[index]; }
      set
      {
        // The old item is read before the write so that the Replace event can carry both items. An
        // index out of range throws here, before anything changes.
        var oldItem = innerList[index];
        SetItemInternal(index, value);
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldItem, index));
      }
    }

    object IList.this[int index]
    {
      get { return this[index]; }
      set { this[index] = (T)value; }
    }

    public IList<T> GetInnerList()
    {
      return innerList;
    }

    /// <summary>
    /// Runs the action without an event per change and raises one Reset when the outermost silent
    /// action ends.
    /// </summary>
    public void SilentAction(Action action)
    {
      Interlocked.Increment(ref silentDepth);
      try
      {
        action();
      }
      finally
      {
        // Only the outermost call reaches zero and raises the Reset, and because this runs in
        // finally it fires even when the action throws or changed nothing. For example,
        // SilentAction(() => SilentAction(a)) raises one Reset after both calls end.
        if (Interlocked.Decrement(ref silentDepth) == 0)
        {
          OnCollectionChangedForce(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
      }
    }

    public void Add(T item)
    {
      AddInternal(item);
      // The event index is Count - 1, which is correct only while AddInternal appends at the end.
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, Count - 1));
    }

    public void Insert(int index, T item)
    {
      InsertInternal(index, item);
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
    }

    public void RemoveAt(int index)
    {
      // The item is read first so that the Remove event can name it and so that overrides of
      // RemoveAtInternal receive it.
      var item = innerList[index];
      RemoveAtInternal(index, item);
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
    }

    public bool Remove(T item)
    {
      // IndexOf and the default RemoveInternal both act on the first equal item, so the event
      // index matches the item that was removed. An absent item returns false and raises no event.
      var index = IndexOf(item);
      if (index < 0)
      {
        return false;
      }

      var result = RemoveInternal(item);
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
      return result;
    }

    public void Clear()
    {
      ClearInternal();
      // Clear reports Reset rather than Remove, so listeners are not told which items left.
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public bool Contains(T item) => innerList.Contains(item);

    public int IndexOf(T item) => innerList.IndexOf(item);

    public void CopyTo(T[] array, int arrayIndex) => innerList.CopyTo(array, arrayIndex);

    public IEnumerator<T> GetEnumerator() => innerList.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    int IList.Add(object value)
    {
      Add((T)value);
      // A value that is not a T throws at the cast inside Add before the list changes. Otherwise
      // the new index is returned as Count - 1.
      return Count - 1;
    }

    /// <summary>
    /// Here and in IndexOf and Remove, a value that is not a T, including null, gives false, -1 or
    /// no action instead of throwing. The setter, Add and Insert cast the value instead.
    /// </summary>
    bool IList.Contains(object value) => value is T && Contains((T)value);

    int IList.IndexOf(object value) => value is T ? IndexOf((T)value) : -1;

    void IList.Insert(int index, object value) => Insert(index, (T)value);

    void IList.Remove(object value)
    {
      if (value is T)
      {
        Remove((T)value);
      }
    }

    void ICollection.CopyTo(Array array, int index)
    {
      foreach (var item in this)
      {
        array.SetValue(item, index++);
      }
    }

    /// <summary>
    /// These steps do the actual change. The public members raise their events after them, and the
    /// event indexes and all reads come from innerList, so an override must keep innerList in step.
    /// </summary>
    protected virtual void ClearInternal()
    {
      innerList.Clear();
    }

    protected virtual void AddInternal(T item)
    {
      innerList.Add(item);
    }

    protected virtual void InsertInternal(int index, T item)
    {
      innerList.Insert(index, item);
    }

    protected virtual void RemoveAtInternal(int index, T item)
    {
      innerList.RemoveAt(index);
    }

    protected virtual bool RemoveInternal(T item)
    {
      return innerList.Remove(item);
    }

    protected virtual void SetItemInternal(int index, T item)
    {
      innerList[index] = item;
    }

    /// <summary>
    /// Skips the silentDepth test. SilentAction uses it for its closing Reset and
    /// OnCollectionChanged uses it for changes that are not suppressed. Handlers run synchronously
    /// on the thread that made the change.
    /// </summary>
    protected virtual void OnCollectionChangedForce(NotifyCollectionChangedEventArgs args)
    {
      CollectionChanged?.Invoke(this, args);
    }

    private void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
    {
      // Inside a silent action the closing Reset stands for every change.
      if (silentDepth > 0)
      {
        return;
      }

      OnCollectionChangedForce(args);
    }
  }
}
