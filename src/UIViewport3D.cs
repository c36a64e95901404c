/*
 * Shows a 3D camera's view inside this element's area, in one of two ways. In Camera mode the
 * camera's viewport rect is fitted to the element on screen. In RenderTexture mode, and in
 * edit-mode preview, the camera renders into a texture drawn on a quad mesh. Each frame DoUpdate,
 * called from Update or LateUpdate according to NotLateUpdate, measures the element, can lock the
 * camera's FOV or distance to it, sets the viewport, and renders manually when a texture is used.
 * CreateRenderObjects builds the texture, material, mesh and components lazily, and
 * DestroyRenderObjects releases them. Property changes reach the On* handlers through subscribers
 * registered in Awake.
 */
using ZALVATIA;
using System.Collections.Generic;
using UnityEngine;

//---------------------------------------------------------------------------------
public class UIViewport3D : UIDecorator
{
    /// <summary>
    /// Free leaves the camera as placed; LockToElement fits the FOV to the element;
    /// LockToElementKeepFOV keeps the FOV and moves the camera along z instead.
    /// </summary>
    public enum CameraLockType
    {
        Free,
        LockToElement,
        LockToElementKeepFOV,
    }

    /// <summary>
    /// Camera draws straight to the screen inside the element's rect; RenderTexture draws into a
    /// texture shown on this element's mesh.
    /// </summary>
    public enum RenderModeType
    {
        Camera,
        RenderTexture,
    }

    [SerializeField]
    protected Camera viewCamera;

    [SerializeField]
    protected CameraLockType cameraLock;

    /// <summary>
    /// Copied to the camera's transparencySortMode every frame in DoUpdate.
    /// </summary>
    [SerializeField]
    protected TransparencySortMode sortMode;

    [SerializeField]
    protected RenderModeType renderMode;

    /// <summary>
    /// Edge length of the square texture before AdjustForDefinition scales it.
    /// </summary>
    [SerializeField]
    protected int renderSize = 1024;

    [SerializeField]
    protected Shader renderShader;

    /// <summary>
    /// When not playing, a true value renders through the texture path even in Camera mode.
    /// </summary>
    [SerializeField]
    protected bool editorPreview = true;

    private UIRoot uiRoot;
    private RenderTexture renderTexture;
    private Material imageMaterial;
    private Mesh mesh;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    /// <summary>
    /// Remembers whether the camera's GameObject was active, so switching back to Camera mode
    /// restores that state.
    /// </summary>
    private bool viewCameraEnabled = true;

    public bool NotLateUpdate { get; set; } // don't use LateUpdate

    //---------------------------------------------------------------------------------
    protected override void Awake()
    {
        base.Awake();

        // Once this flag bit is set, the subscriptions below are not registered again. CameraLock
        // and SortMode get no handler here; DoUpdate reads both fields every frame.
        if ((propertyChangedSubscriberFlags & PropertyChangedSubscriberFlags.UIViewport3D) == 0)
        {
            new PropertyChangedSubscriber<UIViewport3D>("EditorPreview")
            .Do(x => {
                x.OnEditorPreview();
            });

            new PropertyChangedSubscriber<UIViewport3D>("ViewCamera")
            .Do(x => {
                x.OnViewCamera();
            });

            new PropertyChangedSubscriber<UIViewport3D>("RenderMode")
            .Do(x => {
                x.OnRenderMode();
            });

            // A size or shader change needs a new texture or material, and CreateRenderObjects
            // only builds missing ones, so both go through a full recreate.
            new PropertyChangedSubscriber<UIViewport3D>("RenderSize")
            .Do(x => {
                x.OnRenderRecreate();
            });

            new PropertyChangedSubscriber<UIViewport3D>("RenderShader")
            .Do(x => {
                x.OnRenderRecreate();
            });

            propertyChangedSubscriberFlags |= PropertyChangedSubscriberFlags.UIViewport3D;
        }
    }

