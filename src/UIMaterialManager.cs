/*
 * Keeps a static cache of Material copies shared between UI elements, keyed by an integer hashed
 * from a source material or shader, a batching group, a colour and an extra ID.
 * RetainSharedMaterial looks up or creates the copy and counts each distinct element that holds
 * it. ReleaseSharedMaterial drops one hold and destroys the copy when the count reaches zero.
 * ModifySharedMaterial moves an element from one copy to another by retaining first and releasing
 * second. All state lives in the static sharedMaterials dictionary, which ReleaseAllMaterials
 * empties in one pass.
 */
using System;
using System.Collections.Generic;

using UnityEngine;



// This singleton should be the root of the "UICamera plane" GameObject.
[ExecuteInEditMode]
public class UIMaterialManager : MonoSingletonAuto<UIMaterialManager>
{
	/// <summary>
	/// One cached copy. refCount counts the distinct elements, keyed by instance ID, plus every
	/// retain made with a null element, so a null-element retain is balanced only by a null-element
	/// release.
	/// </summary>
	public class MaterialReference
	{
		public int refCount;
		public Material material = null;
		public Dictionary<int, UIElement> elements = new Dictionary<int, UIElement>();
	}

	public static Dictionary<int, MaterialReference> sharedMaterials = new Dictionary<int, MaterialReference>();

	private static int minimumBatchingGroup = 0;

	/// <summary>
	/// With the minimum at 0, negative groups are never batched, including the -1 default that
	/// ObtainMeshRenderer records.
	/// </summary>
	public static bool ShouldBatch(int batchingGroup)
	{
		return batchingGroup >= minimumBatchingGroup;
	}

	public static Material RetainSharedMaterial(Material baseMaterial, int batchingGroup, Color colour, UIElement element, int extraID = 0)
	{
		int materialID = GetCachedMaterialID(baseMaterial, batchingGroup, colour, extraID);

		MaterialReference materialReference = null;
		if (sharedMaterials.TryGetValue(materialID, out materialReference) == true)
		{
			// A hit raises the count only when the element is not yet listed, so repeated retains
			// by one element count once.
			if (element == null || materialReference.elements.ContainsKey(element.GetInstanceID()) == false)
			{
				if (element != null)
				{
					materialReference.elements.Add(element.GetInstanceID(), element);
				}

				materialReference.refCount += 1;
			}

			return materialReference.material;
		}

		int baseMatID = baseMaterial.GetInstanceID();

		// A new copy is keyed by its own instance ID rather than its source's, so a later call
		// that passes the original source misses the direct lookup. This scan finds an entry whose
		// material has the same name and a different ID and whose key matches the requested
		// parameters. It then retains that entry through the recursive call, which hits directly.
		foreach (KeyValuePair<int, MaterialReference> kv1 in sharedMaterials)
		{
			MaterialReference mr = kv1.Value;

			if ((baseMatID == mr.material.GetInstanceID()) || 
				(String.CompareOrdinal(baseMaterial.name, mr.material.name) != 0))
			{
				continue;
			}

			int matID = GetCachedMaterialID(mr.material, batchingGroup, colour, extraID);
			if (matID != kv1.Key)
			{
				continue;
			}

			return RetainSharedMaterial(mr.material, batchingGroup, colour, element, extraID);
		}

		materialReference = new MaterialReference();
		if (materialReference != null)
		{
			materialReference.refCount = 1;
			materialReference.material = new Material(baseMaterial);
			if (materialReference.material != null)
			{
				// The stored key is hashed from the new copy, which is what the name scan above
				// recomputes.
				int matID = GetCachedMaterialID(materialReference.material, batchingGroup, colour, extraID);
				if (element != null)
				{
					materialReference.elements.Add(element.GetInstanceID(), element);
				}

				sharedMaterials.Add(matID, materialReference);

				return materialReference.material;
			}
		}

		return null;
	}

