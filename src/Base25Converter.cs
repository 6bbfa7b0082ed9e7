/*
 * Converts gene values between base 125, held in codons 1 and 2 each offset by 100, and base 25
 * spread over all three codons.
 */
using Common.Interfaces;
using System;

namespace Bioverse
{
    public class Base25Converter
    {
        public static Gene Base125ToBase25(IGene Base125)
        {
            int value = ((Base125.Codons[1] - 100) * 125) + (Base125.Codons[2] - 100);
            // E.g. codons 101,102 give value 127, which splits into 0,5,2; if any digit is above
            // 24, the result is 10,10,10.
            Gene Base25 = new Gene((byte)Math.DivRem(value, 625, out value), (byte)Math.DivRem(value, 25, out value), (byte)value);
            if (Base25.Codons[0] > 24 || Base25.Codons[1] > 24 || Base25.Codons[2] > 24)
            {
                return new Gene(10, 10, 10);
            }
            return Base25;
        }

        public static Gene Base25ToBase125(IGene Base25)
        {
            int value = (Base25.Codons[0] * 625) + (Base25.Codons[1] * 25) + Base25.Codons[2];
            return new Gene(0, (byte)(Math.DivRem(value, 125, out value) + 100), (byte)(value + 100));
        }
    }
}
