namespace Zeus.Simulation
{
    /// <summary>
    /// A blast effect used on a spell's impact.
    /// </summary>
    public interface IBlast
    {
    }
}
