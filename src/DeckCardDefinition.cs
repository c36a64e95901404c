/*
 * Serializable card definition that adds no fields to its base.
 */
using System;

[Serializable]
public class DeckCardDefinition : CardDefinition
{
}
