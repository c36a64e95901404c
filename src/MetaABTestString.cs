/// <summary>
/// String value under test. The text is split on '?' into variants with no parsing, and Init picks
/// one from the roll; before that, the conversion and ToString yield null.
/// </summary>
public class MetaABTestString : MetaABTest
{
	private string value;

	private string[] data;

	public MetaABTestString(string val)
	{
		data = val.Split('?');
	}

	public static implicit operator MetaABTestString(string val)
	{
		return new MetaABTestString(val);
	}

	public static implicit operator string(MetaABTestString obj)
	{
		return obj.value;
	}

	public override string ToString()
	{
		return (string)this;
	}

	public override void Init(float rand)
	{
		if (data.Length != 0)
		{
			value = data[GetIndex(data.Length, rand)];
		}
	}
}
