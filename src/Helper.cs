using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Small helpers for object hierarchies, components, types and hashing.
/// </summary>
public static class Helper
{
	/// <summary>The first descendant (depth first, the root included) with the given name, or null.</summary>
	public static Transform FindInChildren(Transform root, string name)
	{
		if (root == null)
		{
			return null;
		}
		if (root.name == name)
		{
			return root;
		}
		for (int i = 0; i < root.childCount; i++)
		{
			Transform found = FindInChildren(root.GetChild(i), name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static GameObject FindInChildren(GameObject root, string name)
	{
		Transform found = root == null ? null : FindInChildren(root.transform, name);
		return found == null ? null : found.gameObject;
	}

	public static T FindInChildren<T>(GameObject root, string name) where T : Component
	{
		GameObject found = FindInChildren(root, name);
		return found == null ? null : found.GetComponent<T>();
	}

	public static T FindInChildren<T>(Component root, string name) where T : Component
	{
		return root == null ? null : FindInChildren<T>(root.gameObject, name);
	}

	/// <summary>The first component of the type on the root or under it (inactive objects included), or null.</summary>
	public static T FindInChildren<T>(GameObject root) where T : Component
	{
		return root == null ? null : root.GetComponentInChildren<T>(true);
	}

	/// <summary>Whether any element of the array matches (Array.TrueForAll's counterpart).</summary>
	public static bool TrueForAny<T>(this T[] array, Predicate<T> match)
	{
		return Array.Exists(array, match);
	}

	public static List<GameObject> FetchChildList(Transform parent)
	{
		var children = new List<GameObject>(parent.childCount);
		for (int i = 0; i < parent.childCount; i++)
		{
			children.Add(parent.GetChild(i).gameObject);
		}
		return children;
	}

	public static T GetOrAddComponent<T>(GameObject gameObject) where T : Component
	{
		T component = gameObject.GetComponent<T>();
		return component != null ? component : gameObject.AddComponent<T>();
	}

	public static T GetOrAddComponent<T>(Component component) where T : Component
	{
		return GetOrAddComponent<T>(component.gameObject);
	}

	/// <summary>A copy of the prefab that is inactive until the caller activates it.</summary>
	public static GameObject InstantiateDisabled(GameObject prefab, Transform parent)
	{
		bool wasActive = prefab.activeSelf;
		prefab.SetActive(false);
		GameObject copy = UnityEngine.Object.Instantiate(prefab, parent);
		prefab.SetActive(wasActive);
		return copy;
	}

	public static void SetParentLocal(GameObject child, Transform parent)
	{
		child.transform.SetParent(parent, false);
	}

	public static void SetLayer(GameObject root, int layer)
	{
		root.layer = layer;
		foreach (Transform child in root.transform)
		{
			SetLayer(child.gameObject, layer);
		}
	}

	/// <summary>The rectangle moved in by x on the left and right and by y on the top and bottom (negative grows it).</summary>
	public static Rect ShrinkRect(Rect rect, float x, float y)
	{
		return new Rect(rect.x + x, rect.y + y, rect.width - 2.0f * x, rect.height - 2.0f * y);
	}

	/// <summary>Sets the layer of the object, and of every object below it when recursive.</summary>
	public static void SetLayer(GameObject root, int layer, bool recursive)
	{
		if (recursive)
		{
			SetLayer(root, layer);
		}
		else
		{
			root.layer = layer;
		}
	}

	/// <summary>The types of the assembly that could be loaded, even when some of them can't.</summary>
	public static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
	{
		try
		{
			return assembly.GetTypes();
		}
		catch (ReflectionTypeLoadException e)
		{
			return e.Types.Where(t => t != null);
		}
	}

	/// <summary>Mixes one more 32-bit block into a MurmurHash3 (x86, 32-bit) hash.</summary>
	public static void MM3AddHash(uint block, ref uint hash)
	{
		block *= 0xcc9e2d51;
		block = (block << 15) | (block >> 17);
		block *= 0x1b873593;
		hash ^= block;
		hash = (hash << 13) | (hash >> 19);
		hash = hash * 5 + 0xe6546b64;
	}

	/// <summary>Finishes a MurmurHash3 (x86, 32-bit) hash of the given length in bytes.</summary>
	public static uint MM3Finalization(uint hash, int length)
	{
		hash ^= (uint)length;
		hash ^= hash >> 16;
		hash *= 0x85ebca6b;
		hash ^= hash >> 13;
		hash *= 0xc2b2ae35;
		hash ^= hash >> 16;
		return hash;
	}
}
