/// <summary>
/// A ticker for text values that cannot be interpolated. GetValue gives the before text until t
/// reaches 1 and the after text from then on, and GetIncrease also returns the after text.
/// </summary>
public class StringStatValueTicker : StatValueTicker
{
    private string beforeValue;
    private string afterValue;

    public StringStatValueTicker(string before, string after)
    {
        this.beforeValue = before;
        this.afterValue = after;
    }

    public override string GetValue(float t)
    {
        return t < 1f ? this.beforeValue : this.afterValue;
    }

    public override string GetIncrease()
    {
        return this.afterValue;
    }
}
