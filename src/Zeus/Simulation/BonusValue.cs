/*
 * Holds one float per BonusValueSlot and keeps Value as their sum, recomputed on every update.
 * Separate sources such as the charge bonus and a boost spell can each set their own share without
 * overwriting the others.
 */
namespace Zeus.Simulation
{
    public class BonusValue
    {
        public enum BonusValueSlot
        {
            ChargeBonus,
            BoostSpell
        }

        public BonusValue()
        {
            // size based on highest number in the enum
            int size = 0;
            foreach (int val in System.Enum.GetValues(typeof(BonusValueSlot)))
                size = System.Math.Max(val, size);
            // Sized by the largest enum value rather than by the count, so each slot can be
            // indexed directly by its integer value.
            values = new float[size + 1];
        }

        public float Value { get; private set; }

        public void UpdateBonusValue(BonusValueSlot reference, float value)
        {
            values[(int)reference] = value;
            var val = 0.0f;
            foreach (float v in values)
                val += v;

            Value = val;
        }

        public float GetBonusValue(BonusValueSlot reference)
        {
            return values[(int)reference];
        }

        public float ValuePercent(float input)
        {
            // Treats Value as a percentage: with Value 25, an input of 8 gives 8 + 8 * 25 / 100 =
            // 10.
            return input + input * Value / 100;
        }

        private float[] values;
    }
}
