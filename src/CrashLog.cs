/*
 * Sends the game's handled errors and breadcrumbs to the log4net logger, errors at Error level and
 * breadcrumbs at Info, each prefixed "[CrashLog]".
 */
using System;
using log4net;

/// <summary>
/// The crash reporter's handle: handled errors, exceptions and breadcrumbs go to the log.
/// </summary>
public class CrashLog : MonoSingletonAuto<CrashLog>
{
	private static readonly ILog Logger = LogManager.GetLogger(typeof(CrashLog));

	public void LogHandledException(Exception exception)
	{
		Logger.Error("[CrashLog] Handled exception", exception);
	}

	public void LogHandledErrorWithTrace(string message, string stackTrace)
	{
		Logger.Error("[CrashLog] " + message + Environment.NewLine + stackTrace);
	}

	public void LogHandledError(string format, string category, params object[] args)
	{
		Logger.Error("[CrashLog] " + category + ": " + SafeFormat(format, args));
	}

	public void LeaveBreadcrumb(string format, params object[] args)
	{
		Logger.Info("[CrashLog] " + SafeFormat(format, args));
	}

	/// <summary>
	/// With no args the format comes back untouched, so braces in a plain message are never parsed;
	/// a format that string.Format rejects, such as "{1}" with one arg, is logged raw instead of
	/// throwing.
	/// </summary>
	private static string SafeFormat(string format, object[] args)
	{
		try
		{
			return args == null || args.Length == 0 ? format : string.Format(format, args);
		}
		catch (FormatException)
		{
			return format;
		}
	}
}
