using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An element that lays out any number of child elements (the nearest UIElements below it, in sibling order).
/// UICanvas, UIDockPanel, UIGrid, UIStackPanel, UIUniformGrid and UIWrapPanel derive from it.
/// </summary>
public class UIPanel : UIElement
{
	protected UIElement[] children = new UIElement[0];

	private static readonly List<UIElement> collected = new List<UIElement>(16);

	public override UIElement[] Children
	{
		get
		{
			RefreshChildren();
			return children;
		}
	}

	protected override void RefreshChildren()
	{
		collected.Clear();
		CollectChildElements(CachedTransform, collected);
		if (collected.Count != children.Length)
		{
			children = collected.ToArray();
		}
		else
		{
			for (int i = 0; i < children.Length; i++)
			{
				children[i] = collected[i];
			}
		}
		collected.Clear();
	}

	/// <summary>
	/// Makes the element a child of this panel at the index among its children.
	/// </summary>
	public void InsertChild(int index, UIElement childToInsert)
	{
		if (childToInsert == null || childToInsert == this)
		{
			return;
		}
		UIElement[] current = Children;
		int siblingIndex = CachedTransform.childCount;
		if (index >= 0 && index < current.Length && current[index].CachedTransform.parent == CachedTransform)
		{
			siblingIndex = current[index].CachedTransform.GetSiblingIndex();
		}
		childToInsert.CachedTransform.SetParent(CachedTransform, false);
		childToInsert.CachedTransform.SetSiblingIndex(siblingIndex);
		childToInsert.gameObject.layer = gameObject.layer;
		RefreshParentChildRelationships();
		InvalidateMeasure();
		InvalidateRender();
	}
}
