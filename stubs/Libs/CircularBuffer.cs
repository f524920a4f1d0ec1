// Stand-in for the CircularBuffer<T> library (System.IO): a fixed-capacity ring of the latest values put in.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.IO
{
	public class CircularBuffer<T> : IEnumerable<T>
	{
		protected T[] mItems;
		protected int mHead;
		protected int mSize;
		protected bool mAllowOverflow;

		public CircularBuffer( int capacity, bool allowOverflow )
		{
			if ( capacity <= 0 )
				throw new ArgumentOutOfRangeException( "capacity" );
			mItems = new T[capacity];
			mAllowOverflow = allowOverflow;
		}

		public int Size { get { return mSize; } }

		public void Put( T item )
		{
			if ( mSize == mItems.Length )
			{
				if ( !mAllowOverflow )
					throw new InvalidOperationException( "CircularBuffer is full" );
			}
			else
				mSize++;
			mItems[mHead] = item;
			mHead = ( mHead + 1 ) % mItems.Length;
		}

		// 1 is the latest value put, Size the oldest still held
		public T Peek( int back )
		{
			if ( back < 1 || back > mSize )
				throw new ArgumentOutOfRangeException( "back" );
			return mItems[( mHead - back + mItems.Length ) % mItems.Length];
		}

		public IEnumerator<T> GetEnumerator()
		{
			for ( int back = mSize; back >= 1; back-- )
				yield return Peek( back );
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
