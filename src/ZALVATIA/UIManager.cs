/*
 * A singleton that works out the screen's SD or HD definition and an aspect-corrected UI reference
 * size, keeps a registry of atlases, and pools MeshRenderer and MeshFilter components per UI
 * element. Elements get components through ObtainMeshRenderer or ObtainMeshFilter, which create or
 * reuse an entry in the static meshInfo dictionary and mark it in use. ReleaseMeshInfo marks an
 * entry unused or tears it down at once. Each Update runs input processing and then removes
 * entries whose element is gone or that have stayed unused for more than five frames, destroying
 * their components.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using System.Linq;

namespace ZALVATIA
{
	// This singleton should be the root of the "UICamera plane" GameObject.
	[ExecuteInEditMode]
	public sealed class UIManager : MonoSingletonAuto<UIManager>
	{
		public UIManager()
		{
		}

		public static bool ProcessControlEvents
		{
			// Reads and writes the flag on the singleton instance; Awake sets it back to true.
			get
			{
				return Instance.processControlEvents;
			}
			set
			{
				Instance.processControlEvents = value;
			}
		}

		// DEFINITION.

		private static UIDefinition definition = UIDefinition.Invalid;
		private static float definitionScalar = 1.0f;
		private static float zIndexScaling = 1.0f;

		private static void CalculateDefinition()
		{
			float width = (float) Screen.width;
			float height = (float) Screen.height;
			// The shorter screen edge, never below 640, is divided by 640. A 1080 by 1920 screen
			// gives 1.6875, which is above 1.5, so HD with scalar 2. A 768 by 1024 screen gives
			// 1.2, so SD with scalar 1.
			float maximumEdge = Math.Max (640.0f, Math.Min (width, height));
			float ratio = maximumEdge / 640.0f;

			if (ratio > 1.5f)
			{
				definition = UIDefinition.HD;
				definitionScalar = 2.0f;
			}
			else
			{
				definition = UIDefinition.SD;
				definitionScalar = 1.0f;
			}
		}

		public static UIDefinition Definition
		{
			get
			{
				// Computed on first read if Awake has not yet run. DefinitionScalar has no such
				// fallback and stays 1 until one of the two has run.
				if (definition == UIDefinition.Invalid)
				{
					CalculateDefinition ();
				}

				return definition;
			}
		}

		public static float DefinitionScalar
		{
			get
			{
				return definitionScalar;
			}
		}

		// ASPECT CORRECTION.

		private static Size aspectCorrectUIReferenceSize = new Size();

		// GIZMOS.

		public static bool showGridGizmo = false;
		public static bool showGridOccupancyGizmo = false;
		public static bool showRootGizmo = false;
		public static bool showOverlapGizmo = false;
		public static bool showUIButtons = false;
		public static bool showDirtyFlags = false;
		public static bool showInfo = false;
		public static bool showNonLocalisedText = false;
		public static bool showCollisionPlanes = false;

		// MEMOIZING.

		private static Dictionary<UIElement, MeshComponentInfo> meshInfo = null;

		// STATE.

		private bool processControlEvents = true;

		// ATLAS REFERENCE BOOKKEEPING.

		private Dictionary<string, UIAtlasRef> registeredAtlasAssets = new Dictionary<string, UIAtlasRef>(StringComparer.Ordinal);

		// MONO INTERFACE.

		public bool HasInputControl()
		{
			bool hasControl = UIRoot.HasInputControl();

			return hasControl;
		}

		public void Awake()
		{
			// determine the screen resolution based definition and scalar
			CalculateDefinition ();

			// actual size of the client
			Size screenSize = new Size(Screen.width, Screen.height);

			// define the correct aspect ratio size
			Size referenceSize = new Size(ProjectGlobals.uiReferenceWidth, ProjectGlobals.uiReferenceHeight);
			// Each branch keeps one reference dimension and enlarges the other by the ratio of the
			// two aspects, so the result has the screen's aspect and still covers the whole
			// reference area. The landscape and portrait branches choose the kept axis by the same
			// rule.
			float desiredAspectRatio = screenSize.width / screenSize.height;
			float referenceAspectRatio = referenceSize.width / referenceSize.height;

			if(desiredAspectRatio > 1.0f)
			{
				// side by side, so we need the wider aspect correction
				if(referenceAspectRatio > desiredAspectRatio)
				{
					// use reference width (use narrower side)
					aspectCorrectUIReferenceSize.width = referenceSize.width;
					aspectCorrectUIReferenceSize.height = referenceSize.height * referenceAspectRatio / desiredAspectRatio;
				}
				else
				{
					// use reference height (use wider side)
					aspectCorrectUIReferenceSize.width = referenceSize.width * desiredAspectRatio / referenceAspectRatio;
					aspectCorrectUIReferenceSize.height = referenceSize.height;
				}
			}
			else
			{
				// top on bottom, so always use the narrower width
				if(referenceAspectRatio < desiredAspectRatio)
				{
					// use reference height
					aspectCorrectUIReferenceSize.width = referenceSize.width * desiredAspectRatio / referenceAspectRatio;
					aspectCorrectUIReferenceSize.height = referenceSize.height;
				}
				else
				{
					// use reference width
					aspectCorrectUIReferenceSize.width = referenceSize.width;
					aspectCorrectUIReferenceSize.height = referenceSize.height * referenceAspectRatio / desiredAspectRatio;
				}
			}

			// Applied last, so an HD screen gets a reference size twice as large on both axes.
			aspectCorrectUIReferenceSize.width *= DefinitionScalar;
			aspectCorrectUIReferenceSize.height *= DefinitionScalar;

			// UI windows can process events
			processControlEvents = true;
		}

		private void Update()
		{
			// execute the input exclusion rules as per the current state of things
			UIRoot.ProcessInputs ();

			// manage all objects that use the "meshInfo" dictionary

			if (meshInfo != null && meshInfo.Count > 0)
			{
				// Entries to drop are gathered in removeList and removed after the loop, since a
				// Dictionary cannot be changed while it is being enumerated. The shared list is
				// cleared only when the first removal is found.
				bool firstDel = true;

				foreach(KeyValuePair<UIElement, MeshComponentInfo> kv in meshInfo)
				{
					bool removeGO = false;

					// A destroyed element compares equal to null under Unity's object equality, so
					// its entry is removed on this pass.
					if (kv.Key == null)
					{
						removeGO = true;
					}
					else if (kv.Value.inUse == false)
					{
						// The counter rises once per Update while the entry is unused. An entry
						// left at 0 by an Obtain call is removed on the sixth Update (6 > 5),
						// unless an Obtain call or CancelMeshComponentDestruction resets it first.
						if (++kv.Value.timeout > 5)
						{
							removeGO = true;
						}
					}

					if (removeGO == true)
					{
						if (firstDel == true)
						{
							removeList.Clear ();
							firstDel = false;
						}

						if (kv.Value.meshRenderer != null)
						{
							kv.Value.meshRenderer.sharedMaterial = null;
							DestroyImmediate (kv.Value.meshRenderer);
							kv.Value.meshRenderer = null;
						}

						if (kv.Value.meshFilter != null)
						{
							kv.Value.meshFilter.sharedMesh = null;
							DestroyImmediate (kv.Value.meshFilter);
							kv.Value.meshFilter = null;
						}

						removeList.Add (kv.Key);
					}
				}

				for (int i = 0; i < removeList.Count; ++i)
				{
					meshInfo.Remove (removeList[i]);
				}

				removeList.Clear ();
			}
		}

		private void OnDestroy()
		{
		}

		// METHODS.

		public static Size AspectCorrecUIReferenceSize()
		{
			return aspectCorrectUIReferenceSize;
		}

		public static void CancelMeshComponentDestruction(UIElement element)
		{
			// Marks an existing entry as in use again so Update does not remove it; an element
			// with no entry is ignored.
			if (meshInfo != null)
			{
				MeshComponentInfo info = null;
				if (meshInfo.TryGetValue(element, out info) == true)
				{
					info.inUse = true;
					info.timeout = 0;
				}
			}
		}

		public static MeshRenderer ObtainMeshRenderer(UIElement element, int batchingGroup = -1)
		{
			// Creates the components on first use, re-enables the renderer and records the
			// batching group.
			MeshComponentInfo info = GetMeshInfo(element);

			info.inUse = true;
			info.timeout = 0;
			info.batchingGroup = batchingGroup;

			return info.meshRenderer;
		}

		public static MeshFilter ObtainMeshFilter(UIElement element)
		{
			MeshComponentInfo info = GetMeshInfo(element);

			info.inUse = true;
			info.timeout = 0;

			return info.meshFilter;
		}

		public static void ReleaseMeshInfo(UIElement element, bool immediate)
		{
			if (meshInfo != null)
			{
				MeshComponentInfo info = null;
				if (meshInfo.TryGetValue(element, out info) == true)
				{
					info.inUse = false;

					// Without immediate, the components stay until Update's timeout removes them,
					// so a later Obtain call can reuse them. With immediate, the components and
					// the entry go now.
					if (immediate == true)
					{
						info.timeout = 9999;

						if (info.meshRenderer != null)
						{
							DestroyImmediate (info.meshRenderer);
							info.meshRenderer = null;
						}

						if (info.meshFilter != null)
						{
							DestroyImmediate (info.meshFilter);
							info.meshFilter = null;
						}

						meshInfo.Remove (element);
					}
				}
			}
		}
			
		public void RegisterAtlasAsset(UIAtlas _atlas, UIAtlas.UILOD _lod)
		{
			// Keyed by atlas name with ordinal comparison, so registering another atlas with the
			// same name replaces the earlier entry.
			registeredAtlasAssets[_atlas.name] = new UIAtlasRef() { atlas = _atlas, uiLod = _lod };
		}

		public void UnloadAllRegisteredAtlasAssets()
		{
			foreach (KeyValuePair<string, UIAtlasRef> kv in registeredAtlasAssets)
			{
				UIAtlasRef atlasRef = kv.Value;

				// unregister and unload the atlas texture
				atlasRef.uiLod.ForceUnloadMaterial (atlasRef.atlas.assetDeployType, false);
			}
		}

		public UIAtlas FindAltlasContainingSprite(string atlasSprite, out int index)
		{
			// Returns the first registered atlas whose GetSpriteIndex finds the sprite, together
			// with that index. Dictionary order is not defined, so a sprite held by several
			// atlases may resolve to any of them. With no match, index stays -1 and the method
			// returns null.
			index = -1;

			foreach (KeyValuePair<string, UIAtlasRef> kv in registeredAtlasAssets)
			{
				UIAtlasRef atlasRef = kv.Value;
				if (atlasRef != null)
				{
					UIAtlas atlas = atlasRef.atlas;
					if (atlas != null)
					{
						index = atlas.GetSpriteIndex (atlasSprite);
						if (index != -1)
						{
							return atlas;
						}
					}
				}
			}

			return null;
		}

		// PRIVATE AND PROTECTED.

		private class MeshComponentInfo
		{
			public bool inUse = false;
			/// <summary>
			/// Counts Updates spent unused.
			/// </summary>
			public int timeout = 0;
			public MeshFilter meshFilter = null;
			public MeshRenderer meshRenderer = null;
			/// <summary>
			/// Holds the value last passed to ObtainMeshRenderer.
			/// </summary>
			public int batchingGroup = -1;
		}

		private static MeshComponentInfo GetMeshInfo(UIElement element)
		{
			// The dictionary is created on first use, and a new entry takes its components from
			// Helper.GetOrAddComponent on the element.
			if (meshInfo == null)
			{
				meshInfo = new Dictionary<UIElement, MeshComponentInfo>();
			}

			MeshComponentInfo info = null;
			if (meshInfo.TryGetValue(element, out info) == false)
			{
				info = new MeshComponentInfo();
				if (info != null)
				{
					info.meshRenderer = Helper.GetOrAddComponent<MeshRenderer>(element);
					info.meshFilter = Helper.GetOrAddComponent<MeshFilter>(element);

					meshInfo.Add(element, info);
				}
			}
			if (info != null && info.meshRenderer != null)
			{
				info.meshRenderer.enabled = true;
			}

			return info;
		}

		/// <summary>
		/// Shared by every Update pass and cleared after each one.
		/// </summary>
		private static List<UIElement> removeList = new List<UIElement>(16);

		public class UIAtlasRef 
		{
			public UIAtlas atlas;
			public UIAtlas.UILOD uiLod;
		}
	}
}
