/*
 * Broadcasts animator commands to every entry in animators and gathers their parameters.
 * SetTrigger, SetBool and Play pass the same argument to each animator in array order.
 * GetAllTriggers and GetAllBools walk each animator's parameter list and merge the matching
 * entries into one set.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimatorTest : MonoBehaviour
{

    public Animator[] animators;
    public string[] PlayableStates;

    public void SetTrigger( string trigger )
    {
        foreach( var animator in animators )
        {
            animator.SetTrigger( trigger );
        }
    }

    public void SetBool( string name, bool value )
    {
        foreach( var animator in animators )
        {
            animator.SetBool( name, value );
        }
    }

    public void Play( string stateName )
    {
        foreach( var animator in animators )
        {
            animator.Play( stateName );
        }
    }

    /// <summary>
    /// A trigger name found on several animators appears once, because the set drops duplicate
    /// strings.
    /// </summary>
    public HashSet<string> GetAllTriggers( )
    {
        HashSet<string> triggerSet = new HashSet<string>( );
        foreach( var animator in animators )
        {
            foreach( AnimatorControllerParameter param in animator.parameters )
            {
                if( param.type == AnimatorControllerParameterType.Trigger )
                {
                    triggerSet.Add( param.name );
                }
            }
        }
        return triggerSet;
    }

    /// <summary>
    /// AnimBool uses default struct equality, so the same bool name with the same value on two
    /// animators gives one entry, and different values give two.
    /// </summary>
    public HashSet<AnimBool> GetAllBools( )
    {
        HashSet<AnimBool> boolSet = new HashSet<AnimBool>( );
        foreach( var animator in animators )
        {
            foreach( AnimatorControllerParameter param in animator.parameters )
            {
                if( param.type == AnimatorControllerParameterType.Bool )
                {
                    boolSet.Add( new AnimBool
                    {
                        name = param.name,
                        value = animator.GetBool( param.name )
                    } );
                }
            }
        }
        return boolSet;
    }

    public struct AnimBool
    {
        public string name;
        public bool value;
    }
}
