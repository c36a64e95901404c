using UnityEngine;
using ZALVATIA.PrefabLinkInternals;
using Component = UnityEngine.Component;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.SceneManagement;


namespace ZALVATIA
{
	[PrefabLink.NonSerialized]
	public sealed class PrefabLink : MonoBehaviour
	{
		private const int serializedVersionConst = 10;
		[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
		public sealed class NonSerializedAttribute : System.Attribute
		{
			public NonSerializedAttribute() : base() { }
			public static bool  DontSerialize(MemberInfo info)
			{
				return (info.GetCustomAttributes(typeof(PrefabLink.NonSerializedAttribute), false).Length > 0);
			}
		}
				
		private const uint prefabLinkHashSeed = (uint)0x561CCD1B;
		
		[SerializeField]
		private int prefabLinkVersion = 0;
		
		[SerializeField]
		private GameObject prefabLink = null;
	
		[SerializeField, HideInInspector]
		private string prefabLinkAssetGuid = null;

		[SerializeField]
		public GameObject prefabGameObjectContainer = null;
		
		// Prefab serialized data
		[SerializeField]
		public string[] stringPool;
		
		[SerializeField]
		public byte[] dataStream;
		
		[SerializeField]
		public PrefabComponentInfo[] prefabComponentInfo;
		
		[SerializeField]
		public ComponentFieldInfo[] componentFieldInfo;
		
		[SerializeField]
		public ComponentPropertyInfo[] componentPropertyInfo;
		
		[SerializeField]
		public ComponentPropertyModificationInfo[] componentPropertyModificationInfo;
		
		[SerializeField]
		public ComponentGameObjectInfo[] componentGameObjectInfo;
		
		[SerializeField]
		public PrefabGameObjectInfo[] prefabGameObjectInfo;
		
		[SerializeField]
		public UnityEngine.Object[] objectReferenceInfo;
			
		// string/assembly to meta
		private static Dictionary<int, string> globalStringPool = null;
		private static Dictionary<int, PrefabLinkAssemblyType> globalAssemblyTypePool = null;
		
		[System.NonSerialized]
		internal GameObject prefabInstance = null;

		[System.NonSerialized]
		internal PrefabRoot prefabRoot = null;
		
		[System.NonSerialized]
		public PrefabLink parentPrefabLink = null;
		
		[System.NonSerialized]
		public Dictionary<int, PrefabLink> prefabLinkDictionary = null;
		
		
		static Dictionary<int, FastInvokeFunc> fastInvokeFuncDictionary = new Dictionary<int, FastInvokeFunc>();
		
		
		internal struct FastInvokeFunc
		{
			internal System.Func<object, object[], object> func;
			internal Type valueType;
			
			internal FastInvokeFunc(System.Func<object, object[], object> fnc, Type vtype)
			{
				this.func = fnc;
				this.valueType = vtype;
			}
		}
		
		public PrefabLink()
		{
			if (globalStringPool == null)
				InitialiseGlobalStringPool();
		}
		
		public GameObject PrefabInstance
		{
			get
			{
				return prefabInstance;
			}
		}
		
		public GameObject GetPrefabInstance()
		{
			if (PrefabInstance)
				return PrefabInstance;

			CreatePrefab( null, false );
			
			return PrefabInstance;
		}

		public string PrefabLinkAssetGuid
		{
			get
			{
				return this.prefabLinkAssetGuid;
			}
		}
				
		public GameObject PrefabLinkObject
		{
			get
			{
				GameObject prefabSource = this.prefabLink;
#if UNITY_EDITOR
				if (prefabSource == null)
				{
					if (string.IsNullOrEmpty( this.prefabLinkAssetGuid ) == false)
					{
						
					}
				}
#endif
				return prefabSource;
			}
		}
		
		
		void InitialisePrefabLinkObject()
		{
			this.prefabLink = null;
			this.prefabLinkAssetGuid = null;
		}
		
		
		public void Awake()
		{
			if (!PrefabInstance)
			{
				CreatePrefab( null, false );
				ReleaseObjectReferences();
				
				// release prefab objects
				
				this.InitialisePrefabLinkObject();
			}
		}
		
		
		void OnDestroy()
		{
			if (this.prefabInstance)
			{
				Destroy( this.prefabInstance );
				this.prefabInstance = null;
			}
			
			if (this.prefabGameObjectContainer)
			{
				Destroy( this.prefabGameObjectContainer );
				this.prefabGameObjectContainer = null;
			}
			
			// release objects
			ReleaseObjectReferences();
			
			// release prefab objects
			
			this.InitialisePrefabLinkObject();
		}
		
		void ReleaseObjectReferences()
		{
			GameObject go = this.PrefabInstance;
			if (go)
			{
				PrefabRoot prefabRoot = go.GetComponent<PrefabRoot>();
				if (prefabRoot)
				{
					prefabRoot.ReleaseObjectReferences();
				}
			}
			
			this.prefabComponentInfo = null;
			this.componentFieldInfo = null;
			this.componentPropertyInfo = null;
			this.componentPropertyModificationInfo = null;
			this.componentGameObjectInfo = null;
			this.prefabGameObjectInfo = null;
			this.objectReferenceInfo = null;
			
			this.prefabLinkDictionary = null;
			
			this.prefabRoot = null;
			this.parentPrefabLink = null;
			
			this.stringPool = null;
			this.dataStream = null;
		}
		
		// call once
		internal void CreatePrefab(PrefabLink parentPrefabLink, bool IgnoreRepositionGOs)
		{
			if (this.prefabInstance)
				return;
				
			if (this.PrefabLinkObject != null)
				ProfilerHelper.BeginSample( "PrefabLink.CreatePrefab [" + this.PrefabLinkObject.name + "]", this.PrefabLinkObject );
			else
				ProfilerHelper.BeginSample( "PrefabLink.CreatePrefab ", this );
				
			GameObject prefabObject = this.PrefabLinkObject;
			if (prefabObject)
			{
				this.prefabInstance = Helper.InstantiateDisabled( prefabObject, null );
				GameObject obj = this.prefabInstance;
				if (obj)
				{
					this.parentPrefabLink = parentPrefabLink;
					obj.name = prefabObject.name;
					
					Helper.SetParentLocal( obj, this.transform );
				
					CacheParentPrefabRoot();

					PrefabLink[] prefabLinks = obj.GetComponentsInChildren<PrefabLink>(true);
					foreach (PrefabLink prefabLink in prefabLinks)
						prefabLink.CreatePrefab( this, IgnoreRepositionGOs );

					BuildPrefabLinkDictionary();
					
					ApplyModifications();
					
					obj.SetActive(prefabObject.activeSelf);

					if (IgnoreRepositionGOs == false)
						RepositionGameObjects( obj );
				}
				else
				{
					InitialisePrefabLinkObject();
				}
			}
			
			ProfilerHelper.EndSample();
		}
		
		void CacheParentPrefabRoot()
		{
			if (!prefabRoot)
			{
				PrefabRoot prefabRoot = null;
				for (Transform parent = this.transform; parent; parent = parent.parent)
				{
					prefabRoot = parent.GetComponent<PrefabRoot>();
					if (prefabRoot)
						break;
				}
				
				this.prefabRoot = prefabRoot;
			}
		}
		
		void BuildPrefabLinkDictionary()
		{
			ProfilerHelper.BeginSample( "PrefabLink.BuildPrefabLinkDictionary", this.prefabInstance );
			PrefabLink[] prefabLinks = this.PrefabInstance.GetComponentsInChildren<PrefabLink>(true);
			
			prefabLinkDictionary = new Dictionary<int, PrefabLink>(1 + prefabLinks.Length);
	
			int prefabLinkHash = BuildPrefabLinkHash( this, this );
			if (prefabLinkHash != 0)
			{
				prefabLinkDictionary.Add( prefabLinkHash, this );
			}
			
			foreach (var prefabLink in prefabLinks)
			{
				prefabLinkHash = BuildPrefabLinkHash( prefabLink, this );
				if (prefabLinkHash != 0)
				{
					prefabLinkDictionary[prefabLinkHash] = prefabLink; // if overwriting, it's because multiple Prefab links occupy the same 'one game object with multiple components'
				}
			}
			ProfilerHelper.EndSample();
		}
		
		
		
		public int BuildPrefabLinkHash(PrefabLink prefabLinkChild, PrefabLink thisPrefabLink)
		{
			if (prefabLinkVersion < serializedVersionConst)
				return BuildPrefabLinkHash_Deprecated(prefabLinkChild, thisPrefabLink);

			if (prefabLinkChild.PrefabInstance == null)
				return 0;


				
			uint hash = prefabLinkHashSeed;
			int hashLength = 0;
			
			while (prefabLinkChild != thisPrefabLink)
			{
				var prefabRoot = prefabLinkChild.prefabRoot;
				if (prefabRoot != null)
				{
					Helper.MM3AddHash((uint)prefabRoot.FindFileID( prefabLinkChild ), ref hash);
					Helper.MM3AddHash((uint)prefabRoot.PrefabGuid, ref hash);
					hashLength += 8;
				}
				
				PrefabLink parentPrefabLink = prefabLinkChild.parentPrefabLink;
				if (parentPrefabLink == null)
				{
					var thisTransform = thisPrefabLink.transform;
					Transform childTR = prefabLinkChild.transform;
					Transform parentTR = childTR.parent;
					
					while (childTR != thisTransform)
					{
						PrefabLink[] prefabLinks = parentTR.GetComponents<PrefabLink>();
						PrefabLink tempPrefabLink = Array.Find (prefabLinks, delegate(PrefabLink x) { return x.prefabInstance && x.prefabInstance.transform == childTR; });
						if (tempPrefabLink)
						{
							if (tempPrefabLink == thisPrefabLink)
								break;
							
							prefabRoot = tempPrefabLink.prefabRoot;
							if (prefabRoot != null)
							{
								Helper.MM3AddHash((uint)prefabRoot.FindFileID( tempPrefabLink ), ref hash);
								Helper.MM3AddHash((uint)prefabRoot.PrefabGuid, ref hash);
								hashLength += 8;
							}
						}
						
						childTR = parentTR;
						parentTR = parentTR.parent;
					}
					break;
				}
				
				prefabLinkChild = parentPrefabLink;
			}
			
			hash = Helper.MM3Finalization(hash, hashLength);
			
			return (int)hash;
		}
		
		
		
		public int BuildPrefabLinkHash_Deprecated(PrefabLink prefabLinkChild, PrefabLink thisPrefabLink)
		{
			if (prefabLinkChild.PrefabInstance == null)
				return 0;


				
			uint hash = prefabLinkHashSeed;
			int hashLength = 0;
			
			if (prefabLinkChild != thisPrefabLink || prefabLinkVersion <= 5)
			{
				while (true)
				{
					var prefabRoot = prefabLinkChild.prefabRoot;
					if (prefabRoot)
					{
						Helper.MM3AddHash((uint)prefabRoot.FindFileID( prefabLinkChild ), ref hash);
						Helper.MM3AddHash((uint)prefabRoot.PrefabGuid, ref hash);
						hashLength += 8;
					}
					
					if (prefabLinkChild == thisPrefabLink)
						break;
						
					PrefabLink parentPrefabLink = prefabLinkChild.parentPrefabLink;
					if (parentPrefabLink == null)
					{
						
						var thisTransform = thisPrefabLink.transform;
						Transform childTR = prefabLinkChild.transform;
						Transform parentTR = childTR.parent;
						

						while (childTR != thisTransform)
						{
							PrefabLink[] prefabLinks = parentTR.GetComponents<PrefabLink>();
							PrefabLink tempPrefabLink = Array.Find (prefabLinks, delegate(PrefabLink x) { return x.prefabInstance && x.prefabInstance.transform == childTR; });
							if (tempPrefabLink)
							{
								prefabRoot = tempPrefabLink.prefabRoot;
								if (prefabRoot)
								{
									Helper.MM3AddHash((uint)prefabRoot.FindFileID( tempPrefabLink ), ref hash);
									Helper.MM3AddHash((uint)prefabRoot.PrefabGuid, ref hash);
									hashLength += 8;
								}
							}
							
							childTR = parentTR;
							parentTR = parentTR.parent;
						}
						break;
					}
					
					prefabLinkChild = parentPrefabLink;
				}
			}
			
			hash = Helper.MM3Finalization(hash, hashLength);
			
			return (int)hash;
		}
		
		
		string SplitPropertyPath(string propertyPath, int propertyPathLength, ref int startIndex, ref int splitIndex)
		{
			splitIndex = propertyPath.IndexOf('.', startIndex);
			
			if (startIndex <= 0 && splitIndex < 0)
			{
				splitIndex = propertyPathLength;
				startIndex = splitIndex + 1;
				return propertyPath;
			}
			
			if (splitIndex < 0)
				splitIndex = propertyPathLength;
			
			string propertyName = propertyPath.Substring(startIndex, splitIndex - startIndex);
			startIndex = splitIndex + 1;
			return propertyName;
		}
		
		
		Transform GetPrefabModelTransform(int prefabLinkHash, int prefabGuid, Dictionary<long, Transform> transformDictionary)
		{
			Transform tr = null;
			
			if (prefabLinkDictionary != null)
			{
				PrefabLink prefabLink = null;
				prefabLinkDictionary.TryGetValue(prefabLinkHash, out prefabLink);
				if (prefabLink && prefabLink.PrefabInstance)
				{
					
					long combinedFileID = (long)prefabLinkHash;
					combinedFileID <<= 32;
					
					long hash = combinedFileID + prefabGuid;
					if (transformDictionary.TryGetValue(hash, out tr) == false)
					{
						Transform[] transforms = prefabLink.PrefabInstance.GetComponentsInChildren<Transform>(true);
						
						for (int i = 0, size = transforms.Length; i < size; i++)
						{
							Transform foundTR = transforms[i];
							
							int foundTRHash = foundTR.name.GetHashCodeMonoMethod();
							if (foundTRHash == prefabGuid)
								tr = foundTR;
							
							// add regardless (even if match found), in case there are components attached to
							// the same gameobject as the transform that reference it ( as the serializer does ).
							hash = combinedFileID + foundTRHash;
							transformDictionary[hash] = foundTR;
						}
					}
				}
			}
			return tr;
		}	
		
		
		
		
		public GameObject GetGameObjectFromPrefabInfo(PrefabReferenceInfo prefabReferenceInfo, Dictionary<long, Transform> transformDictionary)
		{
			Component component = GetComponentFromPrefabInfo(prefabReferenceInfo, transformDictionary);
			if (component)
			{
				return component.gameObject;
			}
			return null;
		}
		
		
		
		public Component GetComponentFromPrefabInfo(PrefabReferenceInfo prefabReferenceInfo, Dictionary<long, Transform> transformDictionary)
		{
			Component component = null;
			
			var prefabLinkHash = prefabReferenceInfo.prefabLinkHash;
			var prefabGuid = prefabReferenceInfo.prefabGuid;
			
			var fileID = prefabReferenceInfo.fileID;
			if (fileID != 0)
			{
				PrefabLink prefabLink = null;
				prefabLinkDictionary.TryGetValue(prefabLinkHash, out prefabLink);
				PrefabRoot prefabRoot = prefabLink && prefabLink.PrefabInstance ? prefabLink.PrefabInstance.GetComponent<PrefabRoot>() : null;
				if (prefabRoot)
				{
					component = prefabRoot.FindComponent( fileID );
				}
			}
			else
			{
				component = GetPrefabModelTransform( prefabLinkHash, prefabGuid, transformDictionary );
			}
			
			return component;
		}
		
		
		public Component GetComponentFromPrefabInfo(PrefabComponentInfo prefabComponentInfo, Dictionary<long, Transform> transformDictionary)
		{
			Component component = prefabComponentInfo.component;
			if (component == null)
			{
				var prefabLinkHash = prefabComponentInfo.prefabLinkHash;
				var prefabGuid = prefabComponentInfo.prefabGuid;
				
				var fileID = prefabComponentInfo.fileID;
				if (fileID != 0)
				{
					PrefabLink prefabLink = null;
					prefabLinkDictionary.TryGetValue(prefabLinkHash, out prefabLink);
					PrefabRoot prefabRoot = prefabLink && prefabLink.PrefabInstance ? prefabLink.PrefabInstance.GetComponent<PrefabRoot>() : null;
					if (prefabRoot)
					{
						if (prefabComponentInfo.create)
						{
							Component foundComponent = prefabRoot.FindComponent( fileID );
							if (foundComponent)
							{
								var prefabLinkAssemblyType = GetAssemblyType( prefabComponentInfo.typeReference );
								if (prefabLinkAssemblyType != null)
								{
									Type componentType = prefabLinkAssemblyType.assemblyType;
									component = foundComponent.gameObject.AddComponent( componentType );
								}
							}
						}
						else
						{
							component = prefabRoot.FindComponent( prefabComponentInfo.fileID );
						}
					}
				}
				else
				{
					Transform tr = GetPrefabModelTransform( prefabLinkHash, prefabGuid, transformDictionary );
					if (tr)
					{
						var prefabLinkAssemblyType = GetAssemblyType( prefabComponentInfo.typeReference );
						if (prefabLinkAssemblyType != null)
						{
							Type componentType = prefabLinkAssemblyType.assemblyType;

							if (prefabComponentInfo.create)
								component = tr.gameObject.AddComponent( componentType );
							else
								component = tr.gameObject.GetComponent( componentType );
						}
					}
				}
				
				if (component)
				{
					var prefabLinkAssemblyType = GetAssemblyType( prefabComponentInfo.typeReference );
					if (prefabLinkAssemblyType != null)
					{
						Type componentType = prefabLinkAssemblyType.assemblyType;
						if (component.GetType() != componentType)
						{
							DebugLog.Error( "PrefabLink '" + this.name + "' is trying to reference a Component that no longer matches the serialized prefab data.\n Prefablink component type: '" + componentType + "' : Prefab component type: '" + component.GetType() + "'." );
							component = null;
						}
					}
				}
					
				prefabComponentInfo.component = component;
			}
			
			return component;
		}
		
		
		
		void RepositionGameObjects(GameObject instance)
		{
			Dictionary<long, Transform> transformDictionary = new Dictionary<long, Transform>();
			
			for (int i = this.prefabGameObjectInfo.Length-1; i >= 0; --i)
			{
				var prefabGameObjectInfo = this.prefabGameObjectInfo[i];
				if (prefabGameObjectInfo.gameObject == null)
				{
					if (prefabGameObjectInfo.activeGameObject)
					{
						Destroy( prefabGameObjectInfo.activeGameObject );
						prefabGameObjectInfo.activeGameObject = null;
					}
					
					ArrayHelper.RemoveAt( ref this.prefabGameObjectInfo, i );
					continue;
				}
					
				Transform parentTransform = null;
				
				var prefabLinkHash = prefabGameObjectInfo.prefabLinkHash;
				var prefabGuid = prefabGameObjectInfo.prefabGuid;
				
				var fileID = prefabGameObjectInfo.fileID;
				if (fileID != 0)
				{
					PrefabLink prefabLink = null;
					prefabLinkDictionary.TryGetValue(prefabLinkHash, out prefabLink);
					PrefabRoot prefabRoot = prefabLink && prefabLink.PrefabInstance ? prefabLink.PrefabInstance.GetComponent<PrefabRoot>() : null;
					if (prefabRoot)
					{
						Component component = prefabRoot.FindComponent( fileID );
						
						if (component)
						{
							parentTransform = component.transform;
						}
					}
				}
				else
				{
					parentTransform = GetPrefabModelTransform( prefabLinkHash, prefabGuid, transformDictionary );
				}

				if (parentTransform != null)
				{
					if (!prefabGameObjectInfo.activeGameObject)
					{
						prefabGameObjectInfo.activeGameObject = Instantiate(prefabGameObjectInfo.gameObject) as GameObject;
						prefabGameObjectInfo.activeGameObject.name = prefabGameObjectInfo.gameObject.name;
					}
					
					prefabGameObjectInfo.activeGameObject.transform.SetParent(parentTransform, false);
					prefabGameObjectInfo.activeGameObject.transform.localPosition = prefabGameObjectInfo.gameObject.transform.localPosition;
					prefabGameObjectInfo.activeGameObject.transform.localRotation = prefabGameObjectInfo.gameObject.transform.localRotation;
					prefabGameObjectInfo.activeGameObject.transform.localScale = prefabGameObjectInfo.gameObject.transform.localScale;
				}
			}
		}
		
		
		
		void ApplyModifications()
		{
			
			ProfilerHelper.BeginSample("PrefabLink.ApplyModifications", this.prefabInstance );
			
			// Init components at start. Needed for the possibility that a
			// class declares a dependency on another class, that would in
			// reality be initialized after it. Example: RequiredComponent
			
			for (int i = 0, size = prefabComponentInfo.Length; i < size; i++)
			{
				prefabComponentInfo[i].component = null;
			}
			
			Dictionary<long, Transform> transformDictionary = new Dictionary<long, Transform>();
			
			var cultureInfo = Thread.CurrentThread.CurrentCulture;
			
			// component gameobject modifications ---->
			const ComponentGameObjectFlags componentGameObjectFlags = ComponentGameObjectFlags.hasActiveEnabled | ComponentGameObjectFlags.hasActiveDisabled | ComponentGameObjectFlags.hasLayer | ComponentGameObjectFlags.hasTag;
			for (int i = 0, size = componentGameObjectInfo.Length; i < size; i++)
			{
				ComponentGameObjectInfo gameObjectInfo = componentGameObjectInfo[i];
				
				var flags = gameObjectInfo.componentGameObjectFlags;
				
				// if flags are 0 its because the gameobject was destroyed in the editor, so will therefore not be instantiated.
				if ((flags & componentGameObjectFlags) == 0)
					continue;
				
				GameObject gameObject = GetGameObjectFromPrefabInfo( gameObjectInfo, transformDictionary );
				if (gameObject)
				{
					if ((flags & ComponentGameObjectFlags.hasTag) == ComponentGameObjectFlags.hasTag)
						gameObject.tag = GetStringFromStringPool( gameObjectInfo.tagStringReference );
					
					if ((flags & ComponentGameObjectFlags.hasLayer) == ComponentGameObjectFlags.hasLayer)
						Helper.SetLayer( gameObject, gameObjectInfo.layer, false );
						
					if ((flags & ComponentGameObjectFlags.hasActiveEnabled) == ComponentGameObjectFlags.hasActiveEnabled)
						gameObject.SetActive( true );
					else if ((flags & ComponentGameObjectFlags.hasActiveDisabled) == ComponentGameObjectFlags.hasActiveDisabled)
						gameObject.SetActive( false );
				}
			}
			// <---- component gameobject modifications
			
	
			var bindingFlags = (prefabLinkVersion <= 8 ? BindingFlags.IgnoreCase : BindingFlags.Default);
			
			// modifications ---->
			int componentFieldIndex = 0;
			int propertyModificationIndex = 0;

			for (int componentHashIndex = 0, componentCount = prefabComponentInfo.Length; componentHashIndex < componentCount; componentHashIndex++)
			{
				PrefabComponentInfo componentInfo = prefabComponentInfo[componentHashIndex];
				
				Component component = GetComponentFromPrefabInfo(componentInfo, transformDictionary);
				if (component == null)
				{
					for ( ; componentFieldIndex < componentFieldInfo.Length && componentFieldInfo[componentFieldIndex].componentIndex == componentHashIndex; componentFieldIndex++)
					{
						continue;
					}
					
					for ( ; propertyModificationIndex < componentPropertyInfo.Length && componentPropertyInfo[propertyModificationIndex].componentIndex == componentHashIndex; propertyModificationIndex++)
					{
						continue;
					}
					continue;
				}
				
				for ( ; componentFieldIndex < componentFieldInfo.Length; componentFieldIndex++)
				{
					var fieldInfo = componentFieldInfo[componentFieldIndex];
					if (fieldInfo.componentIndex != componentHashIndex)
						break;
					
					string propertyPath = GetStringFromStringPool(fieldInfo.propertyPathReference);
					
					int startIndex = 0;
					int splitIndex = 0;
					int pathLength = propertyPath.Length;
					
					object currentInstance = component;
					
					Type type = GetAssemblyType(componentInfo.typeReference).assemblyType;
						
					try
					{
						while (startIndex < pathLength)
						{
							string propertyName = SplitPropertyPath(propertyPath, pathLength, ref startIndex, ref splitIndex);
							
							FieldInfo nestedFieldInfo = type.GetField(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
							if (nestedFieldInfo == null)
								break;
							
							type = nestedFieldInfo.FieldType;
							
							if (splitIndex == pathLength)
							{
								object value = this.ConvertToValueObject(type, fieldInfo.valueData, cultureInfo);
								if (value != null)
									nestedFieldInfo.SetValue(currentInstance, value);
								break;
							}
							
							currentInstance = nestedFieldInfo.GetValue(currentInstance);
						}
					}
					catch (System.Exception e)
					{
						DebugLog.Error( "PrefabLink Exception: Prefab: " + this.name + " / " + this.prefabLink.name + " : Property: " + propertyPath + "\n" + e.ToString() );
						continue;
					}
				} // End Field modifications
				
				
				for ( ; propertyModificationIndex < componentPropertyInfo.Length; propertyModificationIndex++)
				{
					var modificationInfo = componentPropertyInfo[propertyModificationIndex];
					if (modificationInfo.componentIndex != componentHashIndex)
						break;
					
					object currentInstance = component;
					
					Type type = currentInstance.GetType();
					
					int fastInvokeHash = modificationInfo.propertyPathReference ^ type.GetHashCode();
					FastInvokeFunc fastInvokerFunc;
					if (fastInvokeFuncDictionary.TryGetValue( fastInvokeHash, out fastInvokerFunc))
					{
						object value = this.ConvertToValueObject(fastInvokerFunc.valueType, modificationInfo.valueData, cultureInfo);
						if (value != null)
						{
							fastInvokerFunc.func(currentInstance, new object[]{value});
							continue;
						}
					}
					
					PropertyInfo parentPropertyInfo = null;
					object parentInstance = null;
					FieldInfo parentFieldInfo = null;
					object parentArray = null;
					System.Collections.IList parentList = null;
					int parentListIndex = -1;
					
					string propertyPath = GetStringFromStringPool(modificationInfo.propertyPathReference);
					
					int startIndex = 0;
					int splitIndex = 0;
					int pathLength = propertyPath.Length;
					
					while (startIndex < pathLength)
					{
						string propertyName = SplitPropertyPath(propertyPath, pathLength, ref startIndex, ref splitIndex);

						try
						{
							int arrayIndex = -1;
							
							char lastChar = propertyName[propertyName.Length-1];
							if (lastChar == '$')
							{
								arrayIndex = -2;
								propertyName = propertyName.Substring(0, propertyName.Length - 1);
							}
							else
							if (propertyName[propertyName.Length-1] == ']')
							{
								int startArrayIndex = propertyName.IndexOf("[");
								arrayIndex = System.Convert.ToInt32(propertyName.Substring(startArrayIndex+1, propertyName.Length - startArrayIndex - 2));
								propertyName = propertyName.Substring(0, startArrayIndex);
							}
							
							PropertyInfo nestedPropertyInfo = type.GetProperty(propertyName, bindingFlags | BindingFlags.Instance | BindingFlags.Public);
							if (nestedPropertyInfo != null && nestedPropertyInfo.CanWrite)
							{
								type = nestedPropertyInfo.PropertyType;
	
								parentPropertyInfo = nestedPropertyInfo;
								parentInstance = currentInstance;
								
								if (splitIndex == pathLength)
								{
									object value = ConvertToValueObject(type, modificationInfo.valueData, cultureInfo);
									var setFunc = nestedPropertyInfo.GetSetMethod(false);
UnityEngine.Debug.Log ("Property:" + nestedPropertyInfo.Name);
									var setFunc2 = DelegateSupport.FastInvokeFunc(setFunc);
									if (setFunc2 != null)
									{
										if (currentInstance == component)
										{
											fastInvokeFuncDictionary[fastInvokeHash] = new FastInvokeFunc(setFunc2, type);
										}
										
										setFunc2(currentInstance, new object[]{value});
									}
									else
									{
										setFunc.Invoke(currentInstance, new object[]{value});
									}
									break;
								}
	
								currentInstance = nestedPropertyInfo.GetValue(currentInstance, null);
								parentList = null;
							}
							else
							{
								var nestedFieldInfo = type.GetField(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | bindingFlags);
								if (nestedFieldInfo != null)
								{
									type = nestedFieldInfo.FieldType;
									
									if (splitIndex == pathLength)
									{
										if (arrayIndex != -1)
										{
											object fieldTypeInstance = nestedFieldInfo.GetValue(currentInstance);
											if (fieldTypeInstance is Array)
											{
												var array = (Array)fieldTypeInstance;
												if (arrayIndex == -2)
												{
													
													object value = ConvertToValueObject(typeof(Int32), modificationInfo.valueData, cultureInfo);
													if (value != null)
													{
														int newArraySize = (int)value;
														
														Type elementType = array.GetType().GetElementType();
														Array newArray = Array.CreateInstance(elementType, newArraySize);
														Array.Copy(array, newArray, Math.Min(array.Length, newArray.Length));
														
														if (elementType._BaseType() != typeof(UnityEngine.Object))
														{
															var elementTypeConstructor = elementType.GetConstructor(new Type[0] {});
															if (elementTypeConstructor != null)
															{
																for (int i = array.Length, size = newArray.Length; i < size; i++)
																{
																	newArray.SetValue(elementTypeConstructor.Invoke(new object[0] {}), i);
																}
															}
														}
														
														nestedFieldInfo.SetValue(currentInstance, newArray);
													}
												}
												else
												{
													Type elementType = array.GetType().GetElementType();
													object value = ConvertToValueObject(elementType, modificationInfo.valueData, cultureInfo);
													if (value != null)
													{
														if (arrayIndex < array.Length)
														{
															array.SetValue(value, arrayIndex);
														}
													}
												}
											}
											else
											if (fieldTypeInstance.GetType().IsGenericType &&
											    fieldTypeInstance.GetType().GetGenericTypeDefinition() == typeof(List<>))
											{
												var countProperty = type.GetProperty("Count");
												int currentCount = (int)countProperty.GetValue(fieldTypeInstance,new object[0]);
												
												Type listElementType = type.GetGenericArguments()[0];
												
												if (arrayIndex == -2)
												{
													object value = ConvertToValueObject(typeof(Int32), modificationInfo.valueData, cultureInfo);
													if (value != null)
													{
														int newCount = (int)value;
														if (newCount > currentCount)
														{
															var addMethod = type.GetMethod("Add");
															
															if (listElementType._BaseType() != typeof(UnityEngine.Object))
															{
																var elementTypeConstructor = listElementType.GetConstructor(new Type[0] {});
																if (elementTypeConstructor != null)
																{
																	for (int i = currentCount, size = newCount; i < size; i++)
																	{
																		addMethod.FastInvoke(fieldTypeInstance, new object[1] { elementTypeConstructor.Invoke(new object[0]{})});
																	}
																}
																else
																{
																	for (int i = currentCount, size = newCount; i < size; i++)
																	{
																		addMethod.FastInvoke(fieldTypeInstance, new object[1] { Activator.CreateInstance(listElementType)});
																	}
																}
															}
															else
															{
																for (int i = currentCount, size = newCount; i < size; i++)
																{
																	addMethod.FastInvoke(fieldTypeInstance, new object[1] { null });
																}
															}
														}
														else
														if (newCount < currentCount)
														{
															var removeMethod = type.GetMethod("RemoveRange");
															removeMethod.FastInvoke(fieldTypeInstance, new object[2] { newCount, currentCount - newCount});
														}
													}
												}
												else
												if (arrayIndex < currentCount)
												{
													object value = ConvertToValueObject(listElementType, modificationInfo.valueData, cultureInfo);
													if (value != null)
													{
														var indexProperty = type.GetProperty("Item");
														indexProperty.SetValue(fieldTypeInstance, value, new object[1] { arrayIndex });
													}
												}
											}
										}
										else
										{
											object value = ConvertToValueObject(type, modificationInfo.valueData, cultureInfo);
											if (value != null)
											{
												nestedFieldInfo.SetValue(currentInstance, value);
											
												if (parentList != null)
													parentList[parentListIndex] = currentInstance;
												
												if (parentPropertyInfo != null && parentInstance != null)
												{
													parentPropertyInfo.GetSetMethod().FastInvoke( parentInstance, new object[] { currentInstance } );
												}
												else
												if (parentFieldInfo != null && parentArray != null)
												{
													parentFieldInfo.SetValue( parentArray, currentInstance );
												}
											}
										}
										
										break;
									}
									else
									{
										
										if (arrayIndex >= 0)
										{
											currentInstance = nestedFieldInfo.GetValue(currentInstance);
											parentList = currentInstance as System.Collections.IList;
											parentListIndex = arrayIndex;
											var collection = currentInstance as System.Collections.IEnumerable;
											var enumerator = collection.GetEnumerator();
											while (arrayIndex-- >= 0)
												enumerator.MoveNext();
											
											if (enumerator.Current == null)
											{
												Type elementType = currentInstance.GetType().GetElementType();
												var elementTypeConstructor = elementType.GetConstructor(new Type[0] {});
												if (elementTypeConstructor != null)
												{
													currentInstance = elementTypeConstructor.Invoke(new object[0] {});
													if (parentList != null)
														parentList[parentListIndex] = currentInstance;
												}
											}
											else
												currentInstance = enumerator.Current; // list may store null (in the case of different sized lists on subsequent additions/deletion); in which case use default constructor on next iteration (if it can)
												
											type = currentInstance.GetType();
											
											parentFieldInfo = null;
											parentArray = null; 
										}
										else
										{
											parentFieldInfo = nestedFieldInfo;
											parentArray = currentInstance;
											parentList = null;
											
											currentInstance = nestedFieldInfo.GetValue(currentInstance);
										}
									}
								}
							}
						}
						catch (System.Exception e)
						{
							DebugLog.Error( "PrefabLink Exception: Prefab: " + this.name + " / " + this.prefabLink.name + " : Property: " + propertyPath + "\n" + e.ToString() );
							break;
						}
					}
				}
			}
			ProfilerHelper.EndSample();
		}
		
		
		
		public bool ContainsGameObject(GameObject go)
		{
			return (Array.FindIndex( prefabGameObjectInfo, delegate(PrefabGameObjectInfo x) { return x.activeGameObject == go; }) >= 0);
		}
		
		
		internal PrefabLinkAssemblyType GetAssemblyType(int reference)
		{
			PrefabLinkAssemblyType result = null;
			if (globalAssemblyTypePool.TryGetValue(reference, out result) == false)
			{
				string assemblyHash = this.GetStringFromStringPool(reference);
				if (assemblyHash != null)
				{
					result = new PrefabLinkAssemblyType();
					result.assemblyString = assemblyHash;
					result.assemblyType = System.Type.GetType(assemblyHash);
					globalAssemblyTypePool.Add(reference, result);
				}
			}
			return result;
		}
		
		public string GetStringFromStringPool(int reference)
		{
			string result = null;
			if (globalStringPool.TryGetValue(reference, out result) == false)
			{
				result = AddSerializedStringsToGlobalStringPool(reference);
			}
			return result;
		}
		
		string AddSerializedStringsToGlobalStringPool(int reference)
		{
			string result = null;
			if (this.stringPool != null)
			{
				for (int i = 0, size = this.stringPool.Length; i < size; i++)
				{
					string str = this.stringPool[i];
					int hash = str.GetHashCodeMonoMethod();
					
					if (hash == reference)
						result = str;
					
					string temp = null;
					if (globalStringPool.TryGetValue( hash, out temp ))
					{
						this.stringPool[i] = temp;
					}
					else
					{
						globalStringPool[hash] = str;
					}
				}
			}
			return result;
		}
		
		void InitialiseAddStringsToGlobalStringPool(string[] stringToPools)
		{
			if (stringToPools == null)
				return;
				
			foreach (var val in stringToPools)
			{
				int hash = val.GetHashCodeMonoMethod();
				globalStringPool.Add( hash, val );
			}
		}
		
		void InitialiseGlobalStringPool()
		{
			if (globalAssemblyTypePool == null)
				globalAssemblyTypePool = new Dictionary<int, PrefabLinkAssemblyType>();
			
			if (globalStringPool == null || globalStringPool.Count == 0)
			{
				// Mono deprecates the StringToHash class method
				globalStringPool = new Dictionary<int, string>();
				
				InitialiseAddStringsToGlobalStringPool( PrefabLinkGlobals.PrefabLinkGlobalAssemblies );
				
				InitialiseAddStringsToGlobalStringPool( PrefabLinkGlobals.PrefabLinkGlobalStrings );
				
				
				
				foreach (string str in PrefabLinkGlobals.PrefabLinkGlobalStrings_Legacy)
				{
					globalStringPool[str.GetHashCodeMonoMethod()] = str;
				}
				
				
				
				InitialiseAddStringsToGlobalStringPool( ProjectGlobals.PrefabLinkGlobalStrings );
			}
		}
		
		public object ConvertToValueObject(System.Type valueType, int propertyValue, System.Globalization.CultureInfo cultureInfo)
		{
			if (valueType == typeof(System.Single))
			{
				// kludge to convert to float from int. It's the serializers way of trying to reduce serialization data size.
				byte[] tempArray = BitConverter.GetBytes(propertyValue);
				float val = BitConverter.ToSingle( tempArray, 0 );
				return val;
			}
			else
			if (valueType == typeof(System.Int32))
			{
				return propertyValue;
			}
			else
			if (valueType == typeof(System.Boolean))
			{
				return ((propertyValue != 0) ? true : false);
			}
			else
			if (valueType == typeof(System.String))
			{
				Int16 strLen = BitConverter.ToInt16(this.dataStream, propertyValue);
				string val = strLen > 0 ? System.Text.Encoding.UTF8.GetString(this.dataStream, propertyValue + 2, strLen) : string.Empty;
				return val;
			}
			else
			if (valueType == typeof(UnityEngine.Vector2))
			{
				var x = BitConverter.ToSingle(this.dataStream, propertyValue);
				var y = BitConverter.ToSingle(this.dataStream, propertyValue + 4);
				return new UnityEngine.Vector2( x, y );
			}
			else
			if (valueType == typeof(UnityEngine.Vector3))
			{
				var x = BitConverter.ToSingle(this.dataStream, propertyValue);
				var y = BitConverter.ToSingle(this.dataStream, propertyValue + 4);
				var z = BitConverter.ToSingle(this.dataStream, propertyValue + 8);
				return new UnityEngine.Vector3( x, y, z );
			}
			else
			if (valueType == typeof(UnityEngine.Vector4))
			{
				var x = BitConverter.ToSingle(this.dataStream, propertyValue);
				var y = BitConverter.ToSingle(this.dataStream, propertyValue + 4);
				var z = BitConverter.ToSingle(this.dataStream, propertyValue + 8);
				var w = BitConverter.ToSingle(this.dataStream, propertyValue + 12);
				return new UnityEngine.Vector4( x, y, z, w );
			}
			else
			if (valueType == typeof(UnityEngine.Quaternion))
			{
				var x = BitConverter.ToSingle(this.dataStream, propertyValue);
				var y = BitConverter.ToSingle(this.dataStream, propertyValue + 4);
				var z = BitConverter.ToSingle(this.dataStream, propertyValue + 8);
				var w = BitConverter.ToSingle(this.dataStream, propertyValue + 12);
				return new UnityEngine.Quaternion( x, y, z, w );
			}
			else
			if (valueType == typeof(UnityEngine.PhysicMaterial))
			{
				// we can't know what's been serialized - don't assume it can be assigned to anything. Invalid values e.g. int, will cause exceptions
				return null;
			}
			else
			if (valueType.IsSubclassOf(typeof(System.Enum)))
			{
				Int16 enumLength = BitConverter.ToInt16(this.dataStream, propertyValue);
				string enumString = enumLength > 0 ? System.Text.Encoding.UTF8.GetString(this.dataStream, propertyValue + 2, enumLength) : string.Empty;
				object val = System.Enum.Parse(valueType, enumString);
				return val;
			}
			else
			if (valueType._IsClass() && valueType.IsSubclassOf(typeof(UnityEngine.Object)))
			{
				if (propertyValue >= 0)
				{
					UnityEngine.Object gameObj = this.objectReferenceInfo[propertyValue];
					if (gameObj && gameObj.GetInstanceID() != 0)
						return gameObj;
				}

				return null;
			}
			else
			if (valueType.IsArray)
			{
				return null;
			}
			else
			{
				return System.Convert.ChangeType( propertyValue, valueType, cultureInfo );
			}
		}
		
	}
} // namespace EPS
