/*
 * Turns a stat's before and after strings into a ticker that can show an intermediate value for a
 * fraction t and the difference between the two. The factory picks the first type that parses both
 * strings, and every subclass keeps the parsed values for GetValue and GetIncrease.
 */
using UnityEngine;
using I2.Loc;

public abstract class StatValueTicker {

    /// <summary>
    /// Tries an integer range, then a single integer, then a float; the first non-null result wins,
    /// and a StringStatValueTicker is constructed last, so the result is never null.
    /// </summary>
    public static StatValueTicker FindStatValueTickerForValue(string beforeValue, string afterValue)
    {
        StatValueTicker ticker = IntRangeStatValueTicker.TryParse(beforeValue, afterValue);
        if (ticker == null)
        {
            ticker = IntStatValueTicker.TryParse(beforeValue, afterValue);
        }
        if (ticker == null)
        {
            ticker = FloatStatValueTicker.TryParse(beforeValue, afterValue);
        }
        if (ticker == null)
        {
            ticker = new StringStatValueTicker(beforeValue, afterValue);
        }
        return ticker;
    }

    /// <summary>
    /// t is the fraction from before (0) to after (1); Mathf.Lerp clamps it to that range.
    /// </summary>
    public abstract string GetValue(float t);

    public abstract string GetIncrease();
}

public class IntRangeStatValueTicker : StatValueTicker
{
    int beforeMinValue;
    int beforeMaxValue;
    int afterMinValue;
    int afterMaxValue;

    private IntRangeStatValueTicker(int beforeMin, int beforeMax, int afterMin, int afterMax)
    {
        beforeMinValue = beforeMin;
        beforeMaxValue = beforeMax;
        afterMinValue = afterMin;
        afterMaxValue = afterMax;
    }

    /// <summary>
    /// Both strings must split on '-' into exactly two parts, with each part parsing as an int
    /// after trimming; "10 - 20" becomes 10 and 20.
    /// </summary>
    public static IntRangeStatValueTicker TryParse(string beforeValue, string afterValue)
    {
        // Check before value
        string[] beforeSplitValues = beforeValue.Split('-');
        // A value containing a minus sign, such as "-5-10", splits into three parts, is rejected
        // here and falls through to the next parser.
        if (beforeSplitValues.Length != 2)
        {
            return null;
        }
        // Check after value
        string[] afterSplitValues = afterValue.Split('-');
        if (afterSplitValues.Length != 2)
        {
            return null;
        }
        int beforeMin;
        if (!int.TryParse(beforeSplitValues[0].Trim(), out beforeMin))
        {
            return null;
        }
        int beforeMax;
        if (!int.TryParse(beforeSplitValues[1].Trim(), out beforeMax))
        {
            return null;
        }
        int afterMin;
        if (!int.TryParse(afterSplitValues[0].Trim(), out afterMin))
        {
            return null;
        }
        int afterMax;
        if (!int.TryParse(afterSplitValues[1].Trim(), out afterMax))
        {
            return null;
        }

        return new IntRangeStatValueTicker(beforeMin, beforeMax, afterMin, afterMax);
    }

    public override string GetValue(float t)
    {
        // Min and max are interpolated separately: before 10-20 and after 20-40 at t = 0.5 give
        // "15 - 30".
        int min = Mathf.RoundToInt(Mathf.Lerp(beforeMinValue, afterMinValue, t));
        int max = Mathf.RoundToInt(Mathf.Lerp(beforeMaxValue, afterMaxValue, t));
        return string.Format("{0:G} - {1:G}", min, max);
    }

    public override string GetIncrease()
    {
        // Before 10-20 and after 15-30 give "5 - 10"; a decrease shows as a negative number.
        int minIncrease = afterMinValue - beforeMinValue;
        int maxIncrease = afterMaxValue - beforeMaxValue;
        return string.Format("{0:G} - {1:G}", minIncrease, maxIncrease);
    }
}

public class IntStatValueTicker : StatValueTicker
{
    int beforeValue;
    int afterValue;

    private IntStatValueTicker(int before, int after)
    {
        beforeValue = before;
        afterValue = after;
    }

    /// <summary>
    /// Both strings must parse as whole ints, or null is returned and the factory moves on to the
    /// float parser.
    /// </summary>
    public static IntStatValueTicker TryParse(string beforeValue, string afterValue)
    {
        int before;
        if (!int.TryParse(beforeValue, out before))
        {
            return null;
        }
        int after;
        if (!int.TryParse(afterValue, out after))
        {
            return null;
        }

        return new IntStatValueTicker(before, after);
    }

    public override string GetValue(float t)
    {
        // Before 10, after 20 and t = 0.25 give 12.5, which is rounded to an int before display.
        int value = Mathf.RoundToInt(Mathf.Lerp(beforeValue, afterValue, t));
        return value.ToString();
    }

    public override string GetIncrease()
    {
        int valueIncrease = afterValue - beforeValue;
        return valueIncrease.ToString("G");
    }
}
