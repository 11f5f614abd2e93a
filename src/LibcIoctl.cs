using System;
using System.Runtime.InteropServices;

// libc ioctl and the Linux _IOC request encoding (dir 0 none, 1 write, 2 read).
internal static class LibcIoctl
{
    private const string LibraryName = "libc.so.6";

    [DllImport(LibraryName, SetLastError = true, EntryPoint = "ioctl")]
    private static extern int ioctl(int fd, nuint request, IntPtr data);

    public static ulong Encode(uint dir, int type, int nr, int size)
    {
        return ((ulong)dir << 30) | ((ulong)(uint)size << 16) | ((ulong)(uint)type << 8) | (ulong)(uint)nr;
    }

    public static ulong EncodeRead(int type, int nr, int size)
    {
        return Encode(2u, type, nr, size);
    }

    public static int Ioctl(int fd, ulong request)
    {
        return ioctl(fd, (nuint)request, IntPtr.Zero);
    }

    public static int IoctlBuffer(int fd, ulong request, IntPtr data)
    {
        return ioctl(fd, (nuint)request, data);
    }

    public static unsafe int IoctlOut(int fd, ulong request, out long value)
    {
        long v = 0;
        int result = ioctl(fd, (nuint)request, (IntPtr)(&v));
        value = v;
        return result;
    }

    public static unsafe int IoctlPointer(int fd, ulong request, void* data)
    {
        return ioctl(fd, (nuint)request, (IntPtr)data);
    }
}
