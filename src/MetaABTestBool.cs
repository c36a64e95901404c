/// <summary>
/// Boolean value under test. A string such as "true?false" gives one variant per '?'-separated part
/// and a bool gives a single variant; Init picks the variant from the roll. Before Init runs,
/// converting to bool yields false.
/// </summary>
public class MetaABTestBool : MetaABTest
{
	private bool value;

	private bool[] data;

	public MetaABTestBool(string val)
	{
		string[] values = val.Split('?');
		data = new bool[values.Length];
		for (int i = 0; i < values.Length; i++)
		{
			data[i] = bool.Parse(values[i]);
		}
	}

	public MetaABTestBool(bool val)
	{
		data = new bool[1] { val };
	}

	public static implicit operator MetaABTestBool(string val)
	{
		return new MetaABTestBool(val);
	}

	public static implicit operator MetaABTestBool(bool val)
	{
		return new MetaABTestBool(val);
	}

	public static implicit operator bool(MetaABTestBool obj)
	{
		return obj.value;
	}

	public override string ToString()
	{
		return ((bool)this).ToString();
	}

	public override void Init(float rand)
	{
		if (data.Length != 0)
		{
			value = data[GetIndex(data.Length, rand)];
		}
	}
}
