/*
 * Editor extension methods that read and write a Material's shader properties by index, through
 * reflection on a type named ShaderUtil. The static constructor finds the first assembly
 * containing a type with that name and caches all of its static methods by method name. Call
 * invokes a cached method by name. The count, type and name helpers call it with the material's
 * shader. GetProperty and SetProperty first resolve the property's name and type, then use the
 * Material getter or setter that matches the type.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using UnityEditor;
using System.Linq;


public static class ShaderUtilInterface
{
	static ShaderUtilInterface()
	{
		methods = new Dictionary< string, MethodInfo >();
		// Matching is by simple type name in any namespace, taking the first assembly in load
		// order that has one.
		var utilSource = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault( a => Helper.GetLoadableTypes( a ).Any( t => t.Name == "ShaderUtil" ) );
		// If no assembly matches, the dictionary stays empty and every Call throws
		// KeyNotFoundException.
		if ( utilSource != null )
		{
			var shaderUtil = Helper.GetLoadableTypes( utilSource ).FirstOrDefault( t => t.Name == "ShaderUtil" );
			foreach( var method in shaderUtil.GetMethods( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static ) )
			{
				// Overloads share a name, so only the last one GetMethods returns is kept.
				methods[ method.Name ] = method;
			}
		}
	}

	
	public static List<Texture> GetTextures( this Material shader )
	{
		var textureList = new List<Texture>();
		int p = GetPropertyCount( shader );
		for( int i = 0; i < p; ++i )
		{
			int type = shader.GetPropertyType( i );
			if ( type == (int)ShaderUtil.ShaderPropertyType.TexEnv )
			{
				var texture = shader.GetProperty( i );
				// A property whose value is not a Texture adds null, so the list always has one
				// entry per texture property.
				textureList.Add( texture as Texture );
			}
		}

		return textureList;
	}
	
	
	public static int GetPropertyCount( this Material shader )
	{
		// Passes the material's shader, not the material itself.
		return Call< int >( "GetPropertyCount", new object[] { shader.shader } );
	}

	
	public static int GetPropertyType( this Material shader, int index )
	{
		return Call< int >( "GetPropertyType", new object[] { shader.shader, index } );
	}
	
	
	public static string GetPropertyName( this Material shader, int index )
	{
		return Call< string >( "GetPropertyName", new object[] { shader.shader, index } );
	}
	
	
	/// <summary>
	/// value must box exactly the matching type, such as a float for Range or Float. A boxed double
	/// or int throws InvalidCastException on unboxing. Property types not listed are silently
	/// ignored.
	/// </summary>
	public static void SetProperty( this Material material, int index, object value )
	{
		string name = GetPropertyName( material, index );
		int type = GetPropertyType( material, index );
        switch( (ShaderUtil.ShaderPropertyType)type )
        {
            case ShaderUtil.ShaderPropertyType.Color:		material.SetColor( name, (Color)value ); break;
            case ShaderUtil.ShaderPropertyType.Vector:		material.SetVector( name, (Vector4)value );	break;
            case ShaderUtil.ShaderPropertyType.Range:		material.SetFloat( name, (float)value );	break;
            case ShaderUtil.ShaderPropertyType.Float:		material.SetFloat( name, (float)value );	break;
            case ShaderUtil.ShaderPropertyType.TexEnv:		material.SetTexture( name, (Texture)value );	break;
        }
	}
	
	
	/// <summary>
	/// Returns the value boxed, or null for property types not handled here.
	/// </summary>
	public static object GetProperty( this Material material, int index )
	{
		string name = GetPropertyName( material, index );
		int type = GetPropertyType( material, index );
		switch( (ShaderUtil.ShaderPropertyType)type )
		{
			case ShaderUtil.ShaderPropertyType.Color:		return material.GetColor( name );
			case ShaderUtil.ShaderPropertyType.Vector:		return material.GetVector( name );
			case ShaderUtil.ShaderPropertyType.Float:		return material.GetFloat( name );
			case ShaderUtil.ShaderPropertyType.Range:		return material.GetFloat( name );
			case ShaderUtil.ShaderPropertyType.TexEnv:		return material.GetTexture( name );
		}
		return null;
	}

	
	public static T Call<T>( string name, params object[] parameters )
	{
		// T must match the invoked method's return type exactly, because the cast unboxes.
		return ( T ) methods[ name ].Invoke( null, parameters );
	}

	
	public static Dictionary< string, MethodInfo > methods;
}
