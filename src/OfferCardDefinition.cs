/*
 * Serializable card definition that adds offer type and duration strings.
 */
using System;

[Serializable]
public class OfferCardDefinition : CardDefinition
{
	public string offerType;

	public string offerDuration;
}
