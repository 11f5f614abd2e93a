/*
 * Keeps a fixed-size byte ring over a MirroredBuffer, with write and read offsets, an unread
 * length and a version counter that is bumped each time the write offset wraps. Writes are never
 * refused for lack of space: they overwrite the oldest unread bytes, push the read offset forward
 * and set an overflow flag that the next read clears. Every Write, Read and Peek overload funnels
 * into its pointer form. That form calls the core once at the current offset and, if fewer bytes
 * come back, once more at offset zero for the rest.
 */
using System;

internal class CircularBuffer : IDisposable {
    private readonly MirroredBuffer _bufferCore;
    private readonly int _sizeInBytes;

    /// <summary>
    /// Held in [0, capacity) between calls; a long so that adding a write amount can briefly run
    /// past capacity before it is wrapped.
    /// </summary>
    private long _writeOffset;
    private long _readOffset;
    /// <summary>
    /// Unread byte count, never above capacity.
    /// </summary>
    private int _length;
    private bool _writePastRead; // indicates that writing has wrapped past the read position and overwritten unread data
    /// <summary>
    /// Counts write-offset wraps, rolling over from UInt32.MaxValue to 0.
    /// </summary>
    private uint _version;
    private bool _isDisposed;

    public int Capacity { get { return _sizeInBytes; } }
    public int AvailableBytes { get { return _length; } }
    public bool Overflowed { get { return _writePastRead; } }

    public CircularBuffer(int sizeInBytes) {
        _sizeInBytes = sizeInBytes;
        if (sizeInBytes <= 0) throw new ArgumentOutOfRangeException("sizeInBytes");
        _bufferCore = new MirroredBuffer(sizeInBytes);
    }

    /// <summary>
    /// The out values are captured before anything is written, so they mark where this call's data
    /// starts and in which lap, even when 0 is returned.
    /// </summary>
    public unsafe int Write(byte* data, int dataLength, int length, out int outWriteOffset, out uint outVersion) {
        outWriteOffset = (int)_writeOffset;
        outVersion = _version;

        if (data == (byte*)0 || dataLength <= 0 || length <= 0) return 0;
        if (length > dataLength) length = dataLength;

        // Write data
        int written = _bufferCore.Write(data, dataLength, length, (int)_writeOffset, 0);
        if (written == 0) return 0;
        // If the core wrote only part, for example 2 of 5 bytes near the end of the ring, the
        // remaining 3 go in from offset 0.
        if (written < length) written += _bufferCore.Write(data + written, dataLength - written, length - written, 0, 0);

        // Offsets, overflow and length are updated once, for the combined total.
        _IncWrite(written);

        return written;
    }

    public unsafe int Write(IntPtr data, int dataLength, int length, out int outWriteOffset, out uint outVersion) {
        if (data == IntPtr.Zero || dataLength <= 0 || length <= 0) {
            outWriteOffset = (int)_writeOffset;
            outVersion = _version;
            return 0;
        }
        return Write((byte*)data, dataLength, length, out outWriteOffset, out outVersion);
    }

    public unsafe int Write(byte[] data, int length, out int writeOffset, out uint version) {
        if (data == null || length <= 0) {
            writeOffset = (int)_writeOffset;
            version = _version;
            return 0;
        }
        fixed(byte* p = data) {
            return Write(p, data.Length, length, out writeOffset, out version);
        }
    }

    public unsafe int Write(byte* data, int dataLength, int length) {
        int outWriteOffset;
        uint outVersion;
        return Write(data, dataLength, length, out outWriteOffset, out outVersion);
    }

    public int Write(IntPtr data, int dataLength, int length) {
        int outWriteOffset;
        uint outVersion;
        return Write(data, dataLength, length, out outWriteOffset, out outVersion);
    }

    public int Write(byte[] data, int length) {
        int outWriteOffset;
        uint outVersion;
        return Write(data, length, out outWriteOffset, out outVersion);
    }

    public unsafe int Read(byte* data, int dataLength, int length) {
        // Length is capped by both the destination size and the unread count, so a read never
        // returns more bytes than were written.
        if (data == (byte*)0 || dataLength <= 0 || length <= 0 || _length == 0) return 0;
        if (length > dataLength) length = dataLength;
        if (length > _length) length = _length;

        // Read data
        int read = _bufferCore.Read(data, dataLength, length, (int)_readOffset, 0);
        if (read <= 0) return 0;
        if (read < length) read += _bufferCore.Read(data + read, dataLength - read, length - read, 0, 0);

        _IncRead(read);
        return read;
    }

    public unsafe int Read(IntPtr data, int dataLength, int length) {
        if (data == IntPtr.Zero || dataLength <= 0 || length <= 0) return 0;
        return Read((byte*)data, dataLength, length);
    }

