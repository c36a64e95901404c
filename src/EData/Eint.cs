namespace EData
{
    /// <summary>An int kept masked in memory (see <see cref="ECtrl"/>); reads and converts as an int.</summary>
    public struct Eint
    {
        private int masked;
        private int mask;

        public Eint(int value)
        {
            mask = ECtrl.NextMask();
            masked = value ^ mask;
        }

        public int Value
        {
            get { return masked ^ mask; }
        }

        public static implicit operator Eint(int value)
        {
            return new Eint(value);
        }

        public static implicit operator int(Eint value)
        {
            return value.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
