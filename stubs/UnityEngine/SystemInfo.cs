// Stand-in for UnityEngine.SystemInfo: this machine's facts as the player would report them. The device id is
// $ZEUS_DEVICE_ID, else one made on first use and kept in a file under Application.persistentDataPath, so the
// backend sees the same device from run to run.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        private static string deviceId;

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (deviceId != null) return deviceId;
                string env = Environment.GetEnvironmentVariable("ZEUS_DEVICE_ID");
                if (!string.IsNullOrEmpty(env)) return deviceId = env;
                string file = Path.Combine(Application.persistentDataPath, "device-id");
                try
                {
                    if (File.Exists(file))
                    {
                        string saved = File.ReadAllText(file).Trim();
                        if (saved.Length > 0) return deviceId = saved;
                    }
                    deviceId = Guid.NewGuid().ToString("N");
                    File.WriteAllText(file, deviceId);
                }
                catch (IOException)
                {
                    deviceId = deviceId ?? Guid.NewGuid().ToString("N");
                }
                return deviceId;
            }
        }

        public static string deviceModel => "PC";
        public static string operatingSystem => RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : "");
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency => 2000;
        public static int maxTextureSize => 4096;
    }
}
