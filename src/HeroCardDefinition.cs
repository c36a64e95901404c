/*
 * Serializable hero card definition that adds tower names, ability text and an icon.
 */
using System;

[Serializable]
public class HeroCardDefinition : GameCardDefinition
{
	public string frontTower;

	public string backTower;

	public string localisedAbilityName;

	public string localisedabilityDesc;

	public string iconName;
}
