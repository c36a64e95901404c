using System.Collections.Generic;

/// <summary>
/// Keeps the last lines of the game's log, to go with a crash or feedback report.
/// </summary>
public static class EPSLogManager
{
	private const int MaxLines = 200;

	private static readonly Queue<string> lines = new Queue<string>();

	public static void Debug(object message)
	{
		Add("D", message);
	}

	public static void Info(object message)
	{
		Add("I", message);
	}

	public static void Warning(object message)
	{
		Add("W", message);
	}

	public static void Error(object message)
	{
		Add("E", message);
	}

	private static void Add(string level, object message)
	{
		lock (lines)
		{
			lines.Enqueue(level + " " + message);
			if (lines.Count > MaxLines)
			{
				lines.Dequeue();
			}
		}
	}
}
