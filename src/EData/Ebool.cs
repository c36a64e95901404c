namespace EData
{
    /// <summary>A bool kept masked in memory (see <see cref="ECtrl"/>); reads and converts as a bool.</summary>
    public struct Ebool
    {
        private int masked;
        private int mask;

        public Ebool(bool value)
        {
            mask = ECtrl.NextMask();
            masked = (value ? 1 : 0) ^ mask;
        }

        public bool Value
        {
            get { return (masked ^ mask) != 0; }
        }

        public static implicit operator Ebool(bool value)
        {
            return new Ebool(value);
        }

        public static implicit operator bool(Ebool value)
        {
            return value.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
