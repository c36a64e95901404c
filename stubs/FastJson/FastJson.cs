// Stand-in for fastJSON (the JSON library EPSJson offers as JsonLib.FastJson): it reads and writes public fields
// and properties the same way LitJson's JsonMapper does, so the work is handed to the LitJson stand-in.
public static class FastJson
{
    public static T Deserialize<T>(string json)
    {
        return LitJson.JsonMapper.ToObject<T>(json);
    }

    public static string Serialize(object obj)
    {
        return LitJson.JsonMapper.ToJson(obj);
    }
}
