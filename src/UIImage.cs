using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Collections.Generic;
using ZALVATIA;

/// <summary>
/// This class creates the mesh representation of the image that will
/// appear in our 2d layer. An image can be set by atlas sprite or material.
/// </summary>
public sealed class UIImage : UIElement, IAtlas
{
	/// <summary>
	/// The ImageType enum defines whether the image mesh appears based
	/// upon a UIAtlasSprite or a given sprite material.
	/// </summary>
	public enum ImageType : int
	{
		Atlas = 0, 
		Material = 1, 
		Sprite = 2
	}

	#region Serialized Fields
	// This defines the image type that is to be used, ie atlas or image material
    [SerializeField]
	protected ImageType type = ImageType.Atlas;

	// This is the atlas that the image uses
	[SerializeField]
	protected UIAtlas atlas = null;

	/// <summary>
    /// An image material.
    /// </summary>
    [SerializeField]
	protected Material imageMaterial = null;

	/// <summary>
    /// The atlas sprite.
    /// </summary>
    [SerializeField]
	protected string atlasSprite = string.Empty;

    /// <summary>
    /// The stretch influence on the image size.
    /// </summary>
    [SerializeField]
    protected UIContent.Stretch stretch = UIContent.Stretch.Uniform;

    /// <summary>
    /// The direction to stretch the image.
    /// </summary>
    [SerializeField]
    protected UIContent.StretchDirection stretchDirection = UIContent.StretchDirection.Both;

    /// <summary>
    /// The image color. This colour is blended with any vertex colouring.
    /// </summary>
    [SerializeField]
    protected Color tintColour = Color.white;
    
    /// <summary>
    /// Any vertex colour that should be applied to the image.
    /// </summary>
    [SerializeField]
    protected Color vertexColour = Color.white;

    /// <summary>
    /// The fill type.
    /// </summary>
    [SerializeField]
    public FillDirectionType fillType = FillDirectionType.None;

    /// <summary>
    /// The image fill amount.
    /// </summary>
    [SerializeField]
    public float fillAmount = 1.0f;

	/// <summary>
	/// Should the image cast shadows?
	/// </summary>
	[SerializeField]
	protected bool castShadows = false;

	/// <summary>
	/// Should the image receive shadows?
	/// </summary>
	[SerializeField]
	protected bool receiveShadows = false;

	/// <summary>
	/// The UV offset for the texture.
	/// </summary>
	private Vector2 uvOffset = Vector2.zero;

	/// <summary>
	/// The UV scale (tiling) for the texture.
	/// </summary>
	private Vector2 uvScale = Vector2.one;

	/// <summary>
	/// The batching group for the element. Images that share the same batching group value and the same
	/// material properties can be batched by the render system.
	/// </summary>
	[SerializeField]
	protected int batchingGroup = 0;

	// An optional sprite that can be set in the editor
    [SerializeField]
    protected UIAtlasSprite sprite = null;
#endregion

#region Variables
	// The mesh that appears based on serialized parameters/properties.
    private Mesh sharedMesh = null;
	// Every simple image element has a mesh component
	private MeshFilter meshFilter = null;
	// The mesh renderer for the mesh
	private MeshRenderer meshRenderer = null;
	// this material is shared
	private Material sharedMaterial = null;

	// keep track of whether the element has been initialised
	private bool initialised = false;

	// keep track of the primary batching group
	private int prevBatchingGroup = 0;

	// buffers for vertex computations, these are static so that we don't need more than one set
	private static Vector3[] meshVertices = new Vector3[4];
	/// <summary>
	/// Mirrored layout on a 3x3 grid: 0..3 are the outer corners in Z order, 4 is top-middle, 5 is
	/// left-middle, 6 is the centre, 7 is right-middle and 8 is bottom-middle.
	/// meshTrianglesMirrored builds the four quadrants from these indices, and the fill and radial
	/// code depends on the same numbering.
	/// </summary>
	private static Vector3[] meshVerticesMirrored = new Vector3[9];
	private static Color[] meshColours = new Color[4];
	private static Color[] meshColoursMirrored = new Color[9];
	private static Vector2[] resolvedUVs = new Vector2[4];
	private static Vector2[] resolvedUVsMirrored = new Vector2[9];
	/// <summary>
	/// For the plain quad, 0 is left-top, 1 is right-top, 2 is left-down and 3 is right-down in UV
	/// terms. These two triangles cover that quad.
	/// </summary>
	private static int[] meshTriangles = new int[]{0, 1, 2, 3, 2, 1};
	private static int[] meshTrianglesMirrored = new int[]{0, 4, 5, 6, 5, 4, 4, 1, 6, 7, 6, 1, 5, 6, 2, 8, 2, 6, 6, 7, 8, 3, 8, 7};
#endregion
	
	/// Property ImageType
	public ImageType Type
	{
		get
		{
			return type;
		}
		
		set
		{
			if (type != value) 
			{
				type = value;
                // Initialise runs before the notification so that the material matches the new
                // type before the mesh and layout are invalidated.
                Initialise();
				NotifyPropertyChanged("Type");	
			}
		}
	}

	/// Property UIAtlas
	public UIAtlas Atlas 
	{
		get
		{
			return atlas;
		}
		
		set
		{
			if (atlas != value) 
			{
				atlas = value;
				NotifyPropertyChanged("Atlas");	
			}
		}
	}

	/// Property AtlasSprite
	public string AtlasSprite
	{
		get
		{
			return atlasSprite;
		}
		
		set
		{
			if (atlasSprite != value) 
			{
				atlasSprite = value;
				NotifyPropertyChanged("AtlasSprite");	
			}
		}
	}
	
	/// Property ImageMaterial
	public Material ImageMaterial 
	{
		get
		{
			return imageMaterial;
		}
		
		set
		{
			if (imageMaterial != value) 
			{
				imageMaterial = value;
				NotifyPropertyChanged("ImageMaterial");	
			}
		}
	}
	
	/// Property Stretch
	public UIContent.Stretch Stretch
	{
		get
		{
			return stretch;
		}
		
		set
		{
			if (stretch != value) 
			{
				stretch = value;
				NotifyPropertyChanged("Stretch");	
			}
		}
	}
	
	/// Property StretchDirection
	public UIContent.StretchDirection StretchDirection 
	{
		get
		{
			return stretchDirection;
		}
		
		set
		{
			if (stretchDirection != value) 
			{
				stretchDirection = value;
				NotifyPropertyChanged("StretchDirection");	
			}
		}
	}

	/// Property TintColour
	public Color TintColour
	{
		get
		{
			return tintColour;
		}
		
		set
		{
			if (tintColour != value) 
			{
				tintColour = value;
				NotifyPropertyChanged("TintColour");	
			}
		}
	}
	
	/// Property VertexColour
	public Color VertexColour 
	{
		get
		{
			return vertexColour;
		}
		
		set
		{
			if (vertexColour != value) 
			{
				vertexColour = value;
				NotifyPropertyChanged("VertexColour");	
			}
		}
	}
	
	/// Property FillType
	public UIElement.FillDirectionType FillType
	{
		get
		{
			return fillType;
		}
		
		set
		{
			if (fillType != value) 
			{
				fillType = value;
				NotifyPropertyChanged("FillType");	
			}
		}
	}
	
	/// Property FillAmount
	public float FillAmount
	{
		get
		{
			return fillAmount;
		}
		
		set
		{
			// The rounded value is both stored and compared, so changes that vanish in rounding
			// raise no notification.
			value = ZALVATIA.Math.Round(value, 3);
			if (fillAmount != value) 
			{
				fillAmount = value;
				NotifyPropertyChanged("FillAmount");	
			}
		}
	}

	/// Property UVOffset
	public Vector2 UVOffset 
	{
		get
		{
			return uvOffset;
		}
		
		set
		{
			if (uvOffset != value) 
			{
				uvOffset = value;
				NotifyPropertyChanged("UVOffset");	
			}
		}
	}

	/// Property UVScale
	public Vector2 UVScale 
	{
		get
		{
			return uvScale;
		}
		
		set
		{
			if (uvScale != value) 
			{
				uvScale = value;
				NotifyPropertyChanged("UVScale");	
			}
		}
	}

	/// Property CastShadows
	public bool CastShadows
    {
        get
        {
            return castShadows;
        }

        set
        {
            if (castShadows != value)
            {
                castShadows = value;
				NotifyPropertyChanged("CastShadows");
			}
		}
	}

	/// Property ReceiveShadows
	public bool ReceiveShadows
    {
        get
        {
            return receiveShadows;
        }

        set
        {
            if (receiveShadows != value)
            {
                receiveShadows = value;
				NotifyPropertyChanged("ReceiveShadows");
            }
        }
    }

	/// Property BatchingGroup
	public int BatchingGroup 
	{
		get
		{
			return batchingGroup;
		}
		
		set
		{
			if (batchingGroup != value) 
			{
				// The old group is kept because the BatchingGroup subscriber needs it to release
				// the material that was retained under that group.
				prevBatchingGroup = batchingGroup;
				batchingGroup = value;
				NotifyPropertyChanged("BatchingGroup");	
			}
		}
	}

