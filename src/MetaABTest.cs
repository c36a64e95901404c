using UnityEngine;

public abstract class MetaABTest
{
	public abstract void Init(float rand);

	public int GetIndex(int length, float rand)
	{
		int num = (int)Mathf.Floor((float)length * rand / 100f);
		if (num < 0)
		{
			num = 0;
		}
		if (num >= length)
		{
			num = length - 1;
		}
		return num;
	}
}
