/*
 * Two small holders: RainbowColors keeps red, green and blue bytes set through its constructor,
 * and PreviCustom holds eleven ints.
 */
namespace CAMV2.Hardware.Detect
{
    public class RainbowColors
    {
        private byte r;
        private byte g;
        private byte b;

        public byte R { get { return r; } set { r = value; } }
        public byte G { get { return g; } set { g = value; } }
        public byte B { get { return b; } set { b = value; } }

        public RainbowColors(byte r, byte g, byte b)
        {
            this.R = r;
            this.G = g;
            this.B = b;
        }
    }

    public class PreviCustom
    {
        /// <summary>
        /// A public field of eleven ints, all zero until assigned.
        /// </summary>
        public int[] Custom = new int[11];

    }
}
