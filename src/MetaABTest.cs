/*
 * Base for values that vary between test groups. Init chooses a variant from a roll on a 0-100
 * scale.
 */
using UnityEngine;

public abstract class MetaABTest
{
	public abstract void Init(float rand);

	public int GetIndex(int length, float rand)
	{
		// Length 3 with roll 50 gives floor(1.5) = 1, and roll 100 gives 3, which is clamped to 2.
		int index = (int)Mathf.Floor((float)length * rand / 100f);
		if (index < 0)
		{
			index = 0;
		}
		if (index >= length)
		{
			index = length - 1;
		}
		return index;
	}
}
