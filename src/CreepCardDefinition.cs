/*
 * Creep card definition that adds a creep type string and passes it through the global string
 * cache after deserialization.
 */
using System;
using UnityEngine;

[Serializable]
public class CreepCardDefinition : GameCardDefinition, ISerializationCallbackReceiver
{
	public string creepType;

	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
		base.OnAfterDeserialize();
		creepType = GlobalStringCache.String(creepType, typeof(CreepCardDefinition), "creepType");
	}
}
