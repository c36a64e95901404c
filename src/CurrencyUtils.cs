using System;
using UnityEngine;

/// <summary>
/// Methods used by UI to handle Currency related calculations.
/// </summary>
public static class CurrencyUtils
{

    /// <summary>
    /// Returns the gem cost for the provided remaining time.
    /// </summary>
    public static int GetGemCostForTime( TimeSpan remainingTime )
    {
        // Rounds up, so a partial unit costs a whole gem. With 10 minutes per gem, 25 minutes
        // costs 3 gems and zero time costs 0.
        int gemValue = Mathf.CeilToInt((float)(remainingTime.TotalMinutes / MetaConstsManager.metaConsts.minutesPerGemConversion));
        return gemValue;
    }
}