	public static Material RetainSharedMaterial(Shader baseShader, int batchingGroup, Color colour, UIElement element, int extraID = 0)
	{
		// Unlike the Material overload, the key comes from the shader itself, so a later call with
		// the same shader and parameters hits the direct lookup and needs no name scan.
		int materialID = GetCachedMaterialID(baseShader, batchingGroup, colour, extraID);

		MaterialReference materialReference = null;
		if (sharedMaterials.TryGetValue(materialID, out materialReference) == true)
		{
			if (element == null || materialReference.elements.ContainsKey(element.GetInstanceID()) == false)
			{
				if (element != null)
				{
					materialReference.elements.Add(element.GetInstanceID(), element);
				}

				materialReference.refCount += 1;
			}

			return materialReference.material;
		}

		materialReference = new MaterialReference();
		if (materialReference != null)
		{
			materialReference.refCount = 1;
			materialReference.material = new Material(baseShader);
			if (materialReference.material != null)
			{
				if (element != null)
				{
					materialReference.elements.Add(element.GetInstanceID(), element);
				}

				sharedMaterials.Add(materialID, materialReference);

				return materialReference.material;
			}
		}

		return null;
	}

	public static void ReleaseAllMaterials()
	{
		foreach (KeyValuePair<int, MaterialReference> kv in sharedMaterials)
		{
			Destroy(kv.Value.material);
			kv.Value.material = null;
		}

		sharedMaterials.Clear();
	}

	public void ReleaseSharedMaterial(Material sharedMaterial, UIElement element)
	{
		if (sharedMaterial != null)
		{
			foreach (KeyValuePair<int, MaterialReference> kv in sharedMaterials)
			{
				// Entries are matched by the material's instance ID. An element not listed in that
				// entry leaves the count unchanged, while a null element always decrements it.
				if (kv.Value.material.GetInstanceID() != sharedMaterial.GetInstanceID())
				{
					continue;
				}

				if (element == null || kv.Value.elements.ContainsKey(element.GetInstanceID()))
				{
					if (element != null)
					{
						kv.Value.elements.Remove(element.GetInstanceID());
					}

					// The dictionary is changed inside the foreach, but the break that follows
					// ends the enumeration before it can continue.
					int refCount = kv.Value.refCount -= 1;
					if (refCount == 0)
					{
						Destroy(kv.Value.material);
						kv.Value.material = null;

						sharedMaterials.Remove(kv.Key);
					}
				}

				break;
			}
		}
	}

	public Material ModifySharedMaterial(Material existingMaterial, int batchingGroup, Color colour, UIElement element, int extraID = 0)
	{
		if (existingMaterial == null)
		{
			return null;
		}
		// Retaining before releasing keeps the old copy alive when both resolve to the same
		// material; only a different result releases the old one.
		Material result = RetainSharedMaterial(existingMaterial, batchingGroup, colour, element, extraID);
		if (result.GetInstanceID() != existingMaterial.GetInstanceID())
		{
			ReleaseSharedMaterial(existingMaterial, element);
		}

		return result;
	}

	public static String ColourToString(Color colour)
	{
		// Channels are scaled to 0-255 and truncated, so Color(1, 0.5, 0, 1) gives 255, 127, 0,
		// 255 and the string 0xFF7F00FF.
		return String.Format("0x{0:X2}{1:X2}{2:X2}{3:X2}", (int) (colour.r*255.0f), (int) (colour.g*255.0f), (int) (colour.b*255.0f), (int) (colour.a*255.0f));
	}

	public static int GetCachedMaterialID(Material baseMaterial, int batchingGroup, Color colour, int extraID)
	{
		// Builds a text key from the instance ID, extraID, batching group and the colour packed as
		// eight hex digits, then hashes it. Colours whose channels truncate to the same bytes
		// share a key.
		int result = ("" + baseMaterial.GetInstanceID() + ":" + extraID + ":" + batchingGroup + ":" +
			String.Format("{0:X8}", ((((int) (colour.r*255.0f))<<24) + (((int) (colour.g*255.0f))<<16) + (((int) (colour.b*255.0f))<<8) + ((int) (colour.a*255.0f)))))
			.GetHashCodeMonoMethod();

		return result;
	}

	public static int GetCachedMaterialID(Shader baseShader, int batchingGroup, Color colour, int extraID)
	{
		int result = ("" + baseShader.GetInstanceID() + ":" + extraID + ":" +  batchingGroup + ":" +
			String.Format("{0:X8}", ((((int) (colour.r*255.0f))<<24) + (((int) (colour.g*255.0f))<<16) + (((int) (colour.b*255.0f))<<8) + ((int) (colour.a*255.0f)))))
			.GetHashCodeMonoMethod();

		return result;
	}
}
