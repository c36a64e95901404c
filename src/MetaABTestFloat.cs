/*
 * Float value under test. It takes variants from a '?'-separated string or a single number and
 * stores them as Efloat. Init picks one from the roll, and the float conversion and ToString read
 * the chosen value.
 */
using System.Globalization;
using EData;

public class MetaABTestFloat : MetaABTest
{
	private Efloat value;

	private Efloat[] data;

	public MetaABTestFloat(string val)
	{
		string[] values = val.Split('?');
		data = new Efloat[values.Length];
		for (int i = 0; i < values.Length; i++)
		{
			// Invariant culture makes "1.5?2.5" parse with '.' as the decimal point whatever the
			// device locale.
			data[i] = float.Parse(values[i], CultureInfo.InvariantCulture);
		}
	}

	public MetaABTestFloat(int val)
	{
		data = new Efloat[1] { val };
	}

	public MetaABTestFloat(float val)
	{
		data = new Efloat[1] { val };
	}

	public MetaABTestFloat(double val)
	{
		// A double is narrowed to float before being stored.
		data = new Efloat[1] { (float)val };
	}

	public static implicit operator MetaABTestFloat(string val)
	{
		return new MetaABTestFloat(val);
	}

	public static implicit operator MetaABTestFloat(int val)
	{
		return new MetaABTestFloat(val);
	}

	public static implicit operator MetaABTestFloat(float val)
	{
		return new MetaABTestFloat(val);
	}

	public static implicit operator MetaABTestFloat(double val)
	{
		return new MetaABTestFloat(val);
	}

	public static implicit operator float(MetaABTestFloat obj)
	{
		return obj.value;
	}

	public override string ToString()
	{
		return ((float)this).ToString();
	}

	public override void Init(float rand)
	{
		if (data.Length != 0)
		{
			value = data[GetIndex(data.Length, rand)];
		}
	}
}
