/*
 * Wraps a Queue<T> so it never holds more than Limit items: Enqueue appends and then drops the
 * oldest items until the count fits. Lowering Limit trims the queue the same way, while raising it
 * removes nothing. The remaining members pass straight through to the backing queue.
 */
using System;
using System.Collections.Generic;

namespace System.Collections.Generic
{
    [Serializable]
    public class FixedSizedQueue<T>
    {
        private Queue<T> q;
        private int m_Limit;

        public FixedSizedQueue(int size)
        {
            Limit = size;
            q = new Queue<T>(Limit);
        }

        /// <summary>
        /// Limit is assigned after the queue is filled, while m_Limit is still 0, so no items are
        /// dropped and the limit becomes the initial item count.
        /// </summary>
        public FixedSizedQueue(IEnumerable<T> collection)
        {
            // Construct the backing queue
            q = new Queue<T>(collection);

            // Utilise the setter to adjust the queue accordingly
            Limit = q.Count;
        }

        public int Limit
        {
            get { return m_Limit; }
            set
            {
                // If we are reducing the size of the queue, attempt to remove the first item to make it fit
                if (value < m_Limit)
                {
                    lock (this)
                    {
                        // Dequeue removes from the front, so the oldest items are the ones
                        // discarded.
                        while (q.Count > value)
                        {
                            q.Dequeue();
                        }
                    }
                }

                m_Limit = value;
            }
        }

        public int Count
        {
            get { return q.Count; }
        }

        /// <summary>
        /// With Limit 3 and a, b, c queued, enqueuing d leaves b, c, d; with Limit 0 each item is
        /// removed right after it is added.
        /// </summary>
        public void Enqueue(T obj)
        {
            q.Enqueue(obj);
            lock (this)
            {
                while (q.Count > Limit) q.Dequeue();
            }
        }

        public T Dequeue()
        {
            return q.Dequeue();
        }

        public void CopyTo(T[] array, int idx)
        {
            q.CopyTo(array, idx);
        }
        public void Clear()
        {
            q.Clear();
        }
        public bool Contains(T item)
        {
            return q.Contains(item);
        }
        public Queue<T>.Enumerator GetEnumerator()
        {
            return q.GetEnumerator();
        }
        public T Peek()
        {
            return q.Peek();
        }
        public T[] ToArray()
        {
            return q.ToArray();
        }
        public void TrimExcess()
        {
            q.TrimExcess();
        }
        public override bool Equals(Object queue)
        {
            return q.Equals(queue);
        }
        public override int GetHashCode()
        {
            return q.GetHashCode();
        }
    }
}
