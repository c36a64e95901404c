/// <summary>
/// Answers whether to render, given an untyped object to inspect by reflection.
/// </summary>
public interface IJSONCondition
{
    bool ShouldRender(object reflectionObject);
}
