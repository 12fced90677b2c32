/*
 * Keeps a first-in, first-out queue of MsgNotify messages behind a single lock, so Push, Get and
 * Clear can be called from different threads. Push coalesces screenshot-updated messages per UUID,
 * so only the newest one for each UUID stays queued. Get takes the oldest message, or null when
 * the queue is empty.
 */
using System;
using System.Collections.Generic;

namespace ZennoLix.Sign.Manager.Render
{
    class NotifyQueue
    {
        //[This member is thread safe.]
        //Earlier screenshot-updated messages of the same UUID are removed before the new one is added.
        public void Push(MsgNotify obj)
        {
            lock (queuelock)
            {
                MsgNotify.WrapperNotify type = obj.Type;
                if (type == MsgNotify.WrapperNotify.ScreenshotUpdated )
                {
                    LinkedListNode<MsgNotify> ptr = _list.First;
                    LinkedListNode<MsgNotify> ptrTemp = null;

                    while (ptr != null)
                    {
                        // The successor is read before any removal, because LinkedList.Remove
                        // detaches the node and clears its Next link.
                        ptrTemp = ptr.Next;

                        MsgNotify prev = ptr.Value;
                        if (prev.Type == type && prev.UUID == obj.UUID)
                        {
                            // A superseded message is disposed before it is dropped. For example,
                            // pushing two ScreenshotUpdated messages for the same UUID leaves only
                            // the second; messages of other types are never removed here.
                            prev.Dispose();
                            _list.Remove(ptr);
                        }

                        ptr = ptrTemp;
                    }
                }

                // The new message always goes to the tail, so a coalesced screenshot update moves
                // to the back instead of taking the old message's place.
                _list.AddLast(obj);
            }
        }

        //[This member is thread safe.]
        public MsgNotify Get()
        {
            MsgNotify result;
            lock (queuelock)
            {
                // An empty queue yields null rather than throwing, so callers can poll until Get
                // returns null.
                if (_list.Count > 0)
                {
                    LinkedListNode<MsgNotify> first = _list.First;
                    _list.RemoveFirst();

                    result = first.Value;
                }
                else
                {
                    result = null;
                }
            }

            return result;
        }

        //[This member is thread safe.]
        public void Clear()
        {
            lock (queuelock)
            {
                _list.Clear();
            }
        }

        private LinkedList<MsgNotify> _list = new LinkedList<MsgNotify>();
        /// <summary>
        /// The same lock object guards every access to _list in Push, Get and Clear.
        /// </summary>
        private object queuelock = new object();
    }
}
