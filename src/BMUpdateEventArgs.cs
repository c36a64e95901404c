/*
 * Event argument wrappers carrying a black market offer update or bonus-claim update to
 * subscribers.
 */
using System;

public class BMUpdateEventArgs: EventArgs
{
	public BlackMarketUpdate update { get; set; }
}

public class BMClaimBonusEventArgs: EventArgs
{
	public BMClaimBonusUpdate update { get; set; }
}
