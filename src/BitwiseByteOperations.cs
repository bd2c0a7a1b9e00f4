/*
 * Bit helpers that decode and encode the device's register and record bytes: single bits,
 * multi-bit fields under a mask, and two-digit packed BCD.
 */
using System;

namespace WalkMateNumber
{
    internal static class BitwiseByteOperations
    {
        internal static bool GetBit(byte value, int index)
        {
            byte mask = (byte)(1 << index);
            return (value & mask) == mask;
        }
        internal static void SetBit(ref byte value, int index, bool bit)
        {
            byte mask = (byte)(1 << index);
            if (bit)
            {
                value = (byte)(value | mask);
            }
            else
            {
                mask = (byte)~mask;
                value = (byte)(value & mask);
            }
        }

        /// <summary>
        /// Extracts the field and shifts it down to bit 0, so source 0xC3 with mask 0xC0 gives 3.
        /// The mask needs at least one set bit, or the loop never ends.
        /// </summary>
        internal static byte GetMaskedValue(byte source, byte mask)
        {
            byte value = (byte)(source & mask);
            while ((mask & 0x01) == 0x00)
            {
                mask >>= 1;
                value >>= 1;
            }
            return value;
        }
        /// <summary>
        /// Shifts value up to the mask's lowest bit and then replaces only the masked bits of
        /// target. Example: mask 0x30 with value 2 sets bits 4-5 to 10. Value bits beyond the mask
        /// are dropped.
        /// </summary>
        internal static void SetMaskedValue(ref byte target, byte mask, byte value)
        {
            byte shiftmask = mask;
            while ((shiftmask & 0x01) == 0x00)
            {
                shiftmask >>= 1;
                value <<= 1;
            }
            target = (byte)((value & mask) | (target & ~mask));
        }

        internal static int BCDToInt(byte data)
        {
            // Each nibble is one decimal digit, so 0x59 gives 59.
            return 10 * ((data & 0xF0) >> 4) + (data & 0x0F);
        }
        internal static byte IntToBCD(int data)
        {
            // Two digits fill one byte, so only values up to 99 are accepted. Example: 47 gives
            // 0x47.
            if (data > 99) throw new InvalidOperationException();
            return (byte)(((data / 10) << 4) | data % 10);
        }
    }
}
