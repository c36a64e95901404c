/*
 * Keeps a float as its raw bit pattern XORed with a mask from ECtrl.NextMask; reading applies the
 * same XOR and reinterprets the bits, so NaN and negative zero come back exactly.
 */
using System;

namespace EData
{
    /// <summary>A float kept masked in memory (see <see cref="ECtrl"/>); reads and converts as a float.</summary>
    public struct Efloat
    {
        private int masked;
        private int mask;

        public Efloat(float value)
        {
            mask = ECtrl.NextMask();
            masked = BitConverter.SingleToInt32Bits(value) ^ mask;
        }

        public float Value
        {
            // A default Efloat has mask and bits both zero, so it reads 0f.
            get { return BitConverter.Int32BitsToSingle(masked ^ mask); }
        }

        public static implicit operator Efloat(float value)
        {
            return new Efloat(value);
        }

        public static implicit operator float(Efloat value)
        {
            return value.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
