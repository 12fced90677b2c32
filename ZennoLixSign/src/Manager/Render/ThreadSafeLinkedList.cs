/*
 * Linked list guarded by a ReaderWriterLockSlim and used as the per-view task list: callers add at
 * either end, and the task thread reads and removes the tail. Each member takes the lock on its
 * own, so reading Last and then calling RemoveLast are two separately locked steps.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace ZennoLix.Sign.Manager.Render
{
    class ThreadSafeLinkedList<T>
    {
		private LinkedList<T>       m_list = new LinkedList<T>();
        ReaderWriterLockSlim        rwLock = new ReaderWriterLockSlim();
		public ThreadSafeLinkedList()
		{
        }

        public void AddFirst(T t)
        {
            rwLock.EnterWriteLock();
            try
            {
                m_list.AddFirst(t);
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }

        public void AddLast(T t)
        {
            rwLock.EnterWriteLock();
            try
            {
                m_list.AddLast(t);
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }
		public T Last
		{
			get
			{
                rwLock.EnterReadLock();
                try
				{
					// An empty list yields default(T), which is null for task types; _run treats
					// that as no work.
					return m_list.Last != null ? m_list.Last.Value : default(T);
				}
                finally
				{
					rwLock.ExitReadLock();
				}
			}
		}
		public Boolean RemoveLast()
		{
            rwLock.EnterWriteLock();
            try
			{
				if (m_list.Last != null)
				{
					m_list.RemoveLast();
					return true;
				}
				// Returns false on an empty list, where LinkedList.RemoveLast would throw.
				return false;
			}
            finally
			{
				rwLock.ExitWriteLock();
			}
		}
    }
}
