using UnityEngine;

/// <summary>
/// Walks GameObject hierarchies.
/// </summary>
public static class Hierarchy
{
	/// <summary>Applied to each object; returning false skips the objects below it.</summary>
	public delegate bool HierarchyDelegate(GameObject obj);

	/// <summary>
	/// Calls the functor on the object and then, while it returns true, on every object below it, depth first.
	/// </summary>
	public static void TraverseApplyFunctor(GameObject obj, HierarchyDelegate functor)
	{
		if (obj == null || functor == null)
		{
			return;
		}
		if (!functor(obj))
		{
			return;
		}
		Transform t = obj.transform;
		for (int i = 0; i < t.childCount; i++)
		{
			TraverseApplyFunctor(t.GetChild(i).gameObject, functor);
		}
	}
}
