/*
 * Routes JSON conversion through one of four libraries chosen by the JsonLib argument, with
 * Unity's JsonUtility as the default. The two-type overload deserializes a wrapper object and
 * returns its public field named data.
 */
using System;
using JetBrains.Annotations;
using LitJson;
using MiniJSON;
using UnityEngine;

public class EPSJson {
    public enum JsonLib
    {
        LitJson,
        FastJson,
        MiniJson,
        UnityJson
    }

    [NotNull]
    public static T ToObject<T>(string json, JsonLib lib = JsonLib.UnityJson) where T : class
    {
        switch (lib)
        {
            case JsonLib.FastJson:
                return FastJson.Deserialize<T>(json);

            case JsonLib.LitJson:
                return JsonMapper.ToObject<T>(json);

            case JsonLib.MiniJson:
                // MiniJson gives an untyped result, which is cast to T; a result of another type
                // throws InvalidCastException.
                return (T)Json.Deserialize(json, true, true);

            case JsonLib.UnityJson:
                return JsonUtility.FromJson<T>(json);

            default:
                // Reached only for values outside the four named members, e.g. an integer cast to
                // JsonLib.
                throw new ArgumentOutOfRangeException("lib", lib, "Selected JSON Library is invalid");
        }
    }

    [NotNull]
    public static string ToJson(object obj, JsonLib lib = JsonLib.UnityJson)
    {
        switch (lib)
        {
            case JsonLib.FastJson:
                return FastJson.Serialize(obj);

            case JsonLib.LitJson:
                return JsonMapper.ToJson(obj);

            case JsonLib.MiniJson:
                return Json.Serialize(obj);

            case JsonLib.UnityJson:
                return JsonUtility.ToJson(obj);

            default:
                throw new ArgumentOutOfRangeException("lib", lib, "Selected JSON Library is invalid");
        }
    }

    // Flat buffer wrapper
    public static T1 ToObject<T1, T2>(string json, JsonLib lib = JsonLib.UnityJson)
        where T1 : class 
        where T2 : class
    {
        // Get the json object
        var jsonObj = ToObject<T2>(json, lib);

        // Inspect for the 'data' member
        var type = typeof(T2);
        // GetField with only a name finds public fields. The value is then cast with as, so a data
        // field holding another type gives null rather than an exception.
        var dataMember = type.GetField("data");
        var dataObj = dataMember.GetValue(jsonObj);

        // Return the actual data object
        return dataObj as T1;
    }
}
