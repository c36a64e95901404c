/// <summary>
/// Marks a controller that moves through a battle's flow states (connecting, preloading, synchronised, game over...).
/// </summary>
public interface IFlowStateMachine
{
}
