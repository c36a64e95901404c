/*
 * Holds the achievement data loaded from server files, decides when achievements progress or
 * complete, and reports results to the social helper. LoadData fills the trigger, template and
 * category lists; the template callback then fetches the ID remap and syncs achievements whose
 * cards the profile already holds. Game events go from TriggerEvent to EvaluateAchievment, which
 * reads parameters from InformationMananager and reports a progress step. UnlockServerAchievement
 * validates a collect with the server and marks the achievement complete. CompletedAchievements is
 * built lazily from the templates and the profile's cards, and it holds the per-ID state the UI
 * reads through GetAchievementObjectForID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;
using UnityEngine.SceneManagement;
using log4net;

public class AchievementManager
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(AchievementManager));

    private static AchievementManager m_inst;

    private List<AchievementTemplate> AchievementList = new List<AchievementTemplate>();
    private List<AchievementTrigger> AchievementTriggers = new List<AchievementTrigger>();

    public AchievementChain[] AchievementCategories;
    private IdMap[] IdRemapInfo;

    public AchievementInformationManager InformationMananager;
    /// <summary>
    /// Keyed by template ID for every template, not only finished ones. Complete marks those whose
    /// AchievementCardID the profile owns or that the server has validated.
    /// </summary>
    Dictionary<string, AchievementObject> CompletedAchievements;

    public AchievementManager()
    {
        if (InformationMananager == null)
        {
            InformationMananager = new AchievementInformationManager();
        }
    }

    // main instance property
    public static AchievementManager Instance => m_inst ?? (m_inst = new AchievementManager());

    public int EnumerateData()
    {
        return 1;
    }

    public static void Init()
    {
        if (m_inst == null)
        {
            m_inst = new AchievementManager();
        }
    }

    /// <summary>
    /// Each file fills its field in its own callback. Nothing here orders the three requests, so
    /// code reading one list cannot assume another has arrived.
    /// </summary>
    public void LoadData()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("AchievementTriggers.JSON", (data) =>
                {
                    AchievementTriggers = EPSJson.ToObject<List<AchievementTrigger>>(data, EPSJson.JsonLib.LitJson);
                }
            );

        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("AchievementTemplates.JSON", (data) =>
            {
                AchievementList = EPSJson.ToObject<List<AchievementTemplate>>(data, EPSJson.JsonLib.LitJson);
                // The remap is requested only after the templates arrive, since
                // SyncCompletedAchievements walks AchievementList.
                getPlatformIDRemapInfo(SyncCompletedAchievements);
            }
        );

        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("AchievementCategories.JSON", (data) =>
            {
                AchievementCategories = EPSJson.ToObject<AchievementChain[]>(data, EPSJson.JsonLib.LitJson);
            }
        );
    }

    /// <summary>
    /// Passes the GooglePlay entry's keys to the social helper; entries for other platforms are
    /// ignored.
    /// </summary>
    private void getPlatformIDRemapInfo(Action onComplete = null)
    {
        //Grab the information from the server!
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("AchievementIdRemap.JSON", (data) =>
            {
                IdRemapInfo = EPSJson.ToObject<IdMap[]>(data, EPSJson.JsonLib.LitJson);

                foreach (var id in IdRemapInfo)
                {
                    if (id.Platform == "GooglePlay")
                    {
                        MonoSingleton<EPSUnitySocialHelper>.Instance.SetAchievementRemaps(id.Keys);
                    }
                }

                if (onComplete != null)
                {
                    onComplete.Invoke();
                }
            });
    }

    /// <summary>
    /// Rebuilds the dictionary from AchievementList, so it must run after the templates load, or
    /// later lookups by ID throw KeyNotFoundException. A duplicate template ID makes Add throw.
    /// </summary>
    private void LoadCompletedAchievements()
    {
        CompletedAchievements = new Dictionary<string, AchievementObject>();

        foreach (AchievementTemplate ach in AchievementList)
        {
            AchievementObject achO = new AchievementObject(ach);

            if (MonoSingletonAuto<ProfileManager>.Instance.cards.Any(a => a.FID == ach.AchievementCardID))
            {
                achO.Complete = true;
            }

            CompletedAchievements.Add(ach.ID, achO);
            SyncCompletedAchievements();
        }
    }

    /// <summary>
    /// Reports 1 of 1 for each template whose card the profile holds.
    /// </summary>
    public void SyncCompletedAchievements()
    {
        foreach (AchievementTemplate ach in AchievementList)
        {
            if (MonoSingletonAuto<ProfileManager>.Instance.cards.Any(a => a.FID == ach.AchievementCardID))
            {
                MonoSingleton<EPSUnitySocialHelper>.Instance.ReportAchievementProgress(ach.ID, 1, 1, null);
            }
        }
    }

    /// <summary>
    /// Every trigger whose EVENT_ID matches is used, and each achievement it lists is evaluated. An
    /// ID listed under two matching triggers is therefore evaluated twice.
    /// </summary>
    public void TriggerEvent(AchievementEvent achievementEvent)
    {
        IEnumerable<AchievementTrigger> q = AchievementTriggers.Where(n => n.EVENT_ID == achievementEvent.EventId);

        foreach (AchievementTrigger achievement in q)
        {
            foreach (string achID in achievement.ACHIEVEMENT_IDS)
            {
                EvaluateAchievment(achID);
            }
        }
    }

    /// <summary>
    /// Completed achievements are skipped, and an unknown ID is only logged. Otherwise parameters
    /// are refreshed and the current step is reported against MaxStages.
    /// </summary>
    public void EvaluateAchievment(string achID)
    {
        if (CompletedAchievements == null)
        {
            LoadCompletedAchievements();
        }

        AchievementTemplate t;
        bool isValid = GetAchievementTemplate(achID, out t);

        if (isValid && CompletedAchievements[achID].Complete == false)
        {
            InformationMananager.UpdateValues();

            int currentStep = ExtractProgressValue(t);

            ProgressAchievement(currentStep, t.MaxStages, t.ID, t);
        }
        else if (!isValid)
        {
            logger.ErrorFormat("Achievement trigger can not find matching achievement of ID {0}", achID);
        }
    }

    /// <summary>
    /// Each entry of Template.Params is a key into AchievementParameters or, if no such key exists,
    /// a literal. GreaterThan and Equals compare the two as floats: Params ["wins", "10"] with wins
    /// = 12 gives 12 &gt; 10, which is true. IsTrue and IsFalse parse the first entry as a bool. A
    /// value that fails to parse throws FormatException, and an unknown CompareMethod throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public bool EvaluateEvent(AchievementTemplate Template)
    {
        bool ask = false;

        InformationMananager.UpdateValues();

        switch (Template.CompareMethod)
        {
            case CompareType.NoCondition:
                ask = true;
                break;
            case CompareType.GreaterThan:
                object param0;
                if (!(TryAssignValue(Template.Params[0], out param0)))
                {
                    param0 = Template.Params[0];
                }
                object param1;
                if (!(TryAssignValue(Template.Params[1], out param1)))
                {
                    param1 = Template.Params[1];
                }

                float fparam1 = float.Parse(param1.ToString());
                float fparam0 = float.Parse(param0.ToString());

                if (fparam0 > fparam1)
                {
                    ask = true;
                }
                break;
            case CompareType.Equals:
                object param00 = null;
                if (!(TryAssignValue(Template.Params[0], out param00)))
                {
                    param00 = Template.Params[0];
                }
                object param11 = null;
                if (!(TryAssignValue(Template.Params[1], out param11)))
                {
                    param11 = Template.Params[1];
                }
                float fparam11 = float.Parse(param11.ToString());
                float fparam00 = float.Parse(param00.ToString());

                if (fparam00 == fparam11)
                {
                    ask = true;
                }
                break;
            case CompareType.IsTrue:
                object param000 = null;
                if (!(TryAssignValue(Template.Params[0], out param000)))
                {
                    param000 = Template.Params[0];
                }

                if (bool.Parse(param000.ToString()))
                {
                    ask = true;
                }
                break;
            case CompareType.IsFalse:
                object param001 = null;
                if (!(TryAssignValue(Template.Params[0], out param001)))
                {
                    param001 = Template.Params[0];
                }

                if (bool.Parse(param001.ToString()) == false)
                {
                    ask = true;
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return ask;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an ID that has no template.
    /// </summary>
    public AchievementObject GetAchievementObjectForID(string ID)
    {
        if (CompletedAchievements == null)
        {
            LoadCompletedAchievements();
        }

        return CompletedAchievements[ID];
    }

    /// <summary>
    /// Without a ProgressValue key, the step is 1 when the condition holds and 0 otherwise. With a
    /// key, the named parameter must exist and parse as an int; if it does not parse, the error is
    /// logged and 0 is returned.
    /// </summary>
    int ExtractProgressValue(AchievementTemplate Template)
    {
        int progress = 0;
        Dictionary<string, object> d = InformationMananager.AchievementParameters;

        if (Template.ProgressValue == null)
        {
            return EvaluateEvent(Template) ? 1 : 0;
        }

        bool isValid = int.TryParse(d[Template.ProgressValue].ToString(), out progress);

        if (!isValid)
        {
            logger.ErrorFormat("failed to progress achievement {0} with value {1}. Could not parse to int", Template.ID, progress);
            return 0;
        }

        return progress;
    }

    /// <summary>
    /// Asks the profile service to validate the unlock, and the reply carries the verdict as the
    /// first string in Strs. True reports 1 of 1, marks the object complete and calls onSucceedDel.
    /// False shows the failure popup and calls onFailedDel. An error flagged by the request calls
    /// onFailedDel without the popup.
    /// </summary>
    public void UnlockServerAchievement(AchievementTemplate achievement, Action onSucceedDel,Action onFailedDel = null)
    {
        bool isValid = false;
        MonoSingletonAuto<ProfileManager>.Instance.RequestValidateAchievement(achievement.ID, achievement.AchievementCardID,
            error =>
            {
                if (error && onFailedDel != null)
                {
                    onFailedDel();
                }
            },

            line =>
            {
                var result = LitJson.JsonMapper.ToObject<string[]>(line["Strs"].ToJson());
                isValid = Boolean.Parse(result[0].ToString());

                if (isValid)
                {
                    RegisterAchievementProgress(achievement.ID, 1, 1, null);
                    CompletedAchievements[achievement.ID].Complete = true;

                    if (onSucceedDel != null)
                    {
                        onSucceedDel();
                    }
                }
                else
                {
                    PopupManager.LaunchPopup(
                        GenericPopup.LaunchOneButtonPopup(
                            LocalisationManager.Instance.LookupString("achievement.failed.title"),
                            LocalisationManager.Instance.LookupString("achievement.failed.body"),
                            "Ok"));

                    if (onFailedDel != null)
                    {
                        onFailedDel();
                    }
                }

                return;
            });
    }

    /// <summary>
    /// Rebuilds CompletedAchievements from the profile on each call. It then counts incomplete
    /// achievements whose condition holds now, using EvaluateEvent rather than the progress value.
    /// </summary>
    public int CountAchievementsReadyToCollect()
    {
        int CompleteCount = 0;

        LoadCompletedAchievements();

        foreach (KeyValuePair<string, AchievementObject> kv in CompletedAchievements)
        {
            if (!kv.Value.Complete && EvaluateEvent(kv.Value.Template))
            {
                CompleteCount++;
            }
        }

        return CompleteCount;
    }

    private void ProgressAchievement(int currentStep, int maxStep, string achievementID, AchievementTemplate achievement)
    {
        RegisterAchievementProgress(achievementID, currentStep, maxStep, (success) => { });
    }


    /// <summary>
    /// Linear search that returns the first template with the ID. On a miss, the out value is an
    /// empty template and the result is false.
    /// </summary>
    private bool GetAchievementTemplate(string ID, out AchievementTemplate outTemplate)
    {
        foreach (var a in AchievementList)
        {
            if (a.ID == ID)
            {
                outTemplate = a;
                return true;
            }
        }

        outTemplate = new AchievementTemplate();
        return false;
    }

    private bool TryAssignValue(string key, out object Obj)
    {
        Dictionary<string, object> d = InformationMananager.AchievementParameters;

        if (d.ContainsKey(key))
        {
            Obj = d[key];
            return true;
        }

        Obj = null;
        return false;
    }

    private void RegisterAchievementProgress(string achievementId, double progress, EPSUnitySocialHelper.ReportAchievementDelegate onReport)
    {
        MonoSingleton<EPSUnitySocialHelper>.Instance.ReportAchievementProgress(achievementId, progress, onReport);
    }

    /// <summary>
    /// Forwards a step count, such as 3 of 5, to the social helper.
    /// </summary>
    public void RegisterAchievementProgress(string achievementId, int newStep, int maxStep, EPSUnitySocialHelper.ReportAchievementDelegate onReport)
    {
        MonoSingleton<EPSUnitySocialHelper>.Instance.ReportAchievementProgress(achievementId, newStep, maxStep, onReport);
    }

    public void ShowNativeAchievements()
    {
        MonoSingleton<EPSUnitySocialHelper>.Instance.ShowAchievementUI();
    }
}
