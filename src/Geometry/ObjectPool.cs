/*
 * Reuses instances of T from a lock-guarded stack: Pop returns the latest pushed item, or a new
 * one from Activator.CreateInstance when empty, and Push stores an item for a later Pop.
 */
using Geometry;
using System;
using System.Collections.Generic;

namespace Geometry
{
    public class ObjectPool<T>
    {
        private Stack<T> items = new Stack<T>();

        public ObjectPool()
        {
        }

        public void Clear()
        {
            lock (this.items)
            {
                this.items.Clear();
            }
        }

        public int GetCount()
        {
            return this.items.Count;
        }

        public void Push(T item)
        {
            lock (this.items)
            {
                this.items.Push(item);
            }
        }

        public T Pop()
        {
            T result;
            lock (this.items)
            {
                if (this.items.Count == 0)
                {
                    // T needs a public parameterless constructor, or CreateInstance throws here;
                    // the new instance then goes through the same push-and-pop path.
                    result = Activator.CreateInstance<T>();
                    this.items.Push(result);
                }
                result = this.items.Pop();
            }
            return result;
        }
    }
}
