/// <summary>
/// A zeroed block of native memory that ioctls fill or that is written to a device; the indexer reads
/// the current native bytes.
/// </summary>
internal class MirroredBuffer {

    private readonly System.IntPtr _pointer;
    private readonly int _length;
    private int _disposed;

    public System.IntPtr Pointer {
        get { return _pointer; }
    }

    public int Length {
        get { return _length; }
    }

    public byte this[int index] {
        get { return System.Runtime.InteropServices.Marshal.ReadByte(_pointer, index); }
    }

    public MirroredBuffer(int size) {
        _length = size;
        _pointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
        System.Runtime.InteropServices.Marshal.Copy(new byte[size], 0, _pointer, size);
    }

    ~MirroredBuffer() {
        Dispose();
    }

    public void Dispose() {
        if (System.Threading.Interlocked.Exchange(ref _disposed, 1) != 0) return;
        System.Runtime.InteropServices.Marshal.FreeHGlobal(_pointer);
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Copies up to length bytes from data (starting at dataOffset) into the buffer at bufferOffset, stopping at the
    /// buffer's end; returns the count copied.
    /// </summary>
    public unsafe int Write(byte* data, int dataLength, int length, int bufferOffset, int dataOffset) {
        int count = System.Math.Min(System.Math.Min(length, dataLength - dataOffset), _length - bufferOffset);
        if (count <= 0) return 0;
        System.Buffer.MemoryCopy(data + dataOffset, (byte*)_pointer + bufferOffset, count, count);
        return count;
    }

    /// <summary>
    /// Copies up to length bytes from the buffer at bufferOffset into data (starting at dataOffset), stopping at the
    /// buffer's end; returns the count copied.
    /// </summary>
    public unsafe int Read(byte* data, int dataLength, int length, int bufferOffset, int dataOffset) {
        int count = System.Math.Min(System.Math.Min(length, dataLength - dataOffset), _length - bufferOffset);
        if (count <= 0) return 0;
        System.Buffer.MemoryCopy((byte*)_pointer + bufferOffset, data + dataOffset, dataLength - dataOffset, count);
        return count;
    }

    public static System.IntPtr GetPointer(MirroredBuffer buffer) {
        return buffer._pointer;
    }

    public void WriteUInt16(ushort value, int offset) {
        System.Runtime.InteropServices.Marshal.WriteInt16(_pointer, offset, (short)value);
    }

    public void WriteInt32(int value, int offset) {
        System.Runtime.InteropServices.Marshal.WriteInt32(_pointer, offset, value);
    }
}
