/*
 * Keeps items in an array laid out as a binary tree, with the smallest at index 0. Insert appends
 * an item and swaps it up past larger parents. ExtractMin moves the last item to the root and
 * swaps it down toward its smaller child. Data hands out the backing array itself, and only the
 * slots below Count hold items.
 */
using System;
using System.Collections.Generic;

// binary min-heap on an array: Data[0] is the smallest of the first Count items
public class FMinHeap<T> where T : IComparable
{
    /// <summary>
    /// Starts with 64 slots and doubles when full, so the 65th Insert grows it to 128. Nothing
    /// shrinks it, not even Clear.
    /// </summary>
    protected T[] mData = new T[64];
    protected int mCount = 0;

    public int Count
    {
        get { return mCount; }
    }

    public T[] Data
    {
        get { return mData; }
    }

    public void Insert(T item)
    {
        if (mCount >= mData.Length)
        {
            Array.Resize(ref mData, mData.Length * 2);
        }

        int index = mCount;
        mData[index] = item;
        mCount++;

        while (index > 0)
        {
            // The parent of slot i is (i - 1) / 2, so slots 5 and 6 both hang under slot 2. A
            // parent that compares equal stops the climb, so equal items keep their places.
            int parent = (index - 1) / 2;
            if (mData[index].CompareTo(mData[parent]) >= 0)
            {
                break;
            }
            Swap(index, parent);
            index = parent;
        }
    }

    public T ExtractMin()
    {
        if (mCount <= 0)
        {
            // An empty heap returns default(T) and changes nothing.
            return default(T);
        }

        T min = mData[0];
        mCount--;
        mData[0] = mData[mCount];
        // The vacated slot is reset to default so the array keeps no reference to an item that has
        // left the heap.
        mData[mCount] = default(T);

        int index = 0;
        while (true)
        {
            int left = index * 2 + 1;
            if (left >= mCount)
            {
                break;
            }
            int smallest = left;
            int right = left + 1;
            if (right < mCount && mData[right].CompareTo(mData[left]) < 0)
            {
                smallest = right;
            }
            if (mData[index].CompareTo(mData[smallest]) <= 0)
            {
                break;
            }
            Swap(index, smallest);
            index = smallest;
        }

        return min;
    }

    // empties the heap, handing its items to recycled (if given)
    public void Clear(List<T> recycled)
    {
        for (int i = 0; i < mCount; i++)
        {
            if (recycled != null)
            {
                recycled.Add(mData[i]);
            }
            mData[i] = default(T);
        }
        mCount = 0;
    }

    protected void Swap(int a, int b)
    {
        T temp = mData[a];
        mData[a] = mData[b];
        mData[b] = temp;
    }
}
