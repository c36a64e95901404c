/*
 * Holds shared lookup tables: the full type names of the supported components, the property names
 * they expose, and an older capitalised set of those names. The first use of the class registers
 * typed invocation wrappers and named property setters with DelegateSupport. Action wrappers
 * unpack one argument from parms[0] and return null. Function wrappers ignore parms and return the
 * getter's result. Setters are keyed by component type and a member name, and every registered
 * name also appears in PrefabLinkGlobalStrings.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

namespace ZALVATIA
{
    /// <summary>
    /// Its fields are public static arrays shared by every caller, so replacing an element changes
    /// what every later reader sees.
    /// </summary>
    internal static class PrefabLinkGlobals
    {
	    // Supported types
        public static string[] PrefabLinkGlobalAssemblies =
        {
			"UnityEngine.Animator, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
			"UnityEngine.Camera, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
			"UnityEngine.Light, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
			"UnityEngine.Rigidbody, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
			"UnityEngine.Transform, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
			"UnityEngine.MeshRenderer, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
			"UnityEngine.MeshFilter, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
			"UnityEngine.MeshCollider, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
			"UnityEngine.BoxCollider, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
			"UnityEngine.CapsuleCollider, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null"
		};

        // Special strings
        public static string[] PrefabLinkGlobalStrings =
        {
			"enabled", "EditorOnly", "localPosition", "localRotation", "localScale", "castShadows", "shadowCastingMode", "lightmapIndex", "lightmapTilingOffset", "lightmapScaleOffset", "receiveShadows", "useLightProbes", "m_ScaleInLightmap", "convex", "isTrigger", "material", "mesh", "smoothSphereCollisions", "size", "center", "radius", "height", "direction"
        };

        // DEPRECATED:
        public static string[] PrefabLinkGlobalStrings_Legacy =
        {
			"Enabled", "LocalPosition", "LocalRotation", "LocalScale", "CastShadows", "LightmapIndex", "LightmapTilingOffset", "ReceiveShadows", "UseLightProbes", "Convex", "IsTrigger", "Material", "Mesh", "SmoothSphereCollisions"
		};
        
	    // Explicit linking:
	    //--------------------
	    public static bool forceLinkMethods = false;

        /// <summary>
        /// Runs once, before the first access to any static member of this class, so every
        /// registration below happens before callers read the arrays or forceLinkMethods.
        /// </summary>
        static PrefabLinkGlobals()
        {
            //NOTE- These are required for strict compilation - IL2CPP for example
            DelegateSupport.RegisterActionType<Transform, Vector3>(new Func<object, object[], Delegate, object>((target, parms, @delegate) =>
            {
                ((Action<Transform, Vector3>) @delegate)((Transform) target, (Vector3) parms[0]);
                // Actions return void, so the wrapper returns null to fit the Func<object,
                // object[], Delegate, object> shape; parms[0] must hold a boxed Vector3, because
                // unboxing to any other type throws InvalidCastException.
                return null;
            }));

            // Uses the same pattern for rotations; only parms[0] is read and any further elements
            // are ignored.
            DelegateSupport.RegisterActionType<Transform, Quaternion>(new Func<object, object[], Delegate, object>((target, parms, @delegate) =>
            {
                ((Action<Transform, Quaternion>) @delegate)((Transform) target, (Quaternion) parms[0]);
                return null;
            }));

            // Registered against Renderer rather than MeshRenderer, so any Renderer subtype passes
            // the target cast.
            DelegateSupport.RegisterActionType<Renderer, bool>(new Func<object, object[], Delegate, object>((target, parms, @delegate) =>
            {
                ((Action<Renderer, bool>) @delegate)((Renderer) target, (bool) parms[0]);
                return null;
            }));

            DelegateSupport.RegisterActionType<ParticleSystem, bool>(new Func<object, object[], Delegate, object>((target, parms, @delegate) =>
            {
                ((Action<ParticleSystem, bool>) @delegate)((ParticleSystem) target, (bool) parms[0]);
                return null;
            }));

            DelegateSupport.RegisterActionType<Collider, bool>(new Func<object, object[], Delegate, object>((target, parms, @delegate) =>
            {
                ((Action<Collider, bool>) @delegate)((Collider) target, (bool) parms[0]);
                return null;
            }));

            // Here parms[0] must be a boxed float exactly: a boxed double 1.0 or int 1 fails the
            // unbox and throws.
            DelegateSupport.RegisterActionType<Collider, float>(new Func<object, object[], Delegate, object>((target, parms, @delegate) =>
            {
                ((Action<Collider, float>) @delegate)((Collider) target, (float) parms[0]);
                return null;
            }));

            DelegateSupport.RegisterActionType<MeshCollider, bool>(new Func<object, object[], Delegate, object>((target, parms, @delegate) =>
            {
                ((Action<MeshCollider, bool>) @delegate)((MeshCollider) target, (bool) parms[0]);
                return null;
            }));

            // The argument is a reference cast to Mesh, so a null parms[0] passes through as a
            // null mesh instead of throwing.
            DelegateSupport.RegisterActionType<MeshCollider, Mesh>(new Func<object, object[], Delegate, object>((target, parms, @delegate) =>
            {
                ((Action<MeshCollider, Mesh>) @delegate)((MeshCollider) target, (Mesh) parms[0]);
                return null;
            }));

            // Function wrappers never read parms; the getter's Vector2 result comes back boxed as
            // object and callers must unbox it.
            DelegateSupport.RegisterFunctionType<UIElement, Vector2>(new Func<object, object[], Delegate, object>((target, parms, @delegate) =>
            {
                return ((Func<UIElement, Vector2>)@delegate)((UIElement)target);
            }));
            
            // Follows the same pattern as the Vector2 getter, this time for a Vector3 result.
            DelegateSupport.RegisterFunctionType<UIElement, Vector3>(new Func<object, object[], Delegate, object>((target, parms, @delegate) =>
            {
                return ((Func<UIElement, Vector3>)@delegate)((UIElement)target);
            }));
	
            // Support UnityEngine.Transform setters:

            DelegateSupport.RegisterSetMethod<Transform>("localPosition", delegate(object target, object[] parms)
            {
                ((Transform) target).localPosition = (Vector3) parms[0];
                // Setter delegates take (target, parms) without a Delegate argument, assign the
                // property directly and return null.
                return null;
            });

            DelegateSupport.RegisterSetMethod<Transform>("localRotation", delegate(object target, object[] parms)
            {
                ((Transform) target).localRotation = (Quaternion) parms[0];
                return null;
            });

            DelegateSupport.RegisterSetMethod<Transform>("localScale", delegate(object target, object[] parms)
            {
                ((Transform) target).localScale = (Vector3) parms[0];
                return null;
            });	
	
            // Support UnityEngine.MeshRenderer setters:

            DelegateSupport.RegisterSetMethod<MeshRenderer>("receiveShadows", delegate(object target, object[] parms)
            {
                ((Renderer) target).receiveShadows = (bool) parms[0];
                // Registered under MeshRenderer but cast to its base Renderer; the value must be a
                // boxed bool.
                return null;
            });
            
            DelegateSupport.RegisterSetMethod<MeshRenderer>("shadowCastingMode", delegate(object target, object[] parms)
            {
                ((Renderer) target).shadowCastingMode = (UnityEngine.Rendering.ShadowCastingMode) parms[0];
                return null;
            });

            // Accepts either form: a bool maps true to ShadowCastingMode.On and false to Off, and
            // any other value is cast straight to ShadowCastingMode.
            DelegateSupport.RegisterSetMethod<MeshRenderer>("castShadows", delegate (object target, object[] parms)
            {
                //Deprecated {Use UnityEngine.Rendering.ShadowCastingMode}
                var obj = parms[0];
                // GetType is called with no null check, so a null parms[0] throws
                // NullReferenceException; for example, false becomes Off, while a boxed
                // ShadowCastingMode.TwoSided passes through unchanged.
                var shadowCastingMode = (obj.GetType() == typeof(bool) ? ((bool)obj ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off) : (UnityEngine.Rendering.ShadowCastingMode)obj);
                ((Renderer)target).shadowCastingMode = (UnityEngine.Rendering.ShadowCastingMode) shadowCastingMode;
                return null;
            });

            //Collider Generics
            var revService = new Func<object, object[], object>(delegate (object target, object[] parms) { ((Collider)target).enabled = (bool)parms[0]; return null; });
            // One delegate instance serves both collider types because it casts to their shared
            // Collider base; the two registrations differ only in their type key.
            DelegateSupport.RegisterSetMethod<BoxCollider>("enabled", revService);
            DelegateSupport.RegisterSetMethod<MeshCollider>("enabled", revService);
            // Shares one delegate in the same way, keyed separately for BoxCollider and
            // MeshCollider.
            var revService2 = new Func<object, object[], object>(delegate (object target, object[] parms) { ((Collider)target).isTrigger = (bool)parms[0]; return null; });
            DelegateSupport.RegisterSetMethod<BoxCollider>("isTrigger", revService2);
            DelegateSupport.RegisterSetMethod<MeshCollider>("isTrigger", revService2);

            // size and center exist only on BoxCollider and take boxed Vector3 values.
            DelegateSupport.RegisterSetMethod<BoxCollider>("size", delegate(object target, object[] parms)
            {
                ((BoxCollider) target).size = (Vector3) parms[0];
                return null;
            });

            DelegateSupport.RegisterSetMethod<BoxCollider>("center", delegate(object target, object[] parms)
            {
                ((BoxCollider) target).center = (Vector3) parms[0];
                return null;
            });

			// This block runs only if forceLinkMethods is true at this point; the field
			// initializer, which sets it to false, runs before this constructor body.
			if (forceLinkMethods) // Force
			{
                //Light
                var oLight = new Light();
                // IncludeGetMethod returns its argument unchanged, so each line reads a property
                // and writes the same value back, which touches both its getter and its setter.
                oLight.intensity = IncludeGetMethod(oLight.intensity);
                oLight.range = IncludeGetMethod(oLight.range);
				//Camera
                var oCamera = new Camera();
                oCamera.fieldOfView = IncludeGetMethod(oCamera.fieldOfView);
				//Particle System
                var oPS = new ParticleSystem();				
                // EmissionModule is a struct, but Unity's module structs act as handles, so
                // assignments on this local copy reach the particle system.
                var emission = oPS.emission;
                // Rebuilds the rate as a constant MinMaxCurve from constantMax; a curve whose
                // constantMax is 10 becomes a constant rate of 10.
                emission.rate = new ParticleSystem.MinMaxCurve(IncludeGetMethod(emission.rate.constantMax));
                emission.enabled = IncludeGetMethod(emission.enabled);
                // emissionRate and enableEmission are direct ParticleSystem properties, read and
                // written back the same way.
                oPS.emissionRate = IncludeGetMethod(oPS.emissionRate);
                oPS.enableEmission = IncludeGetMethod(oPS.enableEmission);
				//BoxCollider
                var oBC = new BoxCollider();
                // Reads size and writes it back unchanged, like the lines above.
                oBC.size = IncludeGetMethod(oBC.size);
            }
        }
		
        // Helper method:
	    private static T IncludeGetMethod<T>(T obj) { return obj; }	
    }
}
