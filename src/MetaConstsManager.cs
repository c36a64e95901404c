/*
 * Loads the tweak file into the shared MetaConsts instance and converts durations and commodity
 * amounts into hard-currency costs. LoadData requests the file and fills metaConsts in its
 * callback. ConcreteABTests and every cost method read metaConsts, so they must run only after
 * that callback. Each cost method passes its input through PieceWiseLinear over a MetaConsts table
 * and rounds the result up.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using EData;

public static class MetaConstsManager
{
    //Structural Data Read/Write
    public static MetaConsts metaConsts;

    private static ServerDataManager.ServerResponseDataFile tweakDataResponseDelegate;

    private static Dictionary<string, int> hardCosts;

    public static int EnumerateData()
    {
        return (int)LoadTask.EnumerationComplete.One;
    }

    /// <summary>
    /// The request is asynchronous, and metaConsts stays unset until the server data callback runs.
    /// </summary>
    public static void LoadData()
    {
        //because the ebools and eints arent persistent
        EData.ECtrl.SetData(DateTime.UtcNow.Ticks ^ new System.Random().Next(1, int.MaxValue));

        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(
            MonoSingletonAuto<ProfileManager>.Instance.CreateTweakFileName(),
                (string data) =>
                {
                    metaConsts = EPSJson.ToObject<MetaConsts>(data, EPSJson.JsonLib.LitJson);

                    var root = LitJson.JsonMapper.ToObject(data);
                    var dataFields = (ICollection<string>)((IDictionary)root).Keys;
                    // Field names are compared as exact, case-sensitive text against the top-level
                    // JSON keys, and missing ones are warned about in alphabetical order.
                    var tweakFields = typeof(MetaConsts).GetFields(BindingFlags.Public | BindingFlags.Instance).Select(x => x.Name).ToList();

                    var missingFields = tweakFields.Except(dataFields).OrderBy(x => x).ToList();

                    foreach (var f in missingFields)
                    {
                        if (metaConsts.tweakWarnIgnoreFields.Contains(f))
                            continue;
                        else
                        {
                            Debug.LogWarning(string.Format("MetaConst field {0} is missing in Tweaksheet!", f));
                        }
                    }
                });
    }

    public static void ConcreteABTests()
    {
        // One value is passed to every test, so each test's Init sees the same roll.
        float value = MonoSingletonAuto<ProfileManager>.Instance.Random();

        var consts = typeof(MetaConsts).GetFields(BindingFlags.Public | BindingFlags.Instance);

        foreach (var c in consts)
        {
            var test = c.GetValue(metaConsts) as MetaABTest;
            if (test != null)
            {
                test.Init(value);
                continue;
            }

            var testList = c.GetValue(metaConsts) as MetaABTest[];
            if (testList != null)
            {
                foreach (var t in testList)
                    t.Init(value);
            }
        }
    }

    /// <summary>
    /// Maps value linearly from the span valMin..valMax onto numMin..numMax. With valMin 3600,
    /// valMax 60, numMin 20, numMax 1 and value 1800, percent is -1800 / -3540 ≈ 0.508, and the
    /// result is 20 + (-19 × 0.508) ≈ 10.34.
    /// </summary>
    private static float Lerp(float valMin, float valMax, float numMin, float numMax, float value)
    {
        float range = valMax - valMin;
        float offset = value - valMin;

        float percent = offset / range;
        float deltaRange = numMax - numMin;

        float delta = deltaRange * percent;

        float result = delta + numMin;

        return result;
    }

    /// <summary>
    /// Walks threshold/value pairs until the first threshold above the input, then interpolates
    /// between that pair and the previous one. With {60,1, 3600,20}, an input of 1800 stops at i =
    /// 2 and returns about 10.34. Inputs below the first threshold return its value, inputs at or
    /// above the last threshold return -1, and the array must have even length.
    /// </summary>
    private static float PieceWiseLinear(int value, int[] ranges)
    {
        for (int i = 0; i < ranges.Length; i += 2)
        {
            //iterate until value > range[i*2]
            if (ranges[i] > value)
            {
                return i == 0 ? ranges[i + 1] : Lerp(ranges[i], ranges[i - 2], ranges[i + 1], ranges[i - 1], value);
            }
        }

        return -1;
    }

    /// <summary>
    /// Float form of the integer version, with the same pair layout and -1 fallback.
    /// </summary>
    private static float PieceWiseLinear(float value, float[] ranges)
    {
        for (int i = 0; i < ranges.Length; i += 2)
        {
            //iterate until value > range[i*2]
            if( ranges[i] > value )
            {
                return i == 0 ? ranges[i+1] : Lerp(ranges[i], ranges[i-2], ranges[i+1], ranges[i-1], value);
            }
        }

        return -1;        
    }

    public static int TimeToHard(TimeSpan span)
    {
        // Partial seconds round up, so 1.2 seconds counts as 2.
        int totalSeconds = Mathf.CeilToInt((float)span.TotalSeconds);

        if(totalSeconds < metaConsts.freeUpgradeTime)
        {
            return 0;
        }

        float result = PieceWiseLinear(totalSeconds, metaConsts.timeToHard );

        return Mathf.CeilToInt(result);
    }

    public static int CoolTimeToHard(TimeSpan span)
    {
        int totalSeconds = Mathf.CeilToInt((float)span.TotalSeconds);

        float result = PieceWiseLinear(totalSeconds, metaConsts.coolTimeToHard);

        return Mathf.CeilToInt(result);
    }

    public static int GoldToHard(int value)
    {
        float result = PieceWiseLinear(value, metaConsts.goldToHard );

        return Mathf.CeilToInt(result);
    }

    public static int OilToHard(int value)
    {
        float result = PieceWiseLinear(value, metaConsts.oilToHard);

        return Mathf.CeilToInt(result);
    }

    public static int ElixirToHard(int value)
    {
        float result = PieceWiseLinear(value, metaConsts.elixirToHard);

        return Mathf.CeilToInt(result);
    }

    public static int MedalToHard(int value)
    {
        float result = PieceWiseLinear(value, metaConsts.medalToHard);

        return Mathf.CeilToInt(result);
    }

    /// <summary>
    /// An unknown commodity name is logged and costs 0 instead of throwing.
    /// </summary>
    public static int CommodityToHard(string commodity, int value)
    {
        switch (commodity)
        {
            case "commodityGold":
                return GoldToHard(value);

            case "commodityOil":
                return OilToHard(value);

            case "commodityElixir":
                return ElixirToHard(value);

            case "commodityMedalRed":
            case "commodityMedalGreen":
            case "commodityMedalBlue":
            case "commodityMedalYellow":
            case "commodityMedalPurple":
                return MedalToHard(value);
            default:
                DebugLog.Error("Missing handling of commodity in switch statement : " + commodity);
                break;
        }

        return 0;
    }
}
