// Stand-in for LitJson (JsonType): the kind of value a JsonData holds, as the game's JsonData callers read it.
namespace LitJson
{
    public enum JsonType
    {
        None,
        Object,
        Array,
        String,
        Int,
        Long,
        Double,
        Boolean
    }
}
