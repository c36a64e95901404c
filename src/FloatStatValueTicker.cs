/*
 * Produces interpolated and difference strings for a stat that changes between two float values
 * parsed from text.
 */
using UnityEngine;

public class FloatStatValueTicker : StatValueTicker
{
    private float beforeValue = 0;
    private float afterValue = 0;

    private FloatStatValueTicker(float before, float after)
    {
        this.beforeValue = before;
        this.afterValue = after;
    }

    /// <summary>
    /// Returns null unless both strings parse as floats under the current culture.
    /// </summary>
    public static FloatStatValueTicker TryParse(string beforeValue, string afterValue)
    {
        float beforeFloat, afterFloat;
        
        if (!float.TryParse(beforeValue, out beforeFloat))
        {
            return null;
        }
        else if (!float.TryParse(afterValue, out afterFloat))
        {
            return null;
        }
        else
        {
            return new FloatStatValueTicker(beforeFloat, afterFloat);
        }
    }

    public override string GetValue(float t)
    {
        // Lerp clamps t to 0..1, and "0.##" keeps at most two decimals: going from 1 to 2 at t =
        // 0.5 gives "1.5".
        return Mathf.Lerp(this.beforeValue, this.afterValue, t).ToString("0.##");
    }

    public override string GetIncrease()
    {
        return (afterValue - beforeValue).ToString("0.##");   
    }
}
