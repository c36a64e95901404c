/*
 * Serializable width and height pair with exact equality operators, Equals overloads, a XOR hash
 * and a near-equality test.
 */
using System;
using UnityEngine;


[Serializable]
public struct Size
{
	public Size( float _width = 0, float _height = 0 )
	{
		width = _width;
		height = _height;
	}
	
	
	#region constants & statics
	public static readonly Size Zero = new Size( 0, 0 );
	public static bool IsCloseTo( Size size1, Size size2 )
	{
		// Mathf.Epsilon is the smallest positive float, so this is true only when both differences
		// are exactly zero.
		if ( ( Math.Abs( size1.width - size2.width ) < Mathf.Epsilon ) && ( Math.Abs( size1.height - size2.height ) < Mathf.Epsilon ) )
		{
			return true;
		}
		return false;
	}
	#endregion


	#region overloads
	//static
	public static bool operator == ( Size size1, Size size2 )
	{
		// This uses float ==, while Equals uses float.Equals. They differ for NaN: a Size with a
		// NaN width is Equal to itself but not == to itself.
		return size1.width == size2.width && size1.height == size2.height;
	}
	
	
	public static bool operator != ( Size size1, Size size2 )
	{
		return !( size1 == size2 );
	}
	
	
	public static bool Equals( Size size1, Size size2 ) 
	{
		return size1.width.Equals( size2.width ) && size1.height.Equals( size2.height );
	}


	//object
	public override bool Equals( object o )
	{
		if ( o == null || !( o is Size ) ) 
		{
			return false;
		}

		Size s = (Size)o;
		return Size.Equals( this, s );
	}
	
	
	public bool Equals( Size value ) 
	{
		return Size.Equals( this, value );
	}
	
	
	public override int GetHashCode()
	{
		// Swapped dimensions hash alike, and equal width and height hash to 0. For example, (2,3)
		// and (3,2) collide.
		return width.GetHashCode() ^ height.GetHashCode();
	}
	#endregion

	
	#region data
	public float width;
    public float height;
	#endregion

	
}
