/*
 * Tests single bits in a native array of pointer-sized words, using 4-byte words in a 32-bit
 * process and 8-byte words in a 64-bit one.
 */
using System;

internal static class NativeBitSet
{
    public static readonly int PointerSize;

    static NativeBitSet() 
    {
        PointerSize = Rewired.Utils.SystemInfo.is64Bit ? 8 : 4;
    }

    public static int GetBlockCount(int value) 
    {
        // Rounds up to whole words: with 64-bit words, 64 bits need 1 block and 65 need 2, and 0
        // also gives 1.
        return ((value - 1) / (PointerSize * 8)) + 1;
    }

    public static bool IsBitSet(int bit, IntPtr array) 
    {
        if(Rewired.Utils.SystemInfo.is64Bit) return IsBitSet64(bit, ref array);
        else return IsBitSet32(bit, ref array);
    }

    private static unsafe bool IsBitSet32(int bit, ref IntPtr array) 
    {
        int* ptr = (int*)array;
        return ((1L << (bit % 32)) & (ptr[(bit/32)])) != 0;
    }

    private static unsafe bool IsBitSet64(int bit, ref IntPtr array) 
    {
        long* ptr = (long*)array;
        // Bit 70 reads word 1 and tests mask 1L << 6.
        return ((1L << (bit % 64)) & (ptr[(bit/64)])) != 0;
    }
}