    public unsafe int Read(byte[] data, int length) {
        if (data == null || length <= 0) return 0;
        fixed(byte* p = data) {
            return Read(p, data.Length, length);
        }
    }

    /// <summary>
    /// Reads from an absolute offset without moving the read offset or clearing the overflow flag;
    /// length is still capped by the unread count.
    /// </summary>
    public unsafe int Peek(byte* data, int dataLength, int length, int offset) {
        if (data == (byte*)0 || dataLength <= 0 || length <= 0 || _length == 0 || offset < 0 || offset >= _sizeInBytes) return 0;

        // Read data
        if (length > dataLength) length = dataLength;
        if (length > _length) length = _length;
        int read = _bufferCore.Read(data, dataLength, length, offset, 0);
        if (read <= 0) return 0;
        if (read < length) read += _bufferCore.Read(data + read, dataLength - read, length - read, 0, 0);

        return read;
    }

    public unsafe int Peek(IntPtr data, int dataLength, int length, int offset) {
        if (data == IntPtr.Zero || dataLength <= 0 || length <= 0 || offset < 0) return 0;
        return Peek((byte*)data, dataLength, length, offset);
    }

    public unsafe int Peek(byte[] data, int length, int offset) {
        if (data == null || length <= 0 || offset < 0) return 0;
        fixed(byte* p = data) {
            return Peek(p, data.Length, length, offset);
        }
    }

    /// <summary>
    /// An offset below the current write offset was written in this lap, so it must carry the
    /// current version; one at or past it is from the previous lap, version - 1. With version 3 and
    /// write offset 10, (4,3) and (12,2) pass but (12,3) fails. Version 0 has no previous lap.
    /// </summary>
    public bool IsVersionValid(int writeOffset, uint version) {
        if(writeOffset < 0 || writeOffset >= _sizeInBytes) return false;
        if(writeOffset < _writeOffset) {
            if(version == _version) return true;
        } else if (writeOffset >= _writeOffset) {
            if(_version == 0) return false;
            if(_version - 1 == version) return true;
        }
        return false;
    }

    /// <summary>
    /// Resets positions, flag and version; the bytes already in the core are left as they are.
    /// </summary>
    public void Clear() {
        _writeOffset = 0;
        _readOffset = 0;
        _length = 0;
        _writePastRead = false;
        _version = 0;
    }

    /// <summary>
    /// Example: capacity 8, read 2, old write 6, amount 5 gives write 11; 11 - 8 = 3 &gt; 2, so
    /// unread data was overwritten and read moves to 11, then 3.
    /// </summary>
    private void _IncWrite(int amount) {
        if (amount <= 0) return;
        int oldWriteOffset = (int)_writeOffset;
        _writeOffset += amount;
        bool didWriteWrap = false;

        // See if write wrapped
        if (oldWriteOffset < _readOffset) {
            if (_writeOffset > _readOffset) {
                didWriteWrap = true;
            }
        } else if (oldWriteOffset > _readOffset) {
            if (_writeOffset - _sizeInBytes > _readOffset) {
                didWriteWrap = true;
            }
        } else {
            // old == read
            if (_length > 0) didWriteWrap = true;
        }

        if (didWriteWrap) {
            _writePastRead = true;
            // Push read offset ahead
            _readOffset = _writeOffset;
            if (_readOffset >= _sizeInBytes) _readOffset -= _sizeInBytes;
        }

        // Wrap the write offset
        if (_writeOffset >= _sizeInBytes) {
            _writeOffset -= _sizeInBytes;
            _IncVersion();
        }

        // Update the length
        _length = (int)Rewired.Utils.MathTools.Clamp((long)_length + amount, 0L, _sizeInBytes);
    }

    private void _IncRead(int amount) {
        if (amount <= 0) return;
        // Any successful read ends the overflow state.
        if (_writePastRead) _writePastRead = false;

        _readOffset += amount;

        // Wrap the read offset
        if (_readOffset >= _sizeInBytes) _readOffset -= _sizeInBytes;

        // Update the length
        long newLength = (long)_length - amount;
        _length = (newLength < 0) ? 0 : (int)newLength;
    }

    private void _IncVersion() {
        if (_version == UInt32.MaxValue) _version = 0;
        else _version++;
    }

    public void Dispose() {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }
    ~CircularBuffer() {
        Dispose(false);
    }
    /// <summary>
    /// The core is released only on the Dispose path; the finalizer path just marks the object
    /// disposed.
    /// </summary>
    protected void Dispose(bool disposing) {
        if (_isDisposed) return;
        if(disposing) {
            if(_bufferCore != null) _bufferCore.Dispose();
        }
        _isDisposed = true;
    }
}
