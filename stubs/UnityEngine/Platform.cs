// Stand-in for UnityEngine quality and platform services (QualitySettings and its enums, AndroidJavaObject,
// AndroidJavaClass): quality settings are held as set; there is no Java VM, so Java calls give default values (a
// call whose result is a Java object gives a blank one, so chained calls go on).
using System;

namespace UnityEngine
{
    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }
    public enum BlendWeights { OneBone = 1, TwoBones = 2, FourBones = 4 }
    public enum ShadowProjection { CloseFit = 0, StableFit = 1 }
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

    public static class QualitySettings
    {
        private static int level = 2;

        public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };

        public static int pixelLightCount { get; set; } = 1;
        public static int masterTextureLimit { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int antiAliasing { get; set; }
        public static bool softVegetation { get; set; }
        public static ShadowProjection shadowProjection { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int shadowCascades { get; set; } = 1;
        public static float shadowDistance { get; set; } = 40f;
        public static BlendWeights blendWeights { get; set; } = BlendWeights.TwoBones;
        public static int vSyncCount { get; set; } = 1;
        public static float lodBias { get; set; } = 1f;
        public static int maximumLODLevel { get; set; }
        public static int particleRaycastBudget { get; set; } = 256;

        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        /// <summary>
        /// Only the clamped index is kept, so -3 gives 0 and 9 gives 5, and the other properties
        /// keep their values, whereas Unity applies the chosen level's settings to them.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Math.Max(0, Math.Min(names.Length - 1, index)); }
        public static void IncreaseLevel() { SetQualityLevel(level + 1); }
        public static void IncreaseLevel(bool applyExpensiveChanges) { SetQualityLevel(level + 1); }
        public static void DecreaseLevel() { SetQualityLevel(level - 1); }
        public static void DecreaseLevel(bool applyExpensiveChanges) { SetQualityLevel(level - 1); }
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { ClassName = className; }

        protected AndroidJavaObject() { }

        protected string ClassName { get; set; }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return Blank<T>(methodName); }
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return Blank<T>(methodName); }
        public T Get<T>(string fieldName) { return Blank<T>(fieldName); }
        public void Set<T>(string fieldName, T val) { }
        public T GetStatic<T>(string fieldName) { return Blank<T>(fieldName); }

        private static T Blank<T>(string member)
        {
            // A blank Java object takes the member name as its class name, so calls made on it
            // also run nothing.
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(member);
            if (typeof(T) == typeof(AndroidJavaClass)) return (T)(object)new AndroidJavaClass(member);
            return default(T);
        }
        public void SetStatic<T>(string fieldName, T val) { }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { ClassName = className; }
    }

    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface) { }
    }
}