    //---------------------------------------------------------------------------------
    private void Start()
    {
        uiRoot = Root.GetComponent<UIRoot>();

        if (viewCamera)
        {
            // Captured before the play-mode activation below, so OnRenderMode later restores the
            // camera's original state.
            viewCameraEnabled = viewCamera.gameObject.activeInHierarchy;

            if (renderMode == RenderModeType.RenderTexture)
            {
                // Disabling the Camera component stops automatic rendering; DoUpdate then draws it
                // explicitly into the texture.
                viewCamera.GetComponent<Camera>().enabled = false;

                CreateRenderObjects();
            }
            else
            {
                // Only in play mode is the camera's GameObject forced active for Camera mode.
                if (Application.isPlaying)
                {
                    viewCamera.gameObject.SetActive(true);
                }
            }
        }
    }

    //---------------------------------------------------------------------------------
    public Camera ViewCamera
    {
        get
        {
            return viewCamera;
        }

        set
        {
            if (viewCamera != value)
            {
                viewCamera = value;
                NotifyPropertyChanged("ViewCamera");
            }
        }
    }

    //---------------------------------------------------------------------------------
    public CameraLockType CameraLock
    {
        get
        {
            return cameraLock;
        }

        set
        {
            if (cameraLock != value)
            {
                cameraLock = value;
                NotifyPropertyChanged("CameraLock");
            }
        }
    }

    //---------------------------------------------------------------------------------
    public TransparencySortMode SortMode
    {
        get
        {
            return sortMode;
        }

        set
        {
            if (sortMode != value)
            {
                sortMode = value;
                NotifyPropertyChanged("SortMode");
            }
        }
    }

    //---------------------------------------------------------------------------------
    public RenderModeType RenderMode
    {
        get
        {
            return renderMode;
        }

        set
        {
            if (renderMode != value)
            {
                renderMode = value;
                NotifyPropertyChanged("RenderMode");
            }
        }
    }

    //---------------------------------------------------------------------------------
    public int RenderSize
    {
        get
        {
            return renderSize;
        }

        set
        {
            if (renderSize != value)
            {
                renderSize = value;
                NotifyPropertyChanged("RenderSize");
            }
        }
    }

    //---------------------------------------------------------------------------------
    public Shader RenderShader
    {
        get
        {
            // Falls back to a shader looked up by name; Shader.Find returns null when that shader
            // is not available.
            if (renderShader == null)
			{
                renderShader = Shader.Find("EPS/GUI/Diffuse");
			}

            return renderShader;
        }

        set
        {
            if (renderShader != value)
            {
                renderShader = value;
                NotifyPropertyChanged("RenderShader");
            }
        }
    }

    //---------------------------------------------------------------------------------
    public bool EditorPreview
    {
        get
        {
            return editorPreview;
        }

        set
        {
            if (editorPreview != value)
            {
                editorPreview = value;
                NotifyPropertyChanged("EditorPreview");
            }
        }
    }

    //---------------------------------------------------------------------------------
    protected override void OnDestroy()
    {
        // Render objects are released before the base teardown runs.
        DestroyRenderObjects();

        base.OnDestroy();
    }

