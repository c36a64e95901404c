/*
 * A tower card's definition; it adds nothing to GameCardDefinition.
 */
using System;

[Serializable]
public class TowerCardDefinition : GameCardDefinition
{
}
