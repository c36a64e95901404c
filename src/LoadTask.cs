using System;

/// <summary>
/// One data source loaded at start-up: EnumerateData says how many enumerations it takes, and LoadData requests its
/// files from the backend.
/// </summary>
public class LoadTask
{
	public enum EnumerationComplete
	{
		None,
		One
	}

	public readonly string Name;

	private readonly Func<int> enumerate;

	private readonly Action load;

	public LoadTask(string name, Func<int> enumerate, Action load)
	{
		Name = name;
		this.enumerate = enumerate;
		this.load = load;
	}

	/// <summary>Starts the load; returns the number of enumerations it takes.</summary>
	public int Start()
	{
		int enumerations = enumerate();
		load();
		return enumerations;
	}
}