	/// Property Sprite
	public UIAtlasSprite Sprite
    {
        get
        {
            return sprite;
        }

        set
        {
            if (sprite != value)
            {
                sprite = value;
                NotifyPropertyChanged("Sprite");
            }
        }
    }

	protected override void Awake()
	{
		base.Awake();

		// Property subscribers are static and are therefore only subscribed on the first activation of the UIImage component.
		// This saves some cpu overhead if there are multiple UIImage components.
		if ((propertyChangedSubscriberFlags & PropertyChangedSubscriberFlags.UIImage) == 0)
		{
			new PropertyChangedSubscriber<UIImage>("Type").Do(x => {x.Invalidate(InvalidateFlags.Mesh | InvalidateFlags.Layout);});

			new PropertyChangedSubscriber<UIImage>("Atlas").Do(x => {x.OnAtlasChanged();});

			new PropertyChangedSubscriber<UIImage>("AtlasSprite").Do(x => {x.OnAtlasSpriteChanged();});

			new PropertyChangedSubscriber<UIImage>("Stretch").Do(x => {x.Invalidate(InvalidateFlags.Mesh | InvalidateFlags.Size);});

			new PropertyChangedSubscriber<UIImage>("StretchDirection").Do(x => {x.Invalidate(InvalidateFlags.Mesh | InvalidateFlags.Size);});

			new PropertyChangedSubscriber<UIImage>("ImageMaterial").Do(x => {x.OnImageMaterialChanged();});

			new PropertyChangedSubscriber<UIImage>("TintColour").Do(x => {x.OnColorChanged();});

			new PropertyChangedSubscriber<UIImage>("VertexColour").Do(x => {x.Invalidate(InvalidateFlags.Mesh | InvalidateFlags.Layout);});

			new PropertyChangedSubscriber<UIImage>("CastShadows").Do(x => {x.OnCastShadowsChanged(x.CastShadows);});

			new PropertyChangedSubscriber<UIImage>("ReceiveShadows").Do(x => {x.OnReceiveShadowsChanged(x.ReceiveShadows);});

			new PropertyChangedSubscriber<UIImage>("FillType").Do(x => {x.Invalidate(InvalidateFlags.Mesh);});

			new PropertyChangedSubscriber<UIImage>("FillAmount").Do(x => {x.Invalidate(InvalidateFlags.Mesh);});

			new PropertyChangedSubscriber<UIImage>("UVOffset").Do(x => {x.Invalidate(InvalidateFlags.Mesh);});
			new PropertyChangedSubscriber<UIImage>("UVScale").Do(x => {x.Invalidate(InvalidateFlags.Mesh);});

			new PropertyChangedSubscriber<UIImage>("BatchingGroup").Do(x => {x.OnBatchingGroupChanged(x.prevBatchingGroup);});

            new PropertyChangedSubscriber<UIImage>("Sprite").Do(x => {x.OnAtlasChanged();});

			propertyChangedSubscriberFlags |= PropertyChangedSubscriberFlags.UIImage;
		}
	}

	/// <summary>
    /// Called when the component is enabled.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		// Meshes put back on disable may still be queued for destruction, and re-enabling cancels
		// that so the components can be obtained again.
		ZALVATIA.UIManager.CancelMeshComponentDestruction(this);

