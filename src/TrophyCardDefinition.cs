/*
 * A trophy card's definition; it adds nothing to CardDefinition.
 */
using System;

[Serializable]
public class TrophyCardDefinition : CardDefinition
{
}
