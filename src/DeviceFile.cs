/*
 * Wraps one libc file descriptor for a device path. Open takes the path, an access mode and a
 * blocking mode, and stores the descriptor; every later read, write and ioctl call is passed
 * straight to libc with that descriptor. Each I/O method returns -1 without calling libc while
 * nothing is open. Close and Dispose release the descriptor, and Dispose has the same effect as
 * Close.
 */
using System;
using System.Runtime.InteropServices;

internal class DeviceFile : System.IDisposable {

    public int Handle { get { return _fd; } }
    public DeviceFile.AccessMode Access { get { return _access; } }
    /// <summary>
    /// The descriptor -1 marks the closed state; the field initializer and Close set it, and every
    /// I/O method checks for it.
    /// </summary>
    public bool IsOpen { get { return _fd >= 0; } }

    public bool CanWrite
    {
        get
        {
            return IsOpen && (_access == DeviceFile.AccessMode.ReadWrite || _access == DeviceFile.AccessMode.Write);
        }
    }

    public string DevicePath
    {
        get
        {
            return _filePath;
        }
        set
        {
            // Closes any open descriptor before storing the new path; only Open reopens, and Open
            // takes its own path argument.
            if (IsOpen) Close();
            _filePath = value;
        }
    }

    private int _fd = -1;
    private string _filePath;

    private DeviceFile.AccessMode _access;
    private DeviceFile.BlockingMode _accessMethod;

    private bool _isDisposed;

    internal const string LibraryName = "libc.so.6";

#region API Functions

    /// <summary>
    /// SetLastError lets callers read errno through Marshal.GetLastWin32Error after a -1 return;
    /// otherwise read and write return the byte count transferred.
    /// </summary>
    [DllImport(LibraryName, SetLastError=(true), EntryPoint="read")]
    public static extern int read(int fd, IntPtr value, int count);
    [DllImport(LibraryName, SetLastError=(true), EntryPoint="write")]
    public static extern int write(int fd, IntPtr value, int count);

#endregion

    public bool Open(string filePath, DeviceFile.AccessMode access, DeviceFile.BlockingMode accessMethod) {
        if(IsOpen) {
            // Reopening with the same path, access mode and blocking mode does nothing. Any
            // difference closes the current descriptor first, and a failed close aborts Open with
            // the old descriptor still open.
            if(string.Equals(filePath, _filePath) && _access == access && _accessMethod == accessMethod) return true; // already open with same settings
            else if(!Close()) return false;

        }
        // The path is stored before open is tried, so after a failed open DevicePath holds the new
        // path while IsOpen is false.
        _filePath = filePath;
        _fd = LibcInterop.open(filePath, GetOpenFlags(access), 0);
        if(_fd < 0) return false;

        // Set blocking mode
        if(accessMethod == DeviceFile.BlockingMode.NonBlockingOptional || accessMethod == DeviceFile.BlockingMode.NonBlockingRequired)
        {
            // If setting O_NONBLOCK fails, NonBlockingOptional keeps the descriptor open, but
            // NonBlockingRequired closes it and Open fails.
            if (LibcInterop.fcntl(_fd, LibcInterop.F_SETFL, LibcInterop.O_NONBLOCK) == -1)
            {
                if (accessMethod == DeviceFile.BlockingMode.NonBlockingRequired)
                {
                    Close();
                    return false;
                }
            }
        }

        // These are recorded only once every step has succeeded, and the same-settings check at
        // the top compares against them.
        _access = access;
        _accessMethod = accessMethod;
        return true;
    }

    public bool Close()
    {
        if (!IsOpen) return true;
        // If close reports an error, the descriptor is kept, so IsOpen stays true and Close can be
        // called again.
        if (LibcInterop.close(_fd) < 0) return false;
        _fd = -1;
        _access = DeviceFile.AccessMode.Read;
        _filePath = string.Empty;
        return true;
    }

    public int Ioctl(ulong ioctl_request)
    {
        if (_fd < 0) return -1;
        return LibcIoctl.Ioctl(_fd, ioctl_request);
    }

    public int IoctlBuffer(ulong ioctl_request, IntPtr dataPtr)
    {
        if (_fd < 0) return -1;
        return LibcIoctl.IoctlBuffer(_fd, ioctl_request, dataPtr);
    }

    public int IoctlOut(ulong ioctl_request, out long value)
    {
        // An out parameter must be assigned before returning, so it is zeroed on the closed path.
        if (_fd < 0) { value = 0; return -1; }
        return LibcIoctl.IoctlOut(_fd, ioctl_request, out value);
    }

    public unsafe int IoctlPointer(ulong ioctl_request, void* value)
    {
        if (_fd < 0) return -1;
        return LibcIoctl.IoctlPointer(_fd, ioctl_request, value);
    }

    public int ReadBytes(IntPtr value, int count)
    {
        if (_fd < 0) return -1;
        return read(_fd, value, count);
    }

    public int WriteBytes(IntPtr value, int count)
    {
        if (_fd < 0) return -1;
        return write(_fd, value, count);
    }

#region IDisposable Members

    protected virtual void Dispose(bool disposing)
    {
        if (!_isDisposed)
        {
            // The flag makes later Dispose calls do nothing.
            Close();
            _isDisposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Maps the access mode to its open flag; any value outside the three enum members throws
    /// NotImplementedException.
    /// </summary>
    private static int GetOpenFlags (DeviceFile.AccessMode access)
    {
        switch (access)
        {
            case DeviceFile.AccessMode.Read:
                return LibcInterop.O_RDONLY;
            case DeviceFile.AccessMode.Write:
                return LibcInterop.O_WRONLY;
            case DeviceFile.AccessMode.ReadWrite:
                return LibcInterop.O_RDWR;
            default:
                throw new NotImplementedException();
        }
    }

#endregion

    public enum BlockingMode
    {
        Blocking,
        NonBlockingOptional,
        NonBlockingRequired
    }

    public enum AccessMode
    {
        Read,
        Write,
        ReadWrite
    }
}
