namespace MMO.Common.Mathv
{
    // Floats packed into fewer bytes for the network.
    public class Flt
    {
        const float SBYTE_SCALE = 127f;

        protected Flt()
        {
        }

        // A value in [-1, 1] as a signed byte, carried as a byte.
        public static byte PackSByte(float fValue)
        {
            float fClamped = fValue < -1f ? -1f : (fValue > 1f ? 1f : fValue);
            return unchecked((byte)(sbyte)System.Math.Round(fClamped * SBYTE_SCALE));
        }

        public static float UnPackSByte(byte value)
        {
            return unchecked((sbyte)value) / SBYTE_SCALE;
        }
    }

    // The spelling Mathv.Flt that files importing this namespace use.
    public static class Mathv
    {
        public class Flt : MMO.Common.Mathv.Flt
        {
        }
    }
}
