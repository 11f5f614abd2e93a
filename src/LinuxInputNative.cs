using System;
using System.Runtime.InteropServices;
using Rewired.Utils.Classes.Data;

// fd_set helpers and libc select().
internal static class LinuxInputNative {
    private const int FdSetSize = 128; // sizeof(fd_set): 1024 descriptor bits

    [DllImport("libc.so.6", SetLastError = true, EntryPoint = "select")]
    public static extern int Select(int nfds, IntPtr readfds, IntPtr writefds, IntPtr exceptfds, IntPtr timeout);

    public static NativeBuffer CreateFdSet() {
        return new NativeBuffer(FdSetSize);
    }

    public static void FdZero(NativeBuffer set) {
        for (int i = 0; i < FdSetSize; i++) Marshal.WriteByte((IntPtr)set, i, 0);
    }

    // fd_set is an array of native longs; on little-endian machines bit fd sits in byte fd / 8
    public static void FdSet(int fd, NativeBuffer set) {
        Marshal.WriteByte((IntPtr)set, fd / 8, (byte)(Marshal.ReadByte((IntPtr)set, fd / 8) | (1 << (fd % 8))));
    }

    public static bool FdIsSet(int fd, NativeBuffer set) {
        return (Marshal.ReadByte((IntPtr)set, fd / 8) & (1 << (fd % 8))) != 0;
    }
}
