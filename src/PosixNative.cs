/*
 * Declares P/Invoke bindings to the C library calls open, fcntl, close, read and write, which work
 * on integer file descriptors, together with a set of integer constants. Callers get a descriptor
 * from Open, pass it to Fcntl, Read and Write, and release it with Close. Every binding names
 * libc.so.6 directly, so the calls only resolve where that shared library can be loaded.
 */
using System;
using System.Runtime.InteropServices;

static class PosixNative
{
	internal const string LibcName = "libc.so.6";

	public const int ReadWriteMode = 3;
	public const int ModeZero = 0;
	public const int ModeOne = 1;
	public const int ModeTwo = 2;
	public const int Flag100 = 100;
	public const int Flag200 = 200;
	public const int Flag400 = 400;
	public const int Flag1000 = 1000;
	public const int Flag2000 = 2000;
	public const int Flag4000 = 4000;
	public const int Flag10000 = 10000;
	public const int Flag20000 = 20000;
	public const int Flag40000 = 40000;
	public const int Flag100000 = 100000;
	public const int Flag200000 = 200000;
	public const int Flag400000 = 400000;
	public const int Flag1000000 = 1000000;
	public const int Flag2000000 = 2000000;
	public const int Flag4000000 = 4000000;
	public const int Flag10000000 = 10000000;
	public const int Flag20000000 = 20000000;
	public const int Flag4000Alt = 4000;
	public const int Code00 = 0;
	public const int Code01 = 1;
	public const int Code02 = 2;
	public const int Code03 = 3;
	public const int Code04 = 4;
	public const int Code05 = 5;
	public const int Code06 = 6;
	public const int Code07 = 7;
	public const int Code08 = 8;
	public const int Code09 = 9;
	public const int Code10 = 10;
	public const int Code11 = 11;
	public const int Code12 = 12;
	public const int Code13 = 13;
	public const int Code14 = 14;
	public const int Code15 = 15;
	public const int Code16 = 16;
	public const int Code17 = 17;
	public const int StateZero = 0;
	public const int StateOne = 1;
	public const int StateTwo = 2;
	public const int StateOneAlt = 1;
	public const int FlagNone = 0;
	public const int FlagBit0 = 1;
	public const int FlagBit1 = 2;
	public const int FlagBit2 = 4;
	public const int FlagBit3 = 8;
	public const int ModeFlag1 = 1;
	public const int ModeFlag2 = 2;
	public const int ModeFlag4 = 4;
	public const int ModeFlag8 = 8;
	public const int ModeFlag32 = 32;
	public const int ModeFlag64 = 64;
	public const int ModeFlag128 = 128;
	public const int ModeFlag192 = 192;
	public const int ModeFlag1024 = 1024;
	/// <summary>
	/// The path is marshalled as a null-terminated ANSI string. The result is a non-negative
	/// descriptor, or -1 when the call fails.
	/// </summary>
	[DllImport("libc.so.6", EntryPoint = "open")]
	public static extern int Open([MarshalAs(UnmanagedType.LPStr)] string __file, int __oflag);
	/// <summary>
	/// Binds the same open export with an extra mode argument, which is the permission set applied
	/// when the call creates the file.
	/// </summary>
	[DllImport("libc.so.6", EntryPoint = "open")]
	public static extern int Open([MarshalAs(UnmanagedType.LPStr)] string __file, int __oflag, int mode);
	/// <summary>
	/// These three overloads all bind the single fcntl export, and the caller picks the one whose
	/// argument count matches the command.
	/// </summary>
	[DllImport("libc.so.6", EntryPoint = "fcntl")]
	public static extern int Fcntl(int __fd, int __cmd);
	[DllImport("libc.so.6", EntryPoint = "fcntl")]
	public static extern int Fcntl(int __fd, int __cmd, int __arg);
	[DllImport("libc.so.6", EntryPoint = "fcntl")]	
	public static extern int Fcntl(int __fd, int __cmd, int __arg1, int __arg2);
	/// <summary>
	/// Returns 0 on success or -1 on failure. After it returns, the descriptor number must not be
	/// used again.
	/// </summary>
	[DllImport("libc.so.6", EntryPoint = "close")]
	public static extern int Close(int __fd);
}

/// <summary>
/// Read and Write copy between a descriptor and unmanaged memory. The caller owns the buffer and
/// must make it at least __n bytes long. The result is the byte count moved, 0 when a read reaches
/// end of input, or -1 on error.
/// </summary>
static class PosixIo
{
	internal const string LibcName = "libc.so.6";

	[DllImport("libc.so.6", EntryPoint = "read")]	
	public static extern int Read(int __fd, IntPtr __buf, int __n);
	[DllImport("libc.so.6", EntryPoint = "write")]
	public static extern int Write(int __fd, IntPtr __buf, int __n);
}
