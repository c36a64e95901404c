using System;

/// <summary>
/// Growing and shrinking plain arrays in place (for serialized arrays that can't be lists).
/// </summary>
public static class ArrayHelper
{
	/// <summary>
	/// Appends the item, growing the array by at least the given number of slots; the new array holds exactly the
	/// old items and the added one (extra slots beyond one are not kept).
	/// </summary>
	public static void Add<T>(ref T[] array, T item, int grow = 1)
	{
		int length = array != null ? array.Length : 0;
		T[] newArray = new T[length + 1];
		if (length > 0)
		{
			Array.Copy(array, newArray, length);
		}
		newArray[length] = item;
		array = newArray;
	}

	/// <summary>
	/// Removes the item at the index, shrinking the array by one.
	/// </summary>
	public static void RemoveAt<T>(ref T[] array, int index)
	{
		if (array == null || index < 0 || index >= array.Length)
		{
			return;
		}
		T[] newArray = new T[array.Length - 1];
		if (index > 0)
		{
			Array.Copy(array, 0, newArray, 0, index);
		}
		if (index < array.Length - 1)
		{
			Array.Copy(array, index + 1, newArray, index, array.Length - index - 1);
		}
		array = newArray;
	}
}