		// render invalidation order is important (same order has MonoBehaviour)
		prevBatchingGroup = batchingGroup;
		InvalidateRender();
		InvalidateMesh();
	}

	/// <summary>
    /// Called when the component is disabled.
	/// </summary>
	protected override void OnDisable()
	{
		// CleanUp runs before the base disable, while this element still holds its mesh components
		// and material.
		CleanUp(true);
		base.OnDisable();
	}

	/// <summary>
    /// Initialise the Image.
	/// </summary>
	public void Initialise()
    {
		// ensure initialisation occurs only when the element is active
		if (ReadFlag(CoreFlags.ActiveInHierarchy))
		{
			// Either create a new mesh or get a fresh reference if one already exists
			if (sharedMesh == null)
			{
            	sharedMesh = new Mesh();
				// The mesh is rebuilt on every invalidation, so it is marked dynamic for frequent
				// updates.
				sharedMesh.MarkDynamic();
			}

			// get a mesh filter
			if (meshFilter == null)
			{
				meshFilter = ZALVATIA.UIManager.ObtainMeshFilter(this);
			}

			// assign shared mesh to the filter
			if (meshFilter)
			{
				meshFilter.sharedMesh = sharedMesh;
			}

			// get a mesh renderer
			if (meshRenderer == null)
			{
				// The shadow and probe settings are applied only when a renderer is newly
				// obtained. Later shadow changes arrive through OnCastShadowsChanged.
				meshRenderer = ZALVATIA.UIManager.ObtainMeshRenderer(this, batchingGroup);
				if (meshRenderer)
				{
					meshRenderer.shadowCastingMode = castShadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
					meshRenderer.receiveShadows = receiveShadows;
					meshRenderer.lightProbeUsage = LightProbeUsage.Off;
					meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
				}
			}

			// keep track of the base material and texture to use for the shared material
			Material baseMaterial = null;
			Texture baseTexture = null;

			// obtain the base material and texture based on type
			switch (type)
			{
				case ImageType.Atlas:
				{
					if (atlas != null)
					{
						// The atlas material is used only when the sprite name resolves. An
						// unknown name leaves baseMaterial null, so no material is assigned.
						UIAtlas.SpriteUVs uvs = atlas.GetNamedSpriteUVs(atlasSprite);
						if (uvs != null)
						{
							baseMaterial = atlas.GetActiveMaterial(true);
							if (baseMaterial)
							{
								baseTexture = baseMaterial.GetTexture("_MainTex");
							}
						}

						// if there is an image material use this instead
						if (imageMaterial && baseMaterial)
						{
							baseMaterial = imageMaterial;
						}
					}
				}
				break;
				
				case ImageType.Sprite:
				{
					if (sprite != null && sprite.atlas != null)
					{
						// In Sprite mode the sprite's atlas overwrites the atlas field directly,
						// without a property notification.
						atlas = sprite.atlas;

						UIAtlas.SpriteUVs uvs = atlas.GetNamedSpriteUVs(sprite.spriteName);
						if (uvs != null)
						{
							baseMaterial = atlas.GetActiveMaterial(true);
							if (baseMaterial)
							{
								baseTexture = baseMaterial.GetTexture("_MainTex");
							}
						}

						// if there is an image material use this instead
						if (imageMaterial && baseMaterial)
						{
							baseMaterial = imageMaterial;
						}
					}
				}
				break;
				
				case ImageType.Material:
				{
					baseMaterial = imageMaterial;
					if (imageMaterial)
					{
						baseTexture = imageMaterial.GetTexture("_MainTex");
					}
				}
				break;
			}

			// if we are batching then we use the shared material from the material manager. If we're not batching, and
			// the shared material instance isn't the same as the base material, then we need to assign a copy of the base
			// material to shared materials that is used on this instance. This ensures that any instance specific properties
			// such as the tint colour aren't shared by non-batched elements
			Material material = null;

			if (baseMaterial)
			{
				if (UIMaterialManager.ShouldBatch(batchingGroup))
				{
					// if we are batching, reference the shared material from the material manager instead
					int colourId = baseTexture ? baseTexture.GetInstanceID() : 0;
					material = UIMaterialManager.RetainSharedMaterial(baseMaterial, batchingGroup, tintColour, this, colourId);

					// The old shared material is released only when the manager hands back a
					// different instance, so the retain and release counts stay paired.
					if (sharedMaterial && sharedMaterial.GetInstanceID() != material.GetInstanceID())
					{
						UIMaterialManager.Instance.ReleaseSharedMaterial(sharedMaterial, this);
					}

					sharedMaterial = material;
				}
				else if (!sharedMaterial || sharedMaterial.GetInstanceID() != baseMaterial.GetInstanceID())
				{
					if (sharedMaterial)
					{
						GameObject.Destroy(sharedMaterial);
					}
					sharedMaterial = new Material(baseMaterial);
				}

				// assign texture to shared material with this one (can we assume that the shared material will have a "_MainTex" property?)
				if (sharedMaterial && baseTexture)
				{
					sharedMaterial.SetTexture("_MainTex", baseTexture);
				}

				if (sharedMaterial)
				{
					// The keyword list is rebuilt so that VERTEX_COLOUR_ON is present once and
					// VERTEX_COLOUR_OFF is absent, whatever the base material carried.
					List<string> keywords = new List<string>(sharedMaterial.shaderKeywords);
					keywords.Remove("VERTEX_COLOUR_OFF");
					keywords.AddUnique("VERTEX_COLOUR_ON");
					sharedMaterial.shaderKeywords = keywords.ToArray();

					// assign tint colour (have halved the colour in the shader as a way to provide more intensities)
					sharedMaterial.SetColor("_TintColor", tintColour * 0.5f);
					
					// apply the shared material to the mesh renderer
					if (meshRenderer)
					{
						meshRenderer.sharedMaterial = sharedMaterial;
					}
				}
			}

			// update initialised flag
			initialised = true;
		}
	}

	private void CleanUp(bool releaseComponents, bool immediate = false)
	{
		if (releaseComponents)
		{
			// release components and null routine
			ZALVATIA.UIManager.ReleaseMeshInfo(this, immediate);
			meshFilter = null;
			meshRenderer = null;
		}

		// The guard makes repeated CleanUp calls release the material and destroy the mesh only
		// once.
		if (initialised)
		{
			// release shared material
			if (sharedMaterial)
			{
				if (UIMaterialManager.ShouldBatch(batchingGroup))
				{
					// release shared material back to the material manager if we are batching. If we
					// aren't batching the ownership of material is solely dependent upon this UIImage instance,
					// and therefore we need to release it. 
					if (UIMaterialManager.ValidInstance())
					{
						UIMaterialManager.Instance.ReleaseSharedMaterial(sharedMaterial, this);
					}
				}
				else
				{
					GameObject.Destroy(sharedMaterial);
				}
				sharedMaterial = null;
			}				

			// destroy mesh
			if (sharedMesh)
			{
				GameObject.Destroy(sharedMesh);
				sharedMesh = null;
			}

			initialised = false;
		}
	}
	
	/// <summary>
	/// Override the measure override to factor in the atlas or image material dimensions
	/// when used to set the size of the image.
	/// </summary>
	/// <returns>width and height of object</returns>
	protected override Size MeasureOverride(Size constraintSize)
	{
		return MeasureArrangeHelper(constraintSize);
	}

	/// <summary>
	/// Override the arrange override to factor in the atlas or image material dimensions
	/// when computing the render size of the image.
	/// </summary>
	/// <returns>width and height of object</returns>
	protected override Size ArrangeOverride(Size arrangeSize)
	{
		return MeasureArrangeHelper(arrangeSize);
	}

	/// <summary>
    /// Helper method for computing the union of the image dimensions and the input size.
	/// </summary>
    /// <returns>the computed size</returns>
    /// <param name="inputSize">the input size</param>
    private Size MeasureArrangeHelper(Size inputSize)
    {
		// dimensions of the image
		Size imageSize = new Size();

		switch (type)
		{
			case ImageType.Atlas:
			{
				if (atlas != null)
				{
					UIAtlas.SpriteUVs uvs = atlas.GetNamedSpriteUVs(atlasSprite);
					UIAtlas.SpriteInfo info = atlas.GetNamedSpriteInfo(atlasSprite);

					if (uvs != null)
					{
						Material m = atlas.GetActiveMaterial(true);
						if (m != null)
						{
							Texture2D texture = m.mainTexture as Texture2D;
							if (texture != null)
							{
								// A mirrored sprite is drawn twice along that axis, so its size
								// doubles. For example, a UV width of 0.25 on a 512-pixel texture
								// gives 128, or 256 when mirrored.
								if (info.mirrorHorizontally)
								{
									imageSize.width = uvs.width * 2.0f * texture.width;
								}
								else
								{
									imageSize.width = uvs.width * texture.width;
								}

								if (info.mirrorVertically)
								{
									imageSize.height = uvs.height * 2.0f * texture.height;
								}
								else
								{
									imageSize.height = uvs.height * texture.height;
								}
								
								Size scale = UIContent.ComputeScaleFactor(inputSize, imageSize, stretch, stretchDirection);
								return new Size(imageSize.width * scale.width, imageSize.height * scale.height);
							}
						}
					}
				}
			}
			break;
			
			case ImageType.Sprite:
			{
				if (sprite != null && sprite.atlas != null)
				{
                    // In Sprite mode, measuring copies the sprite's atlas and name into the
                    // fields, without a notification.
                    atlas = sprite.atlas;
					atlasSprite = sprite.spriteName;

					UIAtlas.SpriteUVs uvs = atlas.GetNamedSpriteUVs(sprite.spriteName);
					UIAtlas.SpriteInfo info = atlas.GetNamedSpriteInfo(sprite.spriteName);
					
					if (uvs != null)
					{
						Material m = atlas.GetActiveMaterial(true);
						if (m != null)
						{
							Texture2D texture = m.mainTexture as Texture2D;
							if (texture != null)
							{
								if (info.mirrorHorizontally)
								{
									imageSize.width = uvs.width * 2.0f * texture.width;
								}
								else
								{
									imageSize.width = uvs.width * texture.width;
								}

								if (info.mirrorVertically)
								{
									imageSize.height = uvs.height * 2.0f * texture.height;
								}
								else
								{
									imageSize.height = uvs.height * texture.height;
								}
								
								Size scale = UIContent.ComputeScaleFactor(inputSize, imageSize, stretch, stretchDirection);
								return new Size(imageSize.width * scale.width, imageSize.height * scale.height);
							}
						}
					}
				}
			}
			break;
			
			case ImageType.Material:
			{
				if (imageMaterial != null)
				{
					Texture material = imageMaterial.mainTexture;
					if (material != null)
					{
						imageSize.width = material.width;
						imageSize.height = material.height;
						
						Size scale = UIContent.ComputeScaleFactor(inputSize, imageSize, stretch, stretchDirection);
						return new Size(imageSize.width * scale.width, imageSize.height * scale.height);
					}
				}
			}
			break;
		}

        // If nothing resolves, the result is a zero size whatever the input.
        return imageSize;
    }

	protected override bool HasMesh()
	{
		return true;
	}

	/// <summary>
	/// Constructs the mesh data for image and adds it to the data provider.
	/// </summary>
    protected override void BuildMesh(UIClipper.ClipStatus clipStatus)
    {
		// destroy the renderer and mesh filter components if not required
		if (clipStatus == UIClipper.ClipStatus.Total || !ReadFlag(CoreFlags.ActiveInHierarchy) || !GetIsVisibleInHierarchy())
		{
			if (sharedMaterial)
			{
				CleanUp(false);
			}
		}
		else
		{
			// if we don't have a shared material, attempt to initialise
			if (!sharedMaterial)
			{
				// After a CleanUp there is no material or mesh, so they are recreated here before
				// the mesh is written.
				Initialise();
			}

			// keep track of whether we are mirroring the sprite
			bool mirrorHorizontally = false;
			bool mirrorVertically = false;

			switch (type)
			{
				case ImageType.Atlas:
				case ImageType.Sprite:
				{
					UIAtlas.SpriteUVs uvs = null;
					UIAtlas.SpriteInfo info = null;

					if (type == ImageType.Sprite)
					{
						if (sprite != null && sprite.atlas != null)
						{
							uvs = sprite.atlas.GetNamedSpriteUVs(sprite.spriteName);
							info = sprite.atlas.GetNamedSpriteInfo(sprite.spriteName);
						}
					}
					else if (type == ImageType.Atlas)
					{
						if (atlas != null)
						{
							uvs = atlas.GetNamedSpriteUVs(atlasSprite);
							info = atlas.GetNamedSpriteInfo(atlasSprite);
						}
					}

					if (uvs != null)
					{
						mirrorHorizontally = info.mirrorHorizontally;
						mirrorVertically = info.mirrorVertically;

						Material m = null;

						if (sprite != null && sprite.atlas != null)
						{
							m = sprite.atlas.GetActiveMaterial(true);
						}
						else if (atlas != null)
						{
							m = atlas.GetActiveMaterial(true);
						}

						if (m != null)
						{
							// uvOffset and uvScale are measured in sprite sizes, not in atlas
							// space. For example, with uvs.left 0.5, width 0.25 and offset 0.1,
							// left becomes 0.525.
							float left = uvs.left + uvOffset.x * uvs.width;
							float right;
							float top = uvs.top + uvOffset.y * uvs.height;
							float down;
							float middleX;

							// When mirrored, the far edge samples the same texel column as the
							// near edge and the middle samples the sprite's far edge. The sprite
							// is therefore drawn once forward and once reflected across the two
							// halves.
							if (mirrorHorizontally)
							{
								right = left;
								middleX = left + uvScale.x * uvs.width;
							}
							else
							{
								right = left + uvScale.x * uvs.width;
								middleX = left + 0.5f * uvScale.x * uvs.width;
							}

							float middleY;

							if (mirrorVertically)
							{
								down = top;
								middleY = top + uvScale.y * uvs.height;
							}
							else
							{
								down = top + uvScale.y * uvs.height;
								middleY = top + 0.5f * uvScale.y * uvs.height;
							}

							// compute the resolved uvs for the sprite inset
							if (mirrorHorizontally || mirrorVertically)
							{
								resolvedUVsMirrored[0].Set(left, top);
								resolvedUVsMirrored[1].Set(right, top);
								resolvedUVsMirrored[2].Set(left, down);
								resolvedUVsMirrored[3].Set(right, down);
								resolvedUVsMirrored[4].Set(middleX, top);
								resolvedUVsMirrored[5].Set(left, middleY);
								resolvedUVsMirrored[6].Set(middleX, middleY);
								resolvedUVsMirrored[7].Set(right, middleY);
								resolvedUVsMirrored[8].Set(middleX, down);
							}
							else
							{
								resolvedUVs[0].Set(left, top);
								resolvedUVs[1].Set(right, top);
								resolvedUVs[2].Set(left, down);
								resolvedUVs[3].Set(right, down);
							}
						}
					}
				}
				break;
				
				case ImageType.Material:
				{
					if (imageMaterial != null)
					{
						resolvedUVs[0].Set(uvOffset.x, uvOffset.y);
						resolvedUVs[1].Set(uvOffset.x + uvScale.x, uvOffset.y);
						resolvedUVs[2].Set(uvOffset.x, uvOffset.y + uvScale.y);
						resolvedUVs[3].Set(uvOffset.x + uvScale.x, uvOffset.y + uvScale.y);
					}
				}
				break;
			}

			// position the image
			float left2 = -renderTransform.pivot.x * _renderSize.width;
			float down2 = -renderTransform.pivot.y * _renderSize.height;
			float right2 = left2 + _renderSize.width;
			float top2 = down2 + _renderSize.height;
			float middleX2 = left2 + 0.5f * _renderSize.width;
			float middleY2 = down2 + 0.5f * _renderSize.height;
			
			// clear out the previous buffers
			sharedMesh.Clear();

			if (clipStatus == UIClipper.ClipStatus.Partial)
			{
				Vector2[] clipPolygon = UIClipper.ConvertClipPolygonToClipSpace(this, UIClipper.GetClipPolygon());

				Vector3[] verts = null;
				Vector2[] uvs = null;
				int[] tris = null;

				List<Vector3> allVerts = new List<Vector3>();
				List<Vector2> allUVs = new List<Vector2>();
				List<int> allTris = new List<int>();

				if (mirrorHorizontally || mirrorVertically)
				{
					// Mirrored UVs fold back at the middle, so a single quad cannot interpolate
					// them. Each quadrant is clipped on its own with its own UV corners and the
					// results are then joined.
					Vector2[] clipVertices = new Vector2[4];
					Vector2[] clipUVs = new Vector2[4];

					// top left corner 
					float left = resolvedUVsMirrored[0].x;
					float middleX = resolvedUVsMirrored[4].x;
					float right = resolvedUVsMirrored[1].x;

					float top = resolvedUVsMirrored[0].y;
					float middleY = resolvedUVsMirrored[5].y;
					float down = resolvedUVsMirrored[2].y;

					// clip region
					clipVertices[0].Set(left2, down2);
					clipVertices[1].Set(middleX2, down2);
					clipVertices[2].Set(middleX2, middleY2);
					clipVertices[3].Set(left2, middleY2);

					// mesh region
					clipUVs[0].Set(left, top);
					clipUVs[1].Set(middleX, top);
					clipUVs[2].Set(middleX, middleY);
					clipUVs[3].Set(left, middleY);

					// clip the geometry of the image against the clipper
					UIClipper.ClipVertices(clipVertices, clipUVs, clipPolygon, out verts, out uvs, out tris, false, false);

					// append if there was a result
					if (verts != null)
					{
						// adjust up the triangle indices (to be relative to the all arrays)
						int triCount = 0;
					 	// Indices from ClipVertices are local to that quadrant, so they are
					 	// shifted by the number of vertices already gathered. For example, if the
					 	// first quadrant gave 4 vertices, index 0 of the second quadrant becomes
					 	// 4.
					 	int vertCount = allVerts.Count;
						for (; triCount < tris.Length; ++triCount)
						{
							allTris.Add(tris[triCount] + vertCount);
						}

						allVerts.AddRange(verts);
						allUVs.AddRange(uvs);
					}

					// top right corner
					clipVertices[0].Set(middleX2, down2);
					clipVertices[1].Set(right2, down2);
					clipVertices[2].Set(right2, middleY2);
					clipVertices[3].Set(middleX2, middleY2);
					
					// mesh region
					clipUVs[0].Set(middleX, top);
					clipUVs[1].Set(right, top);
					clipUVs[2].Set(right, middleY);
					clipUVs[3].Set(middleX, middleY);

					UIClipper.ClipVertices(clipVertices, clipUVs, clipPolygon, out verts, out uvs, out tris, false, false);

					if (verts != null)
					{
						// adjust up the triangle indices (to be relative to the all arrays)
						int triCount = 0;
					 	int vertCount = allVerts.Count;
						for (; triCount < tris.Length; ++triCount)
						{
							allTris.Add(tris[triCount] + vertCount);
						}

						allVerts.AddRange(verts);
						allUVs.AddRange(uvs);
					}

					// bottom left corner
					clipVertices[0].Set(left2, middleY2);
					clipVertices[1].Set(middleX2, middleY2);
					clipVertices[2].Set(middleX2, top2);
					clipVertices[3].Set(left2, top2);

					// mesh region
					clipUVs[0].Set(left, middleY);
					clipUVs[1].Set(middleX, middleY);
					clipUVs[2].Set(middleX, down);
					clipUVs[3].Set(left, down);

					UIClipper.ClipVertices(clipVertices, clipUVs, clipPolygon, out verts, out uvs, out tris, false, false);

					if (verts != null)
					{
						// adjust up the triangle indices based on the number of indices added
						int triCount = 0;
					 	int vertCount = allVerts.Count;
						for (; triCount < tris.Length; ++triCount)
						{
							allTris.Add(tris[triCount] + vertCount);
						}

						allVerts.AddRange(verts);
						allUVs.AddRange(uvs);
					}

					// bottom right corner
					clipVertices[0].Set(middleX2, middleY2);
					clipVertices[1].Set(right2, middleY2);
					clipVertices[2].Set(right2, top2);
					clipVertices[3].Set(middleX2, top2);

					// mesh region
					clipUVs[0].Set(middleX, middleY);
					clipUVs[1].Set(right, middleY);
					clipUVs[2].Set(right, down);
					clipUVs[3].Set(middleX, down);

					UIClipper.ClipVertices(clipVertices, clipUVs, clipPolygon, out verts, out uvs, out tris, false, false);

					if (verts != null)
					{
						// adjust up the triangle indices (to be relative to the all arrays)
						int triCount = 0;
					 	int vertCount = allVerts.Count;
						for (; triCount < tris.Length; ++triCount)
						{
							allTris.Add(tris[triCount] + vertCount);
						}

						allVerts.AddRange(verts);
						allUVs.AddRange(uvs);
					}
					
					// 1) create clipped geometry from the latest bounds and mesh
					// 2) append this geometry arrays together
					verts = allVerts.ToArray();
					tris = allTris.ToArray();
					uvs = allUVs.ToArray();
				}
				else
				{
					Vector2[] clipVertices = new Vector2[4];
					Vector2[] clipUVs = new Vector2[4];

					clipVertices[0].Set(left2, down2);
					clipVertices[1].Set(right2, down2);
					clipVertices[2].Set(right2, top2);
					clipVertices[3].Set(left2, top2);

					// The clip quad is wound round the edge (down-left, down-right, top-right,
					// top-left), but resolvedUVs is in Z order, so entries 2 and 3 swap.
					clipUVs[0] = resolvedUVs[0];
					clipUVs[1] = resolvedUVs[1];
					clipUVs[2] = resolvedUVs[3];
					clipUVs[3] = resolvedUVs[2];

					// fill direction specific logic
					if (fillType == FillDirectionType.None)
					{
						UIClipper.ClipVertices(clipVertices, clipUVs, clipPolygon, out verts, out uvs, out tris, false, false);
					}
					else
					{
						// A full fill skips ApplyFill, so the radial case then clips the untouched
						// four-point quad.
						if (fillAmount != 1.0f)
						{
							ApplyFill(ref clipVertices, ref clipUVs);
						}

						if (fillType == FillDirectionType.Radial || fillType == FillDirectionType.RadialReverse)
						{
							// With a radial fill of 0 the fan has only two points, so nothing is
							// clipped. verts stays null and the mesh is left cleared.
							if (clipVertices.Length > 2)
							{
								Rect bounds = new Rect(left2, down2, right2 - left2, top2 - down2);
								Rect clipBounds = new Rect(clipUVs[0].x, clipUVs[0].y, clipUVs[2].x - clipUVs[0].x, clipUVs[2].y - clipUVs[0].y);
								UIClipper.ClipVerticesNonQuad(clipVertices, clipUVs, bounds, clipBounds, clipPolygon, out verts, out uvs, out tris);
							}
						}
						else
						{
							UIClipper.ClipVertices(clipVertices, clipUVs, clipPolygon, out verts, out uvs, out tris, false, false);
						}
					}
				}

				if (verts != null)
				{
					if (RenderTransform.skew != Vector2.zero)
					{
						SkewVertices(RenderTransform.skew, verts);
					}

					// Vertex colours are halved like the tint, and the alpha is halved too,
					// because Color * float scales all four channels.
					Color32[] colors = new Color32[verts.Length];

					for (int i = 0; i < verts.Length; ++i)
					{
						colors[i] = 0.5f * vertexColour;
					}

					sharedMesh.vertices = verts;
					sharedMesh.uv = uvs;
					sharedMesh.colors32 = colors;
					sharedMesh.triangles = tris;
				}
			}
			else
			{
				// The unclipped path negates y and flips v with 1 - v. The clipped path above
				// keeps both as they are.
				down2 = -down2;
				top2 = -top2;

				// non-clipped
				if (mirrorHorizontally || mirrorVertically)
				{
					middleY2 = -middleY2;

					// flip the v coords of the resolvedUVs to account for the y flip coords the following function
					resolvedUVsMirrored[0].y = 1.0f - resolvedUVsMirrored[0].y;
					resolvedUVsMirrored[1].y = 1.0f - resolvedUVsMirrored[1].y;
					resolvedUVsMirrored[2].y = 1.0f - resolvedUVsMirrored[2].y;
					resolvedUVsMirrored[3].y = 1.0f - resolvedUVsMirrored[3].y;
					resolvedUVsMirrored[4].y = 1.0f - resolvedUVsMirrored[4].y;
					resolvedUVsMirrored[5].y = 1.0f - resolvedUVsMirrored[5].y;
					resolvedUVsMirrored[6].y = 1.0f - resolvedUVsMirrored[6].y;
					resolvedUVsMirrored[7].y = 1.0f - resolvedUVsMirrored[7].y;
					resolvedUVsMirrored[8].y = 1.0f - resolvedUVsMirrored[8].y;

					meshVerticesMirrored[0].Set(left2, down2, 0.0f);
					meshVerticesMirrored[1].Set(right2, down2, 0.0f);
					meshVerticesMirrored[2].Set(left2, top2, 0.0f);
					meshVerticesMirrored[3].Set(right2, top2, 0.0f);
					meshVerticesMirrored[4].Set(middleX2, down2, 0.0f);
					meshVerticesMirrored[5].Set(left2, middleY2, 0.0f);
					meshVerticesMirrored[6].Set(middleX2, middleY2, 0.0f);
					meshVerticesMirrored[7].Set(right2, middleY2, 0.0f);
					meshVerticesMirrored[8].Set(middleX2, top2, 0.0f);
				}
				else
				{
					// flip the v coords of the resolvedUVs to account for the y flip coords the following function
					resolvedUVs[0].y = 1.0f - resolvedUVs[0].y;
					resolvedUVs[1].y = 1.0f - resolvedUVs[1].y;
					resolvedUVs[2].y = 1.0f - resolvedUVs[2].y;
					resolvedUVs[3].y = 1.0f - resolvedUVs[3].y;

					// the image verts
					meshVertices[0].Set(left2, down2, 0.0f);
					meshVertices[1].Set(right2, down2, 0.0f);
					meshVertices[2].Set(left2, top2, 0.0f);
					meshVertices[3].Set(right2, top2, 0.0f);
				}
				
				// If we are not using fill type based rendering then this logic path is executed
				if (fillType == FillDirectionType.None)
				{
					// apply tint to vertices
					Color colour = 0.5f * vertexColour;

					if (RenderTransform.skew != Vector2.zero)
					{
						if (mirrorHorizontally || mirrorVertically)
						{
							SkewVertices(RenderTransform.skew, meshVerticesMirrored);
						}
						else
						{
							SkewVertices(RenderTransform.skew, meshVertices);
						}
					}

					if (mirrorHorizontally || mirrorVertically)
					{
						// apply colours
						meshColoursMirrored[0] = colour;
						meshColoursMirrored[1] = colour;
						meshColoursMirrored[2] = colour;
						meshColoursMirrored[3] = colour;
						meshColoursMirrored[4] = colour;
						meshColoursMirrored[5] = colour;
						meshColoursMirrored[6] = colour;
						meshColoursMirrored[7] = colour;
						meshColoursMirrored[8] = colour;

						// assign the mirrored mesh components
						sharedMesh.vertices = meshVerticesMirrored; 
						sharedMesh.uv = resolvedUVsMirrored;
						sharedMesh.colors = meshColoursMirrored;
						sharedMesh.triangles = meshTrianglesMirrored;
					}
					else
					{
						meshColours[0] = colour;
						meshColours[1] = colour;
						meshColours[2] = colour;
						meshColours[3] = colour;
						sharedMesh.vertices = meshVertices; 
						sharedMesh.uv = resolvedUVs;
						sharedMesh.colors = meshColours;
						sharedMesh.triangles = meshTriangles;
					}
				}
				else
				{
					// fill type rendering logic
					Vector3[] verts;
					Vector2[] uvs;
					int[] tris;

					if (mirrorHorizontally || mirrorVertically)
					{
						ApplyFillMirrored(meshVerticesMirrored, resolvedUVsMirrored, meshTrianglesMirrored, out verts, out uvs, out tris);
					}
					else
					{	
						ApplyFill(meshVertices, resolvedUVs, meshTriangles, out verts, out uvs, out tris);
					}

					if (RenderTransform.skew != Vector2.zero)
					{
						SkewVertices(RenderTransform.skew, verts);
					}

					Color32[] colors = new Color32[verts.Length];

					for(int i = 0; i < verts.Length; ++i)
					{
						colors[i] = 0.5f * vertexColour;
					}

					sharedMesh.vertices = verts; 
					sharedMesh.uv = uvs;
					sharedMesh.colors32 = colors;
					sharedMesh.triangles = tris;
				}
			}
		}
	}
  
	/// <summary>
	/// Clearing the atlas drops the material and mesh. Setting one re-initialises, and the
	/// invalidation then rebuilds the mesh and size.
	/// </summary>
	private void OnAtlasChanged()
	{
        // this cleanup call is to force mesh regeneration from scratch, so that it will
        // resolve the fill logic method calls if fillAmount != 0.0. Will cause the radial
        // fill to glitch otherwise.
        if (atlas == null)
        {
            CleanUp(false);
        }
        else
        {
            Initialise();
        }

		Invalidate(InvalidateFlags.Layout | InvalidateFlags.Mesh | InvalidateFlags.Size);
	}

	private void OnAtlasSpriteChanged()
	{
        // same as above comment
        if (string.IsNullOrEmpty(atlasSprite))
        {
            CleanUp(false);
        }
        else
        {
            Initialise();
        }

        Invalidate(InvalidateFlags.Layout | InvalidateFlags.Mesh | InvalidateFlags.Size);
	}

	private void OnImageMaterialChanged()
	{
		if (imageMaterial == null)
		{
            CleanUp(false);
		}
        else
        {
            Initialise();
        }

		Invalidate(InvalidateFlags.Layout | InvalidateFlags.Mesh | InvalidateFlags.Size);
	}

	private void OnColorChanged()
	{
		// The renderer is looked up on the GameObject here, and the meshRenderer field is not
		// used.
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		if (meshRenderer && meshRenderer.sharedMaterial)
		{
			if (UIMaterialManager.ShouldBatch(batchingGroup))
			{
				// when batching get a reference to our new shared material
				Texture texture = sharedMaterial ? sharedMaterial.mainTexture : null;
				int instanceID = texture ? texture.GetInstanceID() : 0;
				// The manager may return a different material for the new tint, so both the field
				// and the renderer are updated.
				sharedMaterial = UIMaterialManager.Instance.ModifySharedMaterial(sharedMaterial, batchingGroup, tintColour, this, instanceID);
				meshRenderer.sharedMaterial = sharedMaterial;
			}
			else
			{
				meshRenderer.sharedMaterial.color = tintColour;
			}
		}

		if (sharedMaterial != null)
		{
			sharedMaterial.SetColor("_TintColor", tintColour * 0.5f);
		}
	}

	private void OnBatchingGroupChanged(int prevBatchingGroup)
	{
		// release the material associated with the previous batching group
		if (UIMaterialManager.ShouldBatch(this.prevBatchingGroup) && UIMaterialManager.ValidInstance())
		{
			UIMaterialManager.Instance.ReleaseSharedMaterial(sharedMaterial, this);	
		}

        // Cleared so that Initialise retains or copies a fresh material for the new group, instead
        // of comparing against or releasing the old one again.
        sharedMaterial = null;

		// change render component properties based on new batching group
		Initialise();

		// render invalidation order is important (same order has MonoBehaviour)
		InvalidateRender();
		InvalidateMesh();
		// Kept in step so that the next change releases from the right group.
		this.prevBatchingGroup = batchingGroup;
    }    

    /// <summary>
    /// This works on the four-point clip-space quad and replaces the arrays when the fill is
    /// radial, so callers must read the arrays again after the call.
    /// </summary>
    protected void ApplyFill(ref Vector2[] vertices, ref Vector2[] uvs)
    {
        float fill = Mathf.Clamp01(fillAmount);

        switch (fillType)
        {
            case FillDirectionType.LeftToRight:
            {
                // vertices
                vertices[1].x = Mathf.Lerp(vertices[0].x, vertices[1].x, Mathf.Clamp01(fill));
                vertices[2].x = Mathf.Lerp(vertices[3].x, vertices[2].x, Mathf.Clamp01(fill));

                // uv
                uvs[1].x = Mathf.Lerp(uvs[0].x, uvs[1].x, Mathf.Clamp01(fill));
                uvs[2].x = Mathf.Lerp(uvs[3].x, uvs[2].x, Mathf.Clamp01(fill));
            }
            break;

            case FillDirectionType.RightToLeft:
            {
                // vertices
                vertices[0].x = Mathf.Lerp(vertices[0].x, vertices[1].x, 1.0f - Mathf.Clamp01(fill));
                vertices[3].x = Mathf.Lerp(vertices[3].x, vertices[2].x, 1.0f - Mathf.Clamp01(fill));

                // uv
                uvs[0].x = Mathf.Lerp(uvs[0].x, uvs[1].x, 1.0f - Mathf.Clamp01(fill));
                uvs[3].x = Mathf.Lerp(uvs[3].x, uvs[2].x, 1.0f - Mathf.Clamp01(fill));
            }
            break;

            case FillDirectionType.TopToBottom:
            {
                // vertices
                vertices[3].y = Mathf.Lerp(vertices[0].y, vertices[3].y, Mathf.Clamp01(fill));
                vertices[2].y = Mathf.Lerp(vertices[1].y, vertices[2].y, Mathf.Clamp01(fill));

                // uv
                uvs[3].y = Mathf.Lerp(uvs[0].y, uvs[3].y, Mathf.Clamp01(fill));
                uvs[2].y = Mathf.Lerp(uvs[1].y, uvs[2].y, Mathf.Clamp01(fill));
            }
            break;

            case FillDirectionType.BottomToTop:
            {
                // vertices
                vertices[0].y = Mathf.Lerp(vertices[0].y, vertices[3].y, 1.0f - Mathf.Clamp01(fill));
                vertices[1].y = Mathf.Lerp(vertices[1].y, vertices[2].y, 1.0f - Mathf.Clamp01(fill));

                // uv
                uvs[0].y = Mathf.Lerp(uvs[0].y, uvs[3].y, 1.0f - Mathf.Clamp01(fill));
                uvs[1].y = Mathf.Lerp(uvs[1].y, uvs[2].y, 1.0f - Mathf.Clamp01(fill));
            }
            break;
                 
            case FillDirectionType.Radial:
            case FillDirectionType.RadialReverse:
            {
                // The unit square is split into eight 45-degree octants, starting at top-middle
                // (0.5, 0) and going round. quadCount is how many octants are touched and val is
                // the fraction of the last one, in (0, 1]. For example, fill 0.3 gives 2.4, so
                // quadCount is 3 and val is 0.4. Fill 0 gives quadCount 0 and only the centre and
                // start points. The cases below cover i from 0 to 7 only, so fillAmount is
                // expected to be within 0..1.
                int quadCount = Mathf.CeilToInt(fillAmount * 8.0f);
                float val = fillAmount * 8.0f - (quadCount - 1.0f);
                float tan = 0.0f;

                Vector2[] tmp = new Vector2[quadCount + 2];

                tmp[0] = new Vector2(0.5f, 0.5f);
                tmp[1] = new Vector2(0.5f, 0.0f);

                for (int i = 0; i < quadCount; ++i)
                {
                    if (i == quadCount - 1)
                    {
                        // Even octants run from an edge midpoint towards a corner, so tan(val *
                        // PI/4) grows from 0 to 1 along the edge. Odd octants run from a corner
                        // towards a midpoint, so the mirrored form keeps the same angle measured
                        // from the other end.
                        if ((i & 1) == 0)
                        {
                            tan = Mathf.Tan(val * (Mathf.PI / 4));
                        }
                        else
                        {
                            tan = 1.0f - (Mathf.Tan((1.0f - val) * (Mathf.PI / 4)));
                        }
                    }
                    else
                    {
                        tan = 1.0f;
                    }

                    switch (i)
                    {
                        case 0:
                            tmp[i + 2] = new Vector2(0.5f + 0.5f * tan, 0.0f);
                            break;
                        case 1:
                            tmp[i + 2] = new Vector2(1.0f, 0.5f * tan); 
                            break;
                        case 2:
                            tmp[i + 2] = new Vector2(1.0f, 0.5f + 0.5f * tan);
    						break;
    					case 3:
                            tmp[i + 2] = new Vector2(0.5f + 0.5f * (1.0f - tan), 1.0f);
    						break;
    					case 4:
                            tmp[i + 2] = new Vector2(0.5f * (1.0f - tan), 1.0f);
    						break;
    					case 5:
                            tmp[i + 2] = new Vector2(0.0f, 0.5f + 0.5f * (1.0f - tan));
    						break;
    					case 6:
                            tmp[i + 2] = new Vector2(0.0f, 0.5f * (1.0f - tan));
    						break;
    					case 7:
                            tmp[i + 2] = new Vector2(0.5f * tan, 0.0f);
    						break;
                    }
                }

    			// if mode is reversed we reflect the uvs in X
    			if (fillType == FillDirectionType.RadialReverse)
    			{
    				for (int i = 0; i < quadCount + 2; ++i)
    				{
    					tmp[i].x = 1.0f - tmp[i].x;
    				}
    			}

                Vector2 vert0 = vertices[0];
                // vertices[0] and vertices[2] are opposite corners of the clip quad (down-left and
                // top-right), so each unit-square point maps linearly into the quad. For example,
                // a quad from (-50,-50) to (50,50) maps (0.5, 0) to (0, -50).
                Vector2 vertV2 = vertices[2] - vert0;

                Vector2 uvs0 = uvs[0];
                Vector2 uvv2 = uvs[2] - uvs0;

                // Count also includes zero for first vert
                int newVertsCount = quadCount + 2;
                Vector2[] newVerts = new Vector2[newVertsCount];
                Vector2[] newUvs = new Vector2[newVertsCount];

                for (int i = 0; i < newVertsCount; ++i)
                {
                	newVerts[i] = vert0 + new Vector2(tmp[i].x * vertV2.x, tmp[i].y * vertV2.y);
                	newUvs[i] = uvs0 + new Vector2(tmp[i].x * uvv2.x, tmp[i].y * uvv2.y);
                }

            	// assign decomposed values to original arrays
                vertices = newVerts;
            	uvs = newUvs;
            }
            break;
        }
    }
    
    /// <summary>
    /// This works on the Z-ordered quad used by the unclipped path and returns new arrays. It never
    /// writes into the static buffers it is given.
    /// </summary>
    protected void ApplyFill(Vector3[] vertices, Vector2[] uvs, int[] triangles, out Vector3[] newVertices, out Vector2[] newUVs, out int[] newTriangles)
    {
        float fill = Mathf.Clamp01(fillAmount);

        switch (fillType)
        {
            case FillDirectionType.LeftToRight:
            {
                // clone the vertices and modify them
                newVertices = (Vector3[])vertices.Clone();

                // uv
                newUVs = (Vector2[])uvs.Clone();
                                
                // vertices
                newVertices[1].x = Mathf.Lerp(vertices[0].x, vertices[1].x, Mathf.Clamp01(fill));
                newVertices[3].x = Mathf.Lerp(vertices[2].x, vertices[3].x, Mathf.Clamp01(fill));

                // uv
                newUVs[1].x = Mathf.Lerp(uvs[0].x, uvs[1].x, Mathf.Clamp01(fill));
                newUVs[3].x = Mathf.Lerp(uvs[2].x, uvs[3].x, Mathf.Clamp01(fill));

                newTriangles = (int[])triangles.Clone();
            }
            break;

            case FillDirectionType.RightToLeft:
            {
                // clone the vertices and modify them
                newVertices = (Vector3[])vertices.Clone();

                // uv
                newUVs = (Vector2[])uvs.Clone();

                // vertices
                newVertices[0].x = Mathf.Lerp(vertices[0].x, vertices[1].x, 1.0f - Mathf.Clamp01(fill));
                newVertices[2].x = Mathf.Lerp(vertices[2].x, vertices[3].x, 1.0f - Mathf.Clamp01(fill));
            
                // uv
                newUVs[0].x = Mathf.Lerp(uvs[0].x, uvs[1].x, 1.0f - Mathf.Clamp01(fill));
                newUVs[2].x = Mathf.Lerp(uvs[2].x, uvs[3].x, 1.0f - Mathf.Clamp01(fill));

                newTriangles = (int[])triangles.Clone();
            }
            break;

            case FillDirectionType.TopToBottom:
            {
                // clone the vertices and modify them
                newVertices = (Vector3[])vertices.Clone();

                // uv
                newUVs = (Vector2[])uvs.Clone();

                // vertices
                newVertices[2].y = Mathf.Lerp(vertices[0].y, vertices[2].y, Mathf.Clamp01(fill));
                newVertices[3].y = Mathf.Lerp(vertices[1].y, vertices[3].y, Mathf.Clamp01(fill));

                // uv
                newUVs[2].y = Mathf.Lerp(uvs[0].y, uvs[2].y, Mathf.Clamp01(fill));
                newUVs[3].y = Mathf.Lerp(uvs[1].y, uvs[3].y, Mathf.Clamp01(fill));

                newTriangles = (int[])triangles.Clone();
            }
            break;

            case FillDirectionType.BottomToTop:
            {
                // clone the vertices and modify them
                newVertices = (Vector3[])vertices.Clone();

                // uv
                newUVs = (Vector2[])uvs.Clone();

                // vertices
                newVertices[0].y = Mathf.Lerp(vertices[0].y, vertices[2].y, 1.0f - Mathf.Clamp01(fill));
                newVertices[1].y = Mathf.Lerp(vertices[1].y, vertices[3].y, 1.0f - Mathf.Clamp01(fill));
            
                // uv
                newUVs[0].y = Mathf.Lerp(uvs[0].y, uvs[2].y, 1.0f - Mathf.Clamp01(fill));
                newUVs[1].y = Mathf.Lerp(uvs[1].y, uvs[3].y, 1.0f - Mathf.Clamp01(fill));

                newTriangles = (int[])triangles.Clone();
            }
            break;
                 
            case FillDirectionType.Radial:
            case FillDirectionType.RadialReverse:
            {
                int quadCount = Mathf.CeilToInt(fillAmount * 8.0f);
                float val = fillAmount * 8.0f - (quadCount - 1.0f);
                float tan = 0.0f;

                Vector2[] tmp = new Vector2[quadCount + 2];

                tmp[0] = new Vector2(0.5f, 0.5f);
                tmp[1] = new Vector2(0.5f, 0.0f);

                for (int i = 0; i < quadCount; ++i)
                {
                    if (i == quadCount - 1)
                    {
                        if ((i & 1) == 0)
                        {
                            tan = Mathf.Tan(val * (Mathf.PI / 4));
                        }
                        else
                        {
                            tan = 1.0f - (Mathf.Tan((1.0f - val) * (Mathf.PI / 4)));
                        }
                    }
                    else
                    {
                        tan = 1.0f;
                    }

                    switch (i)
                    {
                        case 0:
                            tmp[i + 2] = new Vector2(0.5f + 0.5f * tan, 0.0f);
                            break;
                        case 1:
                            tmp[i + 2] = new Vector2(1.0f, 0.5f * tan); 
                            break;
                        case 2:
                            tmp[i + 2] = new Vector2(1.0f, 0.5f + 0.5f * tan);
    						break;
    					case 3:
                            tmp[i + 2] = new Vector2(0.5f + 0.5f * (1.0f - tan), 1.0f);
    						break;
    					case 4:
                            tmp[i + 2] = new Vector2(0.5f * (1.0f - tan), 1.0f);
    						break;
    					case 5:
                            tmp[i + 2] = new Vector2(0.0f, 0.5f + 0.5f * (1.0f - tan));
    						break;
    					case 6:
                            tmp[i + 2] = new Vector2(0.0f, 0.5f * (1.0f - tan));
    						break;
    					case 7:
                            tmp[i + 2] = new Vector2(0.5f * tan, 0.0f);
    						break;
                    }
                }

    			// if mode is reversed we reflect the uvs in X
    			if (fillType == FillDirectionType.RadialReverse)
    			{
    				for (int i = 0; i < quadCount + 2; ++i)
    				{
    					tmp[i].x = 1.0f - tmp[i].x;
    				}
    			}

                Vector3 vert0 = vertices[0];
                // Here the quad is in Z order (0 down-left, 1 down-right, 2 left-top, 3
                // right-top), so the opposite corner is index 3, not 2 as in the clip-space
                // overload.
                Vector3 vertV2 = vertices[3] - vert0;

                Vector2 uvs0 = uvs[0];
                Vector2 uvv2 = uvs[3] - uvs0;

                // Count also includes zero for first vert
                int newVertsCount = quadCount + 2;

                // clone the vertices and modify them
                newVertices = new Vector3[newVertsCount];
                newUVs = new Vector2[newVertsCount];
                newTriangles = new int[quadCount * 3];

                for (int i = 0; i < newVertsCount; ++i)
                {
                	newVertices[i] = vert0 + new Vector3(tmp[i].x * vertV2.x, tmp[i].y * vertV2.y, 0.0f);
                	newUVs[i] = uvs0 + new Vector2(tmp[i].x * uvv2.x, tmp[i].y * uvv2.y);
                }

                // The x reflection mirrors the fan, so the triangle winding is swapped to keep the
                // triangles facing the same way as the normal fill.
                if (fillType == FillDirectionType.RadialReverse)
                {
                    for (int i = 0; i < quadCount; ++i)
                    {
                        newTriangles[i * 3 + 0] = 0;
                        newTriangles[i * 3 + 1] = (i + 2);
                        newTriangles[i * 3 + 2] = (i + 1);
                    }
                }
                else
                {
                    for (int i = 0; i < quadCount; ++i)
                    {
                        newTriangles[i * 3 + 0] = 0;
                        newTriangles[i * 3 + 1] = (i + 1);
                        newTriangles[i * 3 + 2] = (i + 2);
                    }
                }

            	// assign decomposed values to original arrays
                vertices = newVertices;
            	uvs = newUVs;
            	triangles = newTriangles;
            }
            break;

            // Any fill type without a case leaves all outputs null. The callers only reach this
            // method when fillType is not None.
            default:
                newVertices = null;
                newUVs = null;
                newTriangles = null;
            break;
        }
    }

    /// <summary>
    /// This works on the nine-point mirrored grid, moving the middle row or column and then the far
    /// one, so each mirrored half fills in turn.
    /// </summary>
    protected void ApplyFillMirrored(Vector3[] vertices, Vector2[] uvs, int[] triangles, out Vector3[] newVertices, out Vector2[] newUVs, out int[] newTriangles)
    {
        float fill = Mathf.Clamp01(fillAmount);

        switch (fillType)
        {
            case FillDirectionType.LeftToRight:
            {
                // clone the vertices and modify them
                newVertices = (Vector3[])vertices.Clone();

                // uv
                newUVs = (Vector2[])uvs.Clone();

                // triangles - no inset change
                newTriangles = (int[])triangles.Clone();

                // vertices
                if (fill <= 0.5f)
                {
                    // The first half of the fill moves the middle column across the left half, and
                    // the right column is collapsed onto it so the right half has no area. For
                    // example, fill 0.3 gives a subFill of 0.6.
                    float subFill = Mathf.Clamp01(fill * 2.0f);

                    newVertices[4].x = Mathf.Lerp(vertices[0].x, vertices[4].x, subFill);
                    newVertices[6].x = Mathf.Lerp(vertices[5].x, vertices[6].x, subFill);
                    newVertices[8].x = Mathf.Lerp(vertices[2].x, vertices[8].x, subFill);

                    // uv
                    newUVs[4].x = Mathf.Lerp(uvs[0].x, uvs[4].x, subFill);
                    newUVs[6].x = Mathf.Lerp(uvs[5].x, uvs[6].x, subFill);
                    newUVs[8].x = Mathf.Lerp(uvs[2].x, uvs[8].x, subFill);

                    newVertices[1].x = newVertices[4].x;
                    newVertices[7].x = newVertices[6].x;
                    newVertices[3].x = newVertices[8].x;

                    // uv
                    newUVs[1].x = newUVs[4].x;
                    newUVs[7].x = newUVs[6].x;
                    newUVs[3].x = newUVs[8].x;
                }
                else
                {
                    // In the second half the middle column stays at its full place and the right
                    // column moves out from it. For example, fill 0.8 gives a subFill of 0.6.
                    float subFill = Mathf.Clamp01((fill - 0.5f) * 2.0f);

                    newVertices[1].x = Mathf.Lerp(vertices[4].x, vertices[1].x, subFill);
                    newVertices[7].x = Mathf.Lerp(vertices[6].x, vertices[7].x, subFill);
                    newVertices[3].x = Mathf.Lerp(vertices[8].x, vertices[3].x, subFill);

                    // uv
                    newUVs[1].x = Mathf.Lerp(uvs[4].x, uvs[1].x, subFill);
                    newUVs[7].x = Mathf.Lerp(uvs[6].x, uvs[7].x, subFill);
                    newUVs[3].x = Mathf.Lerp(uvs[8].x, uvs[3].x, subFill);
                }
            }
            break;

            case FillDirectionType.RightToLeft:
            {
                // clone the vertices and modify them
                newVertices = (Vector3[])vertices.Clone();

                // uv
                newUVs = (Vector2[])uvs.Clone();

                // triangles - no inset change
                newTriangles = (int[])triangles.Clone();

                // vertices
                if (fill <= 0.5f)
                {
                    float subFill = Mathf.Clamp01(fill * 2.0f);

                    newVertices[4].x = Mathf.Lerp(vertices[1].x, vertices[4].x, subFill);
                    newVertices[6].x = Mathf.Lerp(vertices[7].x, vertices[6].x, subFill);
                    newVertices[8].x = Mathf.Lerp(vertices[3].x, vertices[8].x, subFill);

                    // uv
                    newUVs[4].x = Mathf.Lerp(uvs[1].x, uvs[4].x, subFill);
                    newUVs[6].x = Mathf.Lerp(uvs[7].x, uvs[6].x, subFill);
                    newUVs[8].x = Mathf.Lerp(uvs[3].x, uvs[8].x, subFill);

                    newVertices[0].x = newVertices[4].x;
                    newVertices[5].x = newVertices[6].x;
                    newVertices[2].x = newVertices[8].x;

                    // uv
                    newUVs[0].x = newUVs[4].x;
                    newUVs[5].x = newUVs[6].x;
                    newUVs[2].x = newUVs[8].x;
                }
                else
                {
                    float subFill = Mathf.Clamp01((fill - 0.5f) * 2.0f);

                    newVertices[0].x = Mathf.Lerp(vertices[4].x, vertices[0].x, subFill);
                    newVertices[5].x = Mathf.Lerp(vertices[6].x, vertices[5].x, subFill);
                    newVertices[2].x = Mathf.Lerp(vertices[8].x, vertices[2].x, subFill);

                    // uv
                    newUVs[0].x = Mathf.Lerp(uvs[4].x, uvs[0].x, subFill);
                    newUVs[5].x = Mathf.Lerp(uvs[6].x, uvs[5].x, subFill);
                    newUVs[2].x = Mathf.Lerp(uvs[8].x, uvs[2].x, subFill);
                }
            }
            break;

            case FillDirectionType.TopToBottom:
            {
                // clone the vertices and modify them
                newVertices = (Vector3[])vertices.Clone();

                // uv
                newUVs = (Vector2[])uvs.Clone();

                // triangles - no inset change
                newTriangles = (int[])triangles.Clone();

                // vertices
                if (fill <= 0.5f)
                {
                    float subFill = Mathf.Clamp01(fill * 2.0f);

                    newVertices[5].y = Mathf.Lerp(vertices[0].y, vertices[5].y, subFill);
                    newVertices[6].y = Mathf.Lerp(vertices[4].y, vertices[6].y, subFill);
                    newVertices[7].y = Mathf.Lerp(vertices[1].y, vertices[7].y, subFill);

                    // uv
                    newUVs[5].y = Mathf.Lerp(uvs[0].y, uvs[5].y, subFill);
                    newUVs[6].y = Mathf.Lerp(uvs[4].y, uvs[6].y, subFill);
                    newUVs[7].y = Mathf.Lerp(uvs[1].y, uvs[7].y, subFill);

                    newVertices[2].y = newVertices[5].y;
                    newVertices[8].y = newVertices[6].y;
                    newVertices[3].y = newVertices[7].y;

                    // uv
                    newUVs[2].y = newUVs[5].y;
                    newUVs[8].y = newUVs[6].y;
                    newUVs[3].y = newUVs[7].y;
                }
                else
                {
                    float subFill = Mathf.Clamp01((fill - 0.5f) * 2.0f);

                    newVertices[2].y = Mathf.Lerp(vertices[5].y, vertices[2].y, subFill);
                    newVertices[8].y = Mathf.Lerp(vertices[6].y, vertices[8].y, subFill);
                    newVertices[3].y = Mathf.Lerp(vertices[7].y, vertices[3].y, subFill);

                    // uv
                    newUVs[2].y = Mathf.Lerp(uvs[5].y, uvs[2].y, subFill);
                    newUVs[8].y = Mathf.Lerp(uvs[6].y, uvs[8].y, subFill);
                    newUVs[3].y = Mathf.Lerp(uvs[7].y, uvs[3].y, subFill);
                }
            }
            break;

            case FillDirectionType.BottomToTop:
            {
                // clone the vertices and modify them
                newVertices = (Vector3[])vertices.Clone();

                // uv
                newUVs = (Vector2[])uvs.Clone();

                // triangles - no inset change
                newTriangles = (int[])triangles.Clone();

                // vertices
                if (fill <= 0.5f)
                {
                    float subFill = Mathf.Clamp01(fill * 2.0f);

                    newVertices[5].y = Mathf.Lerp(vertices[2].y, vertices[5].y, subFill);
                    newVertices[6].y = Mathf.Lerp(vertices[8].y, vertices[6].y, subFill);
                    newVertices[7].y = Mathf.Lerp(vertices[3].y, vertices[7].y, subFill);

                    // uv
                    newUVs[5].y = Mathf.Lerp(uvs[2].y, uvs[5].y, subFill);
                    newUVs[6].y = Mathf.Lerp(uvs[8].y, uvs[6].y, subFill);
                    newUVs[7].y = Mathf.Lerp(uvs[3].y, uvs[7].y, subFill);

                    newVertices[0].y = newVertices[5].y;
                    newVertices[4].y = newVertices[6].y;
                    newVertices[1].y = newVertices[7].y;

                    // uv
                    newUVs[0].y = newUVs[5].y;
                    newUVs[4].y = newUVs[6].y;
                    newUVs[1].y = newUVs[7].y;
                }
                else
                {
                    float subFill = Mathf.Clamp01((fill - 0.5f) * 2.0f);
                    
                    newVertices[0].y = Mathf.Lerp(vertices[5].y, vertices[0].y, subFill);
                    newVertices[4].y = Mathf.Lerp(vertices[6].y, vertices[4].y, subFill);
                    newVertices[1].y = Mathf.Lerp(vertices[7].y, vertices[1].y, subFill);

                    // uv
                    newUVs[0].y = Mathf.Lerp(uvs[5].y, uvs[0].y, subFill);
                    newUVs[4].y = Mathf.Lerp(uvs[6].y, uvs[4].y, subFill);
                    newUVs[1].y = Mathf.Lerp(uvs[7].y, uvs[1].y, subFill);
                }
            }
            break;
                 
            case FillDirectionType.Radial:
            case FillDirectionType.RadialReverse:
            {
                // this will calculate the number of quads that contribute to the mesh
                int quadCount = Mathf.FloorToInt(fill * 8.0f);

                // early out if we need to show the entire sprite
                if (quadCount == 8)
                {
                    // clone the vertices and modify them
                    newVertices = (Vector3[])vertices.Clone();

                    // clone the uvs
                    newUVs = (Vector2[])uvs.Clone();

                    // triangles - no inset change
                    newTriangles = (int[])triangles.Clone();
                }
                else
                {
                    // the remainder is a percentage between (0, 1) that we feed into the computation for the
                    // last triangle in the fill sequence
                    float remainder = fill * 8.0f - quadCount;

                    // our base vertex indices that comprise the 2 triangles that make up each of the 8 regions.
                    // At regions 1, 3, 5, 7 we need an arbitrary mesh lerp between two of the vertices (this is due
                    // to the fact that our image is mirrored). The 7 indices used in this computation represent a
                    // vetex sequence for generating a complete radial fill and a reverse radial fill.
                    int[] vertexIndices = fillType == FillDirectionType.Radial ? 
														new int[]{4, 1, 7, 3, 8, 2, 5, 0, 4} : 
														new int[]{4, 0, 5, 2, 8, 3, 7, 1, 4};

                    // the number of vertices that comprise the radial mesh
                    int numVertices = 3 + quadCount;

                    // clone the vertices and uvs to the computed length
                    newVertices = new Vector3[numVertices];
                    newUVs = new Vector2[numVertices];
                    newTriangles = new int[(quadCount + 1) * 3];

                    // always copy the central vertex in and the respected uv
                    newVertices[0] = vertices[6];
                    newUVs[0] = uvs[6];

                    // iterate over the quad count determining the quad indices for the fill
                    for (int i = 0; i <= quadCount; ++i)
                    {
                        // vertex index for the current vertex
                        int vertexIndex = vertexIndices[i];

                        // offset the local index by one as we always have 0 containing the central vertex
                        newVertices[i + 1] = vertices[vertexIndex];
                        newUVs[i + 1] = uvs[vertexIndex];
                    }

                    // tan(remainder * PI/4) runs from 0 at remainder 0 to 1 at remainder 1, so the
                    // end point moves from the last ring vertex to the next one. Remainder 0.4
                    // gives a factor of about 0.325.
                    float fac = Mathf.Tan(remainder * (Mathf.PI / 4));

                    int lastQuadIndexA = vertexIndices[quadCount];
                    int lastQuadIndexB = vertexIndices[quadCount + 1];

                    // compute the last vertex in the sequence, the first vertex is inset with the existing one
                    newVertices[numVertices - 1] = Vector3.Lerp(vertices[lastQuadIndexA], vertices[lastQuadIndexB], fac);
                    newUVs[numVertices - 1] = Vector2.Lerp(uvs[lastQuadIndexA], uvs[lastQuadIndexB], fac);

                    // apply the triangles
                    for (int i = 0; i < quadCount; ++i)
                    {
                        newTriangles[i * 3 + 0] = 0;
                        newTriangles[i * 3 + 1] = (i + 1);
                        newTriangles[i * 3 + 2] = (i + 2);
                    }

                    // The closing triangle joins the last whole ring vertex to the interpolated
                    // end point. At fill 0 the end point lies on ring vertex 4, so this single
                    // triangle has zero area and nothing shows.
                    newTriangles[quadCount * 3 + 0] = 0;
                    newTriangles[quadCount * 3 + 1] = (1 + quadCount);
                    newTriangles[quadCount * 3 + 2] = (numVertices - 1);
                }
            }
            break;

            default:
                newVertices = null;
                newUVs = null;
                newTriangles = null;
            break;
        }
    }
    
    /// <summary>
    /// Release internal references to the atlas.
    /// </summary>
    public void ReleaseAtlasReferences()
    {
        // Only the Atlas type is released here. Sprite mode keeps its material.
        if (Type == ImageType.Atlas)
        {
            CleanUp(false);
        }
    }

	/// <summary>
	/// Assign a property a texture on both the original material and the shared material.
	/// </summary>
	/// <param name="texture">The texture to assign.</param>
	/// <param name="propertyName">The name of the propery.</param>
	public void SetMaterialTexture(Texture2D texture, string propertyName)
	{
		// This writes into the ImageMaterial asset itself as well as into the renderer's shared
		// material, and both must be non-null.
		ImageMaterial.SetTexture(propertyName, texture);
		meshRenderer.sharedMaterial.SetTexture(propertyName, texture);
	}
}