    //---------------------------------------------------------------------------------
    private void DoUpdate()
    {
        if (viewCamera && Root)
        {
            float scalar = 1.0f;

            var rect = UIUtility.CalculateRenderRect(this);
            var refReso = UIManager.AspectCorrecUIReferenceSize();
            float aspectRatio = refReso.width / refReso.height;
            float minWidth = Root.MinWidth;
            var cameraTransform = viewCamera.transform;

            // A zero height would divide by zero in the aspect calculations below, so the camera
            // is left untouched for this frame.
            if (rect.height == 0)
            {
                return;
            }

            if (cameraLock == CameraLockType.LockToElement || cameraLock == CameraLockType.LockToElementKeepFOV)
            {
                // Zeroing local x and y centres the camera on its parent's origin before the FOV
                // or the distance is fitted.
                var cameraPos = cameraTransform.localPosition;
                cameraPos.x = 0.0f;
                cameraPos.y = 0.0f;
                cameraTransform.localPosition = cameraPos;

                float horAspect = rect.width / rect.height;
                float verAspect = rect.height / rect.width;

                if (cameraLock == CameraLockType.LockToElement)
                {
                    // The horizontal half-angle that makes half the width fill the view at this
                    // distance is converted to Unity's vertical FOV. For a 200x100 rect at
                    // distance 100, atan(1) = 45°, tan 45° / 2 = 0.5, and 2*atan(0.5) ≈ 53.13°.
                    float distance = cameraTransform.position.z - transform.position.z;

                    var halfOpposite = Mathf.Atan((0.5f * rect.width) / distance);
                    var radAngle = 2.0f * Mathf.Atan(Mathf.Tan(halfOpposite) / horAspect);
                    float angle = radAngle * Mathf.Rad2Deg;

                    viewCamera.fieldOfView = angle;
                }
                else if (cameraLock == CameraLockType.LockToElementKeepFOV)
                {
                    // The FOV is kept and the distance solved instead: with FOV 60 and a 200x100
                    // rect, tan 30° * 2 ≈ 1.155, so the distance is 100 / 1.155 ≈ 86.6 in front of
                    // the element.
                    float fov = viewCamera.fieldOfView;
                    float radFOV = fov * Mathf.Deg2Rad;

                    float radAngle = Mathf.Atan(Mathf.Tan(0.5f * radFOV) * horAspect);
                    float distance = (0.5f * rect.width) / Mathf.Tan(radAngle);
                    var position = cameraTransform.position;
                    position.z = transform.position.z + distance;
                    cameraTransform.position = position;
                }
            }

            // Converts a top-down rect to Unity's bottom-up normalised viewport. With a 1920x1080
            // reference, rect.y 200 and rect.height -300, y is (1080-200-300)/1080, so the top
            // edge sits 200 units below the screen top.
            viewCamera.rect = new Rect(
                rect.x / refReso.width,
                (refReso.height - (rect.y) + rect.height) / refReso.height,
                rect.width / refReso.width,
                -rect.height / refReso.height);
            viewCamera.transparencySortMode = sortMode;

            // Same condition CreateRenderObjects checks, so objects are only built when this path
            // is taken.
            if (renderMode == RenderModeType.RenderTexture || (!Application.isPlaying && editorPreview))
            {
                // An inactive camera object is skipped, and its texture is not created or
                // refreshed.
                if (viewCamera.gameObject.activeInHierarchy)
                {
                    if (!renderTexture)
                    {
                        CreateRenderObjects();
                    }

                    if (renderTexture)
                    {
                        // Camera and render-target state is saved so the manual render below
                        // leaves the screen-space setup intact.
                        var prevRect = viewCamera.rect;
                        var prevRenderTexture = RenderTexture.active;
                        var prevAspect = viewCamera.aspect;

                        // The aspect comes from the element's untransformed size; Abs is needed
                        // because that rect's height is always negative.
                        rect = UIUtility.CalculateRenderRectNoTransform(this);

                        // A full viewport makes the image fill the whole texture, not just the
                        // element's screen area.
                        viewCamera.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                        viewCamera.aspect = rect.width / Mathf.Abs(rect.height);
                        RenderTexture.active = viewCamera.targetTexture;

                        // This explicit render is how the texture gets drawn, because the camera
                        // component is disabled in RenderTexture mode.
                        viewCamera.Render();

                        // Restoring the previous state keeps the viewport computed above and the
                        // active render target unchanged for other code.
                        RenderTexture.active = prevRenderTexture;
                        viewCamera.rect = prevRect;
                        viewCamera.aspect = prevAspect;
                    }
                }
            }
            else
            {
                // In Camera mode during play, or with preview off, the camera draws to the screen
                // instead of a texture.
                viewCamera.targetTexture = null;
            }
        }
    }

    //---------------------------------------------------------------------------------
    private void Update()
    {
        // Exactly one of Update and LateUpdate runs DoUpdate each frame, depending on this flag.
        if (NotLateUpdate)
        {
            DoUpdate();
        }
    }
    //---------------------------------------------------------------------------------
    private void LateUpdate()
    {
        // LateUpdate runs after every Update, so element and camera moves made in Update this
        // frame are already applied.
        if (!NotLateUpdate)
        {
            DoUpdate();
        }
    }

