internal class RangeLimits {
    public int ZeroPoint;
    public float Timeout;
    public int Minimum = -2147483648;
    public int Maximum = -2147483648;
    public RangeLimits(int minimum, int maximum, int zero, float timeout) {
        Minimum = minimum;
        Maximum = maximum;
        ZeroPoint = zero;
        Timeout = timeout;
    }
}
internal class InputFlags {
    public int Mode;
    public bool Flag1;
    public bool Flag2;
    public bool Flag3;
    public bool Flag4;
    public bool Flag5;
    public bool Flag6;
    public bool Flag7;
    public bool Flag8;
    public bool Flag9;
    public bool Flag10;
    public bool Flag11;
    public bool Flag12;
    public bool Flag13;
    public bool Flag14;
    public bool Flag15;
    public InputFlags() {
    }
}
internal class NativeRecordHandle {
    private NativeRecord record;
    private System.IntPtr pointer;
    public System.IntPtr Pointer {
        get {
            return pointer;
        }
    }
    public int Version {
        get {
            return record.Version;
        }
    }
    public int FirstValue {
        get {
            return record.FirstValue;
        }
    }
    public int SecondValue {
        get {
            return record.SecondValue;
        }
    }
    public int FourthValue {
        get {
            return record.FourthValue;
        }
    }
    public NativeRecordHandle() {
        pointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(24);
        record = new NativeRecord();
    }
    ~NativeRecordHandle() {
        if (pointer != System.IntPtr.Zero) {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pointer);
        }
    }
    public void Refresh() {
        record.ReadFrom(pointer);
    }
    public static implicit operator System.IntPtr(NativeRecordHandle obj) {
        if (obj == null) {
            return System.IntPtr.Zero;
        }
        return obj.Pointer;
    }
    public static implicit operator NativeRecord(NativeRecordHandle obj) {
        if (obj == null) {
            return null;
        }
        return obj.record;
    }
}
internal class NativeRecord {
    public int Version;
    public int FirstValue;
    public int SecondValue;
    public int ThirdValue;
    public int FourthValue;
    public int FifthValue;
    public NativeRecord() {
    }
    public NativeRecord(System.IntPtr ptr) {
        ReadFrom(ptr);
    }
    public void ReadFrom(System.IntPtr c) {
        Version = System.Runtime.InteropServices.Marshal.ReadInt32(c);
        FirstValue = System.Runtime.InteropServices.Marshal.ReadInt32(c, 4);
        SecondValue = System.Runtime.InteropServices.Marshal.ReadInt32(c, 8);
        ThirdValue = System.Runtime.InteropServices.Marshal.ReadInt32(c, 12);
        FourthValue = System.Runtime.InteropServices.Marshal.ReadInt32(c, 16);
        FifthValue = System.Runtime.InteropServices.Marshal.ReadInt32(c, 20);
    }
}
internal class InputReportBuffer : HeaderBuffer {
    public ushort PrimaryCode {
        set {
            base.Write(value, 16);
        }
    }
    public ushort SecondaryCode {
        set {
            base.Write(value, 18);
        }
    }
    public InputReportBuffer() {
        Tag = 80;
        Value = -1;
    }
}
internal struct DeviceActionKey {
    public string Node;
    public string SubSystem;
    public string DeviceType;
    public string Action;
    public DeviceActionKey(string node, string subSystem, string devType, string action) {
        Node = node;
        SubSystem = subSystem;
        DeviceType = devType;
        Action = action;
    }
}
internal class HeaderBuffer : Rewired.Utils.Classes.Data.NativeBuffer {
    public ushort Tag {
        set {
            base.Write(value, 0);
        }
    }
    public short Value {
        get {
            return base.ReadShort(2);
        }
        set {
            base.Write(value, 2);
        }
    }
    public HeaderBuffer() : base(NativeStructLayouts.NativeHeader.PlatformHeaderSize) {
    }
}
internal struct NativeUtf8String {
    private unsafe void* pointer;
    private static byte[] buffer;
    private static object bufferLock;
    static NativeUtf8String() {
        bufferLock = new object();
        buffer = new byte[255];
    }
    public unsafe NativeUtf8String(void* ptr) {
        pointer = ptr;
    }
    public static unsafe implicit operator NativeUtf8String(void* ptr) {
        return new NativeUtf8String(ptr);
    }
    public static implicit operator string(NativeUtf8String value) {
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
            return System.Text.Encoding.UTF8.GetString(buffer, 0, length);
        }
    }
    private static void EnsureCapacity(int length) {
        int size = buffer.Length;
        while (size < length) {
            size += 100;
        }
        buffer = new byte[size];
    }
}
