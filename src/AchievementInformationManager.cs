using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// The player's values that achievement templates name in Params and ProgressValue: each statistic of the profile
/// (Profile.ProfileStats, by field name) and the profile's rank, logins, league and currencies.
/// </summary>
public class AchievementInformationManager
{
    public AchievementInformationManager()
    {
        AchievementParameters = new Dictionary<string, object>();
    }

    public Dictionary<string, object> AchievementParameters { get; private set; }

    /// <summary>Reads the current values from the player's profile.</summary>
    public void UpdateValues()
    {
        if (!MonoSingletonAuto<ProfileManager>.ValidInstance())
        {
            return;
        }

        ProfileManager profileManager = MonoSingletonAuto<ProfileManager>.Instance;
        Profile profile = profileManager.GetProfile();
        if (profile == null)
        {
            return;
        }

        if (profile.Stats != null)
        {
            foreach (FieldInfo field in typeof(Profile.ProfileStats).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                AchievementParameters[field.Name] = field.GetValue(profile.Stats);
            }
        }

        AchievementParameters["PlayerRank"] = profile.PlayerRank;
        AchievementParameters["LoginCount"] = profile.LoginCount;
        AchievementParameters["LeagueRank"] = profile.LeagueRank;
        AchievementParameters["LeaguesUnlocked"] = profile.LeaguesUnlocked;
        AchievementParameters["Trophies"] = profileManager.Trophies();
        AchievementParameters["Gold"] = profileManager.Gold();
        AchievementParameters["Gems"] = profileManager.Gems();
    }
}
