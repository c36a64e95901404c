using System;
using System.Collections.Generic;

/// <summary>
/// Extension methods over System types that the engine layer uses the same way on every platform.
/// </summary>
public static class EPSSystemExtensions
{
	public static bool _IsClass(this Type type)
	{
		return type.IsClass;
	}

	public static Type _BaseType(this Type type)
	{
		return type.BaseType;
	}

	public static T[] _GetCustomAttributes<T>(this Type type, bool inherit) where T : Attribute
	{
		object[] attributes = type.GetCustomAttributes(typeof(T), inherit);
		T[] result = new T[attributes.Length];
		for (int i = 0; i < attributes.Length; i++)
		{
			result[i] = (T)attributes[i];
		}
		return result;
	}

	/// <summary>
	/// The string hash of the Mono runtime the game shipped on, so hashes stored in data stay the same on any runtime.
	/// </summary>
	public static int GetHashCodeMonoMethod(this string str)
	{
		int h = 0;
		int length = str.Length;
		int i = 0;
		for (; i < length - 1; i += 2)
		{
			h = (h << 5) - h + str[i];
			h = (h << 5) - h + str[i + 1];
		}
		if (i < length)
		{
			h = (h << 5) - h + str[i];
		}
		return h;
	}

	/// <summary>
	/// Adds the item unless the list already holds it; true when it was added.
	/// </summary>
	public static bool AddUnique<T>(this List<T> list, T item)
	{
		if (list.Contains(item))
		{
			return false;
		}
		list.Add(item);
		return true;
	}
}
