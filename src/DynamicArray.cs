using System;

/// <summary>
/// Unlike a List, DynamicArray will NOT attempt to free array memory automatically. Once the memory is allocated, it remains so until Clear() or the index is set to zero.
/// </summary>
/// <typeparam name="T"></typeparam>
public class DynamicArray<T>
{
	T[]	buffer;
	int	bufferIndex;
	int growBy;

	public DynamicArray()
	{
		buffer		= new T[1024];
		bufferIndex = 0;
		growBy		= 1024;	// initial capacity and growth rate in steps of 1K
	}

	public DynamicArray( int capacity, int grow )
	{
		buffer		= new T[capacity];
		bufferIndex = 0;
		growBy		= grow;
	}

	/// <summary>
	/// Copies only the first Length items, but keeps the source's full capacity.
	/// </summary>
	public DynamicArray(DynamicArray<T> array)
	{
		buffer  = new T[array.Capacity];
		bufferIndex = array.bufferIndex;
		growBy      = array.growBy;
		Array.Copy(array.buffer,buffer,bufferIndex);
	}

	public int Length
	{
		get { return bufferIndex; } 
	}

	public int Capacity
	{
		get { return buffer.Length; }
		set 
		{
			Array.Resize<T>(ref buffer, value);
			// When shrinking, the length is clamped so it never exceeds the capacity.
			if(value < bufferIndex)
			{
				bufferIndex = value;
			}
		}
	}

	/// <summary>
	/// Sets the growth rate of the buffer, which determins by much size to increase when full.
	/// </summary>
	/// <value>The step.</value>
	public int GrowBy
	{
		get { return growBy; }
		set { growBy = value; }
	}

	public T this[int i]
	{
		// Indexes the whole buffer, so slots past Length can be read without an error.
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public void Clear()
	{
		// Keeps the buffer and the references it holds. Old items remain in memory until they are
		// overwritten.
		bufferIndex = 0;
	}

	public void Add( T item )
	{
		// see if we need more storage
		if ( bufferIndex >= Capacity )
		{
			// growBy must be positive. With 0, the array keeps its size and the write below goes
			// out of range.
			Array.Resize<T>( ref buffer, Capacity + growBy );
		}

		buffer[bufferIndex++] = item;
	}

	public void AddRange( DynamicArray<T> items )
	{
		// some arrays are huge, so check it all in one go rather than doing it N times.
		int length = items.Length;
		// Growing by at least length always leaves room. Because the test uses >=, an exact fit
		// grows as well.
		if ( bufferIndex + length >= Capacity )
		{
			Array.Resize<T>( ref buffer, Capacity + Math.Max( length, growBy ) );	// grow by multiple times the size as we need to fit all those new extra items.
		}

		// fast memory copy.
		Array.Copy( items.buffer, 0, buffer, bufferIndex, length );

		bufferIndex += length;
	}

	public void AddRange( T[] items )
	{
		// some arrays are huge, so check it all in one go rather than doing it N times.
		int length = items.Length;
		if ( bufferIndex + length >= Capacity )
		{
			Array.Resize<T>( ref buffer, Capacity + Math.Max( length, growBy ) );	// grow by multiple times the size as we need to fit all those new extra items.
		}

		// fast memory copy.
		Array.Copy( items, 0, buffer, bufferIndex, length );

		bufferIndex += length;
	}

	/// <summary>
	/// Gets the internal array. Bare in mind that the length of this array is a multiple of growBy, and does not represent the actual number of elements. Use the length property!
	/// </summary>
	/// <returns>The array.</returns>
	public T[] AsArray()
	{
		// Returns the live buffer. A later resize replaces it, which leaves any held reference
		// stale.
		return buffer;
	}
}
