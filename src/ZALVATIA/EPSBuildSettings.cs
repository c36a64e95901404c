using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// What kind of build this is: a development build with sandbox analytics.
	/// </summary>
	public static class EPSBuildSettings
	{
		public static readonly bool AnalyticsProduction = false;

		public static readonly bool RetailBuild = false;

		public static readonly int BuildTypeIndex = 0;

		public static readonly string AndroidGooglePublicKey = string.Empty;

		public static string getVersionString(bool bytesOnly)
		{
			return Application.version;
		}
	}
}
