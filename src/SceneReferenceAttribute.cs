/*
 * Class attribute that gives a component a name suffix for reference scenes and says whether it
 * may run there.
 */
using System;
using UnityEngine;


[AttributeUsage( AttributeTargets.Class )]
public sealed class SceneReferenceAttribute : System.Attribute
{
	public SceneReferenceAttribute( string refSuffix, bool canRun )
	{
		referenceSuffix = refSuffix;
		canRunInReferenceScene = canRun;
	}
	
	
	/// <summary>
	/// Example: suffix " [X]" with canRun false gives " [X] [CANNOT RUN]". An empty suffix is
	/// returned unchanged whatever canRun is.
	/// </summary>
	public string ReferenceSuffix
	{
		get
		{
			if ( ( CanRunInReferenceScene == false ) && ( referenceSuffix != string.Empty ) )
			{
				return referenceSuffix + " [CANNOT RUN]";
			}
			return referenceSuffix;
		}
	}
	
	public bool CanRunInReferenceScene	{ get { return canRunInReferenceScene; } }
	
	
	private string	referenceSuffix;
	private bool	canRunInReferenceScene;
}
