internal static class OperandEncoding
{
    private const int Group = 0x48;
    private const int WordSize = 4;

    public static ulong SingleWordCode
    {
        get
        {
            return OperandCodec.EncodeRead(0x48, 1, WordSize);
        }
    }

    public static ulong SizedBlockCode
    {
        get
        {
            return OperandCodec.EncodeRead(0x48, 2, System.Runtime.InteropServices.Marshal.SizeOf(typeof(EncodedSlot)));
        }
    }

    public static ulong EncodeSlot(int q)
    {
        return OperandCodec.Encode(0x3u, Group, 7, q);
    }


    public struct EncodedSlot
    {
        public uint Tag;
        public PaddedBuffer Payload;

        public static EncodedSlot Empty()
        {
            return default(EncodedSlot);
        }


        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 0x1000)]
        [System.Runtime.CompilerServices.UnsafeValueType]
        public struct PaddedBuffer
        {
            public byte Value;
        }
    }

    public struct IndexRange
    {
        public uint Id;
        public short Low;
        public short High;
    }
}
