/*
 * An ARGB colour whose channels are doubles, normally from 0 to 1. It is built from a packed
 * 0xAARRGGBB integer or from channel values, and implicit conversions let integer literals be
 * assigned directly.
 */
using System;

namespace SymeFen
{
    public struct Color2
    {
        public static Color2 FromHex(int hex)
        {
            // Each channel is one byte of the packed value divided by 255. For 0x80FF0000, A =
            // 128/255 ≈ 0.502, R = 1, G = 0 and B = 0. A negative int sign-extends when shifted,
            // but the 0xff mask keeps only the low byte, so the result matches the uint overload.
            Func<int, int> f = offset => hex >> offset & 0xff;
            return new Color2()
            {
                A = f(24) / 255.0,
                R = f(16) / 255.0,
                G = f(8) / 255.0,
                B = f(0) / 255.0,
            };
        }

        public static Color2 FromHex(uint hex)
        {
            Func<int, uint> f = offset => (hex >> offset & 0xff);
            return new Color2()
            {
                A = f(24) / 255.0,
                R = f(16) / 255.0,
                G = f(8) / 255.0,
                B = f(0) / 255.0,
            };
        }

        /// <summary>
        /// Values are stored as given, with no clamping to 0 to 1.
        /// </summary>
        public static Color2 FromARGB(double a, double r, double g, double b)
        {
            return new Color2()
            {
                A = a,
                R = r,
                G = g,
                B = b,
            };
        }


        public double A;
        public double R;
        public double G;
        public double B;

        /// <summary>
        /// Lets a hex int or uint literal stand wherever a Color2 is expected.
        /// </summary>
        public static implicit operator Color2(int hex) => FromHex(hex);
        public static implicit operator Color2(uint hex) => FromHex(hex);

    }
}
