// Replacement for the CircularBuffer<T> plug-in class: a fixed-size ring of the latest values.
using System;
using System.Collections;
using System.Collections.Generic;

public class CircularBuffer<T> : IEnumerable<T>
{
	T[] mItems;
	int mNext;
	int mSize;
	bool mAllowOverflow;

	// With allowOverflow, Put on a full buffer drops the oldest value; without it, it throws.
	public CircularBuffer(int capacity, bool allowOverflow = false)
	{
		mItems = new T[capacity];
		mAllowOverflow = allowOverflow;
	}

	public int Size { get { return mSize; } }

	public void Put(T item)
	{
		if (mSize == mItems.Length)
		{
			if (!mAllowOverflow) throw new InvalidOperationException("The buffer is full.");
		}
		else
		{
			mSize++;
		}
		mItems[mNext] = item;
		mNext = (mNext + 1) % mItems.Length;
	}

	// The n-th latest value: 1 is the last one put.
	public T Peek(int n)
	{
		if (n < 1 || n > mSize) throw new ArgumentOutOfRangeException("n");
		return mItems[(mNext - n + mItems.Length) % mItems.Length];
	}

	// Oldest first.
	public IEnumerator<T> GetEnumerator()
	{
		for (int n = mSize; n >= 1; n--) yield return Peek(n);
	}

	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}
