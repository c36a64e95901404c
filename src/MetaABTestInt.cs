/// <summary>
/// Integer value under test. A '?'-separated string such as "10?20?30" gives one variant per part,
/// parsed with the current culture, and an int gives a single variant. Init picks one from the
/// roll; before that, the value reads as 0.
/// </summary>
public class MetaABTestInt : MetaABTest
{
	private int value;

	private int[] data;

	public MetaABTestInt(string val)
	{
		string[] values = val.Split('?');
		data = new int[values.Length];
		for (int i = 0; i < values.Length; i++)
		{
			data[i] = int.Parse(values[i]);
		}
	}

	public MetaABTestInt(int val)
	{
		data = new int[1] { val };
	}

	public static implicit operator MetaABTestInt(string val)
	{
		return new MetaABTestInt(val);
	}

	public static implicit operator MetaABTestInt(int val)
	{
		return new MetaABTestInt(val);
	}

	public static implicit operator int(MetaABTestInt obj)
	{
		return obj.value;
	}

	public override string ToString()
	{
		return ((int)this).ToString();
	}

	public override void Init(float rand)
	{
		if (data.Length != 0)
		{
			value = data[GetIndex(data.Length, rand)];
		}
	}
}