    //---------------------------------------------------------------------------------
    private void CreateRenderObjects()
    {
        // Outside the texture path nothing is created. Each object is built only when missing, so
        // repeated calls from BuildMesh and DoUpdate are cheap.
        if (renderMode == RenderModeType.RenderTexture || (!Application.isPlaying && editorPreview))
        {
            if (mesh == null)
            {
                mesh = new Mesh();
                // MarkDynamic suits a mesh that is rebuilt often.
                mesh.MarkDynamic();
            }

            if (meshFilter == null)
            {
                // An existing MeshFilter or MeshRenderer on the GameObject is reused before a new
                // one is added.
                meshFilter = gameObject.GetComponent<MeshFilter>();

                if (!meshFilter)
                {
                    meshFilter = gameObject.AddComponent<MeshFilter>();
                }
            }

            if (meshRenderer == null)
            {
                meshRenderer = gameObject.GetComponent<MeshRenderer>();

                if (!meshRenderer)
                {
                    meshRenderer = gameObject.AddComponent<MeshRenderer>();
                }
            }

            if (!renderTexture)
            {
                // Square texture with a 16-bit depth buffer, scaled by the definition scalar and
                // set as the camera's target.
                renderTexture = new RenderTexture(UIUtility.AdjustForDefinition(renderSize), UIUtility.AdjustForDefinition(renderSize), 16);
                renderTexture.Create();
                viewCamera.targetTexture = renderTexture;
            }

            // The material is created after the texture, so its main texture can point at the
            // texture built in the same call.
            if (!imageMaterial)
            {
                imageMaterial = new Material(RenderShader);

                if (imageMaterial)
                {
                    // add shader keywords and add image texture to material
                    imageMaterial.mainTexture = renderTexture;
                    var keywords = new List<string>(imageMaterial.shaderKeywords);
                    // Vertex colouring is switched off, so only the texture colours the quad.
                    keywords.Remove("VERTEX_COLOUR_ON");
                    keywords.AddUnique("VERTEX_COLOUR_OFF");
                    imageMaterial.shaderKeywords = keywords.ToArray();
                }
            }
        }
    }

    //---------------------------------------------------------------------------------
    private void DestroyRenderObjects()
    {
        if (viewCamera)
        {
            // The camera is detached first so it never targets a destroyed texture.
            viewCamera.targetTexture = null;
        }

        if (renderTexture)
        {
            // Destroy is deferred and only used in play mode; edit mode needs DestroyImmediate.
            if (Application.isPlaying)
            {
                Destroy(renderTexture);
            }
            else
            {
                DestroyImmediate(renderTexture);
            }

            renderTexture = null;
        }

        if (imageMaterial)
        {
            if (Application.isPlaying)
            {
                Destroy(imageMaterial);
            }
            else
            {
                DestroyImmediate(imageMaterial);
            }

            imageMaterial = null;
        }

        if (mesh)
        {
            if (Application.isPlaying)
            {
                Destroy(mesh);
            }
            else
            {
                DestroyImmediate(mesh);
            }

            mesh = null;
            // Only the references are cleared; the components stay on the GameObject and are found
            // again through GetComponent.
            meshRenderer = null;
            meshFilter = null;
        }
    }

    //---------------------------------------------------------------------------------
    private void OnViewCamera()
    {
        if (viewCamera)
        {
            // Re-reads the active state for the newly assigned camera.
            viewCameraEnabled = viewCamera.gameObject.activeInHierarchy;
        }
    }

    //---------------------------------------------------------------------------------
    private void OnRenderMode()
    {
        if (viewCamera)
        {
            if (renderMode == RenderModeType.Camera)
            {
                // Restores the camera object's remembered active state and re-enables the
                // component so Unity renders it to the screen again.
                viewCamera.gameObject.SetActive(viewCameraEnabled);
                viewCamera.enabled = true;

                // Render objects are kept only while edit-mode preview still needs them.
                if (!editorPreview || Application.isPlaying)
                {
                    DestroyRenderObjects();
                }
            }
            else
            {
                // Automatic rendering is turned off, render objects are built, and the mesh is
                // invalidated so BuildMesh shows the texture.
                viewCamera.enabled = false;
                CreateRenderObjects();
                InvalidateMesh();
            }
        }
    }

    //---------------------------------------------------------------------------------
    private void OnRenderRecreate()
    {
        // A full rebuild, so the new size or shader takes effect.
        DestroyRenderObjects();
        CreateRenderObjects();
        InvalidateMesh();
    }

    //---------------------------------------------------------------------------------
    private void OnEditorPreview()
    {
        // Turning preview off drops the render objects; turning it on rebuilds them and requests a
        // new mesh.
        if (!editorPreview)
        {
            DestroyRenderObjects();
        }
        else
        {
            InvalidateMesh();
            CreateRenderObjects();
        }
    }

