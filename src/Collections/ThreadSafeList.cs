/*
 * Guards a private List<T> with one ReaderWriterLockSlim that allows recursion. Each list member
 * wraps itself in ReadOnly or Write, and the public ReadOnly, Read and Write let callers run
 * several steps under one lock, such as IndexOf followed by RemoveAt inside one Write. Because
 * recursion is allowed, members called inside such a block take the lock again instead of
 * deadlocking. Only the upgradeable Read may later enter Write: calling Write while holding
 * ReadOnly on the same thread throws LockRecursionException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace TelteRo.Collections
{
  /// <summary>
  /// IList behind a recursive reader-writer lock. Enumeration walks a copy taken under the read lock.
  /// </summary>
  public class ThreadSafeList<T> : IList<T>
  {
    private readonly List<T> list = new List<T>();
    private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

    public int Count => ReadOnly(() => list.Count);

    public bool IsReadOnly => false;

    public T this[int index]
    {
      // Each indexer access takes the lock separately, so list[i] = list[i] + 1 is not atomic.
      // Wrap such steps in one Write.
      get { return ReadOnly(() => list[index]); }
      set { Write(() => list[index] = value); }
    }

    public void ReadOnly(Action readAction)
    {
      ReadOnly(() => { readAction(); return 0; });
    }

    public TResult ReadOnly<TResult>(Func<TResult> readFunc)
    {
      rwLock.EnterReadLock();
      try
      {
        return readFunc();
      }
      finally
      {
        rwLock.ExitReadLock();
      }
    }

    /// <summary>
    /// A read that may turn into a write: the func may call Write.
    /// </summary>
    public void Read(Action readAction)
    {
      Read(() => { readAction(); return 0; });
    }

    public TResult Read<TResult>(Func<TResult> readFunc)
    {
      // Only one thread at a time can hold the upgradeable lock, but plain readers still run
      // beside it. A Write called inside it upgrades to the write lock.
      rwLock.EnterUpgradeableReadLock();
      try
      {
        return readFunc();
      }
      finally
      {
        rwLock.ExitUpgradeableReadLock();
      }
    }

    public void Write(Action writeAction)
    {
      Write(() => { writeAction(); return 0; });
    }

    public TResult Write<TResult>(Func<TResult> writeFunc)
    {
      // Waits until every reader, including an upgradeable one, has left. The finally block
      // releases the lock even when writeFunc throws.
      rwLock.EnterWriteLock();
      try
      {
        return writeFunc();
      }
      finally
      {
        rwLock.ExitWriteLock();
      }
    }

    public void Add(T item) => Write(() => list.Add(item));

    public void Insert(int index, T item) => Write(() => list.Insert(index, item));

    public void RemoveAt(int index) => Write(() => list.RemoveAt(index));

    public bool Remove(T item) => Write(() => list.Remove(item));

    public void Clear() => Write(() => list.Clear());

    public bool Contains(T item) => ReadOnly(() => list.Contains(item));

    public int IndexOf(T item) => ReadOnly(() => list.IndexOf(item));

    public void CopyTo(T[] array, int arrayIndex) => ReadOnly(() => list.CopyTo(array, arrayIndex));

    public IEnumerator<T> GetEnumerator()
    {
      // The copy is taken under the read lock, so iteration holds no lock and never sees later
      // changes. The cost is one full array copy per enumeration.
      return ((IEnumerable<T>)ReadOnly(() => list.ToArray())).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
