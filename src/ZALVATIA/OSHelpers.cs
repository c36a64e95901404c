using UnityEngine;
using System;

namespace ZALVATIA
{
  public static class OSHelpers
  {
    public static OSType GetOperatingSystem()
    {
      // Mobile and Windows Store players are identified from Unity's platform. Everything else
      // falls back to the runtime's OS report.
      switch (Application.platform)
      {
        case RuntimePlatform.IPhonePlayer:
          return OSType.IOS;

        case RuntimePlatform.Android:
          return OSType.Android;

        case RuntimePlatform.WSAPlayerX86:
        case RuntimePlatform.WSAPlayerX64:
        case RuntimePlatform.WSAPlayerARM:
          return OSType.WSAPlayer;

        default:
          OperatingSystem opsys = System.Environment.OSVersion;
          switch (opsys.Platform)
          {
            case PlatformID.Win32NT:
            case PlatformID.Win32S:
            case PlatformID.Win32Windows:
            case PlatformID.WinCE:
              {
                // NT major version 6 covers Vista and 7, and anything newer also maps to
                // WindowsVista7. Version 5.x and below map to WindowsXP.
                return (opsys.Version.Major >= 6 ? OSType.WindowsVista7 : OSType.WindowsXP);
              }

            case PlatformID.Unix:
              string unityos = SystemInfo.operatingSystem;
              // Mono can report macOS as Unix, so Unity's OS string tells them apart.
              if (unityos.StartsWith("Mac OS"))
              {
                return OSType.MacOS;
              }
              else
              {
                return OSType.Unix;
              }

            case PlatformID.MacOSX:
              return OSType.MacOS;

            default:
              // Any other platform id is treated as WebPlayer.
              return OSType.WebPlayer;
          }
      }
    }

    // Returns the path of the user's Log folder for the current
    // platform, or in ambiguous (e.g. web player) circumstances simply
    // a hidden folder in the home directory.
    // NO TRAILING DELIMITER!
    // Programmers are responsible for appending delimiters as necessary, such as for image files.

    public static string GetLogDirectory(OSType type)
    {
      // Tries HOME, then TMP, then the working directory. Only the MacOS and default cases use
      // sDir.
      string sDir = System.Environment.GetEnvironmentVariable("HOME");
      if (string.IsNullOrEmpty(sDir))
      {
        sDir = System.Environment.GetEnvironmentVariable("TMP");
        if (string.IsNullOrEmpty(sDir))
        {
          sDir = "."; // Use this directory if nothing good found
        }
      }

      // Folder name shared by every platform branch below, joined with an underscore.
      string teamProject = ProjectGlobals.CompanyName + "_" + ProjectGlobals.ProjectName;

      switch (type)
      {
        case OSType.MacOS:
          {
            return sDir + "/Library/Logs/" + teamProject;
          }

        case OSType.WindowsXP:
          {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "/" + teamProject + "/Logs";
          }

        case OSType.WindowsVista7:
          {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "/" + teamProject + "/Logs";
          }

        case OSType.IOS:
          {
            // Hacking out "/Data" and the app bundle folder from dataPath.
            string logDir = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
            logDir = logDir.Substring(0, logDir.LastIndexOf('/'));
            return logDir + "/Documents/Logs";
          }

        case OSType.Android:
          {
            // Hacking out "/files" which we get with persistentDataPath.
            string logDir = Application.persistentDataPath;
            // Drops the last path segment. A path without '/' makes LastIndexOf return -1, and
            // Substring then throws.
            logDir = logDir.Substring(0, logDir.LastIndexOf('/'));
            return logDir + "/Logs";
          }

        case OSType.WP8Player:
          {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "/" + teamProject + "/Logs";
          }

        case OSType.WSAPlayer:
          {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "/" + teamProject + "/Logs";
          }

        default:
          {
            // Be conservative and place logs in a regular visible place in our home dir.
            return sDir + "/." + teamProject;
          }
      }
    }

    public enum OSType
    {
      WebPlayer,
      WindowsXP,
      WindowsVista7,
      MacOS,
      Unix,
      IOS,
      Android,
      WP8Player,
      WSAPlayer,
    }
  }
}
