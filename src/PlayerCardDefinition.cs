/*
 * Card definition that adds only an integer level.
 */
using System;

[Serializable]
public class PlayerCardDefinition : CardDefinition {
	public int level;
}
