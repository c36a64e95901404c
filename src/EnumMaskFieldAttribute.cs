/*
 * A Unity property attribute that carries an enum type and a horizontal indent offset for the
 * drawer that reads it.
 */
using UnityEngine;
using System;

public class EnumMaskFieldAttribute : PropertyAttribute
{
    private System.Type enumType;
    private float xIndentOffset;
    
    /// <summary>
    /// The indent offset defaults to zero when only the enum type is given.
    /// </summary>
    public EnumMaskFieldAttribute(System.Type enumType)
    {
        this.enumType = enumType;
        xIndentOffset = 0;
    }

    public EnumMaskFieldAttribute(System.Type enumType, float xIndentOffset)
    {
        this.enumType = enumType;
        this.xIndentOffset = xIndentOffset;
    }

    public System.Type EnumType
    {
        get { return enumType; }
    }

    public float XIndentOffset
    {
        get { return xIndentOffset; }
    }
}
