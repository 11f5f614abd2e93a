/// <summary>
/// Holds native input records and the helpers that move them across the native boundary.
/// AbsInfoReader owns a 24-byte unmanaged block whose pointer it hands out as an IntPtr, and
/// Refresh copies that block into an AxisData through ReadFrom. ForceFeedbackEffect and
/// RumbleEffect store effect fields at fixed byte offsets in a NativeBuffer. NativeStringReader
/// decodes zero-terminated UTF-8 through one static buffer shared under a lock. HidValueCaps,
/// DeviceExtras and DeviceEvent just carry values.
/// </summary>
internal class HidValueCaps {
    public int ZeroPoint;
    public float Timeout;
    public int Minimum = -2147483648;
    public int Maximum = -2147483648;
    public HidValueCaps(int minimum, int maximum, int zero, float timeout) {
        Minimum = minimum;
        Maximum = maximum;
        ZeroPoint = zero;
        Timeout = timeout;
    }
}
/// <summary>
/// Every flag starts false and MaxEffects at zero, because the constructor sets nothing.
/// </summary>
internal class DeviceExtras {
    public int MaxEffects;
    public bool SupportsSine;
    public bool SupportsConstant;
    public bool SupportsSquare;
    public bool SupportsTriangle;
    public bool SupportsSawUp;
    public bool SupportsSawDown;
    public bool SupportsRamp;
    public bool SupportsSpring;
    public bool SupportsFriction;
    public bool SupportsDamper;
    public bool SupportsInertia;
    public bool SupportsCustom;
    public bool SupportsGain;
    public bool SupportsAutocenter;
    public bool SupportsRumble;
    public DeviceExtras() {
    }
}
internal class AbsInfoReader {
    private AxisData record;
    private System.IntPtr pointer;
    public System.IntPtr Pointer {
        get {
            return pointer;
        }
    }
    public int Value {
        get {
            return record.RawValue;
        }
    }
    public int Min {
        get {
            return record.Min;
        }
    }
    public int Max {
        get {
            return record.Max;
        }
    }
    public int Flat {
        get {
            return record.Flat;
        }
    }
    public AbsInfoReader() {
        // 24 bytes holds the six 32-bit fields that AxisData.ReadFrom reads at offsets 0 to 20.
        // The block is not zeroed, but the properties read the managed record, which stays all
        // zero until Refresh.
        pointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(24);
        record = new AxisData();
    }
    ~AbsInfoReader() {
        if (pointer != System.IntPtr.Zero) {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pointer);
        }
    }
    /// <summary>
    /// Copies whatever the block holds now into the record, so Value, Min, Max and Flat keep older
    /// numbers until this is called again.
    /// </summary>
    public void Refresh() {
        record.ReadFrom(pointer);
    }
    public static System.IntPtr GetPointer(AbsInfoReader obj) {
        return obj;
    }
    public static implicit operator System.IntPtr(AbsInfoReader obj) {
        if (obj == null) {
            return System.IntPtr.Zero;
        }
        return obj.Pointer;
    }
    /// <summary>
    /// Hands out the reader's own record, not a copy, so a later Refresh changes what the caller
    /// holds.
    /// </summary>
    public static implicit operator AxisData(AbsInfoReader obj) {
        if (obj == null) {
            return null;
        }
        return obj.record;
    }
}
internal class AxisData {
    public int RawValue;
    public int Min;
    public int Max;
    public int Fuzz;
    public int Flat;
    public int Resolution;
    public AxisData() {
    }
    public AxisData(System.IntPtr ptr) {
        ReadFrom(ptr);
    }
    /// <summary>
    /// Reads the pointed-to block at conversion time, so later native writes are not seen.
    /// </summary>
    public static implicit operator AxisData(System.IntPtr ptr) {
        return new AxisData(ptr);
    }
    public void ReadFrom(System.IntPtr c) {
        RawValue = System.Runtime.InteropServices.Marshal.ReadInt32(c);
        Min = System.Runtime.InteropServices.Marshal.ReadInt32(c, 4);
        Max = System.Runtime.InteropServices.Marshal.ReadInt32(c, 8);
        Fuzz = System.Runtime.InteropServices.Marshal.ReadInt32(c, 12);
        Flat = System.Runtime.InteropServices.Marshal.ReadInt32(c, 16);
        Resolution = System.Runtime.InteropServices.Marshal.ReadInt32(c, 20);
    }
}
internal class RumbleEffect : ForceFeedbackEffect {
    public ushort StrongMagnitude {
        set {
            // Each magnitude is written as 16 bits at a fixed offset, strong at 16 and weak at 18,
            // past the type and id that the base class writes at 0 and 2.
            base.Write(value, 16);
        }
    }
    public ushort WeakMagnitude {
        set {
            base.Write(value, 18);
        }
    }
    public RumbleEffect() {
        EffectType = 80;
        EffectId = -1;
    }
}
internal struct DeviceEvent {
    public string Node;
    public string SubSystem;
    public string DeviceType;
    public string Action;
    public DeviceEvent(string node, string subSystem, string devType, string action) {
        Node = node;
        SubSystem = subSystem;
        DeviceType = devType;
        Action = action;
    }
}
internal class ForceFeedbackEffect : Rewired.Utils.Classes.Data.NativeBuffer {
    public ushort EffectType {
        set {
            base.Write(value, 0);
        }
    }
    /// <summary>
    /// Read and written as 16 bits at offset 2, while EffectType can only be written.
    /// </summary>
    public short EffectId {
        get {
            return base.ReadShort(2);
        }
        set {
            base.Write(value, 2);
        }
    }
    public ForceFeedbackEffect() : base(HidNativeInterop.EffectSize) {
    }
}
internal struct NativeStringReader {
    private unsafe void* pointer;
    /// <summary>
    /// One buffer is shared by every reader, and bufferLock guards it because Decode both copies
    /// into it and decodes from it.
    /// </summary>
    private static byte[] buffer;
    private static object bufferLock;
    static NativeStringReader() {
        bufferLock = new object();
        buffer = new byte[255];
    }
    public unsafe NativeStringReader(void* ptr) {
        pointer = ptr;
    }
    public static unsafe implicit operator NativeStringReader(void* ptr) {
        return new NativeStringReader(ptr);
    }
    public static implicit operator string(NativeStringReader value) {
        return value.ToString();
    }
    public static string ReadString(NativeStringReader value) {
        return value.ToString();
    }
    public override unsafe string ToString() {
        if (pointer == null) {
            return string.Empty;
        }
        return Decode(pointer);
    }
    private static unsafe string Decode(void* c) {
        if (c == null) {
            return string.Empty;
        }
        byte* bytes = (byte*)c;
        int length = 0;
        // Counts bytes up to the first zero with no upper bound, so the pointer must reach a
        // terminator.
        while (bytes[length] != 0) {
            length++;
        }
        if (length == 0) {
            return string.Empty;
        }
        lock (bufferLock) {
            if (buffer.Length < length) {
                EnsureCapacity(length);
            }
            System.Runtime.InteropServices.Marshal.Copy((System.IntPtr)c, buffer, 0, length);
            // Only the first length bytes are decoded, so leftover bytes from a longer earlier
            // string never reach the result.
            return System.Text.Encoding.UTF8.GetString(buffer, 0, length);
        }
    }
    private static void EnsureCapacity(int length) {
        int size = buffer.Length;
        // Grows in steps of 100 from the current size: with 255 bytes and a 300-byte string, the
        // size goes from 255 to 355.
        while (size < length) {
            size += 100;
        }
        buffer = new byte[size];
    }
}
