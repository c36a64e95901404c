namespace Zeus.Simulation
{
    /// <summary>
    /// An entry of one of the design data's top-level tables (games, troops, towers, cards...), stored by its
    /// <see cref="JsonData.Id"/>.
    /// </summary>
    public abstract class JsonDataConfiguration : JsonData
    {
        #region BaseClass Overrides

        public override string ToString()
        {
            return string.Format("{0} {1} ({2})", GetType().Name, Id, Name);
        }

        #endregion
    }
}