    //---------------------------------------------------------------------------------
    protected override bool HasMesh()
    {
        // This element always takes part in mesh building.
        return true;
    }

    //---------------------------------------------------------------------------------
    protected override void BuildMesh(UIClipper.ClipStatus clipStatus)
    {
        // A mesh is built only when a texture exists. CreateRenderObjects makes sure the mesh,
        // components and material exist as well.
        if (renderTexture)
        {
            CreateRenderObjects();

            // A fully clipped or hidden element keeps an empty mesh.
            if (clipStatus == UIClipper.ClipStatus.Total || GetIsVisibleInHierarchy() == false)
            {
                mesh.Clear();
            }
            else
            {
                Vector2[] uvs = new Vector2[4];

                uvs[0] = new Vector2(0.0f, 0.0f);
                uvs[1] = new Vector2(1.0f, 0.0f);
                uvs[2] = new Vector2(0.0f, 1.0f);
                uvs[3] = new Vector2(1.0f, 1.0f);

                // Here bottom is the pivot-relative low edge: pivot 0.5 and size 100x50 give left
                // -50, right 50, bottom -25 and top 25.
                float left = -renderTransform.pivot.x * _renderSize.width;
                float bottom = -renderTransform.pivot.y * _renderSize.height;
                float right = left + _renderSize.width;
                float top = bottom + _renderSize.height;

                mesh.Clear();

                if (clipStatus == UIClipper.ClipStatus.Partial)
                {
                    // The clip polygon is converted into this element's space before clipping.
                    var clipPoints = UIClipper.ConvertClipPolygonToClipSpace(this, UIClipper.GetClipPolygon());
                    var vertices = new Vector2[4];
                    var uvsP = new Vector2[4];
                    Vector3[] outVertices = null;
                    Vector2[] outUVs = null;
                    int[] outTriangles = null;

                    // Corners are listed around the edge, and the UVs are reordered to match:
                    // uvs[3] is (1,1) and uvs[2] is (0,1).
                    vertices[0].Set(left, bottom);
                    vertices[1].Set(right, bottom);
                    vertices[2].Set(right, top);
                    vertices[3].Set(left, top);

                    uvsP[0] = uvs[0];
                    uvsP[1] = uvs[1];
                    uvsP[2] = uvs[3];
                    uvsP[3] = uvs[2];

                    UIClipper.ClipVertices(vertices, uvsP, clipPoints, out outVertices, out outUVs, out outTriangles, false, false);

                    // When the clipper returns no vertices, the mesh stays cleared.
                    if (outVertices != null)
                    {
                        mesh.vertices = outVertices;
                        mesh.uv = outUVs;
                        mesh.triangles = outTriangles;
                    }
                }
                else
                {
                    // Y values and V coordinates are flipped. In the example, vertex 0 becomes
                    // (-50, 25) with UV (0, 1).
                    bottom = -bottom;
                    top = -top;

                    uvs[0].y = 1.0f - uvs[0].y;
                    uvs[1].y = 1.0f - uvs[1].y;
                    uvs[2].y = 1.0f - uvs[2].y;
                    uvs[3].y = 1.0f - uvs[3].y;

                    // Vertices follow a Z order (left-bottom, right-bottom, left-top, right-top)
                    // that the two triangles in meshTriangles index.
                    meshVertices[0] = new Vector3(left, bottom, 0.0f);
                    meshVertices[1] = new Vector3(right, bottom, 0.0f);
                    meshVertices[2] = new Vector3(left, top, 0.0f);
                    meshVertices[3] = new Vector3(right, top, 0.0f);

                    mesh.vertices = meshVertices;
                    mesh.uv = uvs;
                    mesh.triangles = meshTriangles;
                }

                meshFilter.mesh = mesh;
                meshRenderer.sharedMaterial = imageMaterial;
            }
        }
    }

    /// <summary>
    /// Two triangles, {0,1,2} and {3,2,1}, share the diagonal between vertices 1 and 2. The array
    /// is static and shared by all instances.
    /// </summary>
    private static int[] meshTriangles = { 0, 1, 2, 3, 2, 1 };
    /// <summary>
    /// A per-instance buffer that the unclipped path fills on each build.
    /// </summary>
    private Vector3[] meshVertices = new Vector3[4];
}
