/// <summary>
/// Builds ioctl request numbers for hidraw devices through LibcIoctl, combining the shared type
/// code, a command number and the byte size of the data exchanged. Descriptor requests use fixed
/// sizes, while the feature request takes its size from the caller.
/// </summary>
internal static class HidrawIoctl
{
    private const int HidrawIoctlType = 0x48;
    private const int WordSize = 4;

    public static ulong ReportDescriptorSizeRequest
    {
        get
        {
            return LibcIoctl.EncodeRead(0x48, 1, WordSize);
        }
    }

    public static ulong ReportDescriptorRequest
    {
        get
        {
            // The encoded size comes from the marshalled ReportDescriptor, so it includes the Size
            // field plus PaddedBuffer's forced 0x1000 bytes.
            return LibcIoctl.EncodeRead(0x48, 2, System.Runtime.InteropServices.Marshal.SizeOf(typeof(ReportDescriptor)));
        }
    }

    /// <summary>
    /// The length is encoded into the request number, so it must match the buffer passed with the
    /// call.
    /// </summary>
    public static ulong GetFeatureRequest(int length)
    {
        return LibcIoctl.Encode(0x3u, HidrawIoctlType, 7, length);
    }


    public struct ReportDescriptor
    {
        public uint Size;
        public PaddedBuffer Payload;

        public static ReportDescriptor Empty()
        {
            return default(ReportDescriptor);
        }


        /// <summary>
        /// Size pads the struct to 0x1000 bytes although only one byte field is declared.
        /// </summary>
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
