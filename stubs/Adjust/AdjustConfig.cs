// Stand-in for the Adjust SDK (com.adjust.sdk.AdjustConfig): keeps the app token, environment and the attribution
// delegate UserAcquisition gives it. The environment is the game's com.adjust.sdk.AdjustEnvironment
// (src/com/adjust/sdk/IAdjust.cs), which this assembly cannot name, so it is taken and kept as an Enum.
using System;

namespace com.adjust.sdk
{
    public class AdjustConfig
    {
        public AdjustConfig(string appToken, Enum environment)
        {
            AppToken = appToken;
            Environment = environment;
        }

        public string AppToken { get; private set; }
        public Enum Environment { get; private set; }
        public Action<AdjustAttribution> AttributionChangedDelegate { get; private set; }
        public string SceneName { get; private set; }

        public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName)
        {
            AttributionChangedDelegate = attributionChangedDelegate;
            SceneName = sceneName;
        }
    }
}
