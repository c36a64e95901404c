/// <summary>
/// Exposes local, delta and absolute time, with settable update and inheritance modes.
/// </summary>
public interface ITimeModifier
{
    float LocalTime { get; }

    float DeltaTime { get; }

    float Time { get; }

    TimeModifier.UpdateMethods UpdateMethod { get; set; }

    TimeModifier.InheritMethods InheritMethod { get; set; }
}
