/*
 * Serializable pair of tutorial pointer descriptions, so Unity can serialize both fields.
 */
using System;
using UnityEngine;


[Serializable]
public struct NameEntryTutorialDesc
{
    public TutorialPointerDesc desc1;

    public TutorialPointerDesc desc2;
}
