/*
 * Stores spare arrays of T on a stack guarded by a lock. Pop hands back the most recently pushed
 * array, or a new array of the constructor's length when none is stored, and Push returns an array
 * for reuse.
 */
using Geometry;
using System.Collections.Generic;

namespace Geometry
{
    public class ArrayPool<T>
    {
        private int arrayLength;

        private Stack<T[]> arrays = new Stack<T[]>();

        public ArrayPool(int length)
        {
            this.arrayLength = length;
        }

        public void Clear()
        {
            lock (this.arrays)
            {
                this.arrays.Clear();
            }
        }

        public int GetCount()
        {
            return this.arrays.Count;
        }

        /// <summary>
        /// The length is not checked, so an array of another size pushed here can later come out of
        /// Pop.
        /// </summary>
        public void Push(T[] array)
        {
            lock (this.arrays)
            {
                this.arrays.Push(array);
            }
        }

        public T[] Pop()
        {
            T[] result;
            lock (this.arrays)
            {
                if (this.arrays.Count == 0)
                {
                    // It is pushed and then popped at once, so the fresh array is returned and the
                    // stack stays empty.
                    result = new T[this.arrayLength];
                    this.arrays.Push(result);
                }
                result = this.arrays.Pop();
            }
            return result;
        }
    }
}
