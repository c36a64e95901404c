using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps every enabled UICollisionPlane and raycasts a touch ray against them: the mesh UI's hit testing.
/// </summary>
public sealed class UICollisionPlaneManager : MonoSingletonAuto<UICollisionPlaneManager>
{
	private readonly List<UICollisionPlane> planes = new List<UICollisionPlane>();
	private readonly List<UIRaycastHit> hits = new List<UIRaycastHit>();

	public int Count
	{
		get { return planes.Count; }
	}

	public void Register(UICollisionPlane plane)
	{
		if (plane != null && !planes.Contains(plane))
		{
			planes.Add(plane);
		}
	}

	public void Deregister(UICollisionPlane plane)
	{
		planes.Remove(plane);
	}

	/// <summary>
	/// The planes on the root's layer that the ray hits, nearest first.
	/// </summary>
	public UIRaycastHit[] Raycast(Ray ray, UIRoot root)
	{
		if (root == null)
		{
			return new UIRaycastHit[0];
		}
		return Raycast(ray, 1 << root.Layer);
	}

	/// <summary>
	/// The planes on the layers of the mask that the ray hits, nearest first.
	/// </summary>
	public UIRaycastHit[] Raycast(Ray ray, int layerMask)
	{
		hits.Clear();
		for (int i = planes.Count - 1; i >= 0; i--)
		{
			UICollisionPlane plane = planes[i];
			if (plane == null)
			{
				planes.RemoveAt(i);
				continue;
			}
			if (plane.Element == null)
			{
				plane.Element = plane.GetComponent<UIElement>();
			}
			UIRaycastHit hit = new UIRaycastHit();
			hit.Initialise();
			if (plane.isActiveAndEnabled && plane.Raycast(ray, layerMask, ref hit))
			{
				hits.Add(hit);
			}
		}
		hits.Sort((UIRaycastHit a, UIRaycastHit b) => a.distance.CompareTo(b.distance));
		return hits.ToArray();
	}
}
