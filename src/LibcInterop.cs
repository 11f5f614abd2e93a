/*
 * Binds open, fcntl and close from the GNU C library by platform invoke and mirrors the Linux
 * values of open flags, fcntl commands, lock types, flock operations and seek origins. The values
 * are hard-coded rather than read from system headers, so they hold only where they match the
 * running Linux target.
 */
using System.Runtime.InteropServices;

internal static class LibcInterop {

	/// <summary>
	/// The library is looked up by this file name at run time; a system without it fails on first
	/// call with DllNotFoundException.
	/// </summary>
	internal const string LibcName = "libc.so.6";

	/// <summary>
	/// Mask for access mode bits: with O_RDWR | O_NONBLOCK = 0x0802, 0x0802 &amp; 3 gives 2, which
	/// is O_RDWR.
	/// </summary>
	public const int O_ACCMODE = 3;
	public const int O_RDONLY = 0;
	public const int O_WRONLY = 1;
	public const int O_RDWR = 2;
	public const int O_CREAT = 0x0040;
	public const int O_EXCL = 0x0080;
	public const int O_NOCTTY = 0x0100;
	public const int O_TRUNC = 0x0200;
	public const int O_APPEND = 0x0400;
	public const int O_NONBLOCK = 0x0800;
	public const int O_DSYNC = 0x1000;
	public const int O_ASYNC = 0x2000;
	public const int O_DIRECT = 0x4000;
	public const int O_LARGEFILE = 0x8000;
	public const int O_DIRECTORY = 0x10000;
	public const int O_NOFOLLOW = 0x20000;
	public const int O_NOATIME = 0x40000;
	public const int O_CLOEXEC = 0x80000;
	public const int O_SYNC = 0x100000;
	public const int O_PATH = 0x200000;
	/// <summary>
	/// O_TMPFILE carries the O_DIRECTORY bit, so a test for O_DIRECTORY alone also matches
	/// O_TMPFILE.
	/// </summary>
	public const int O_TMPFILE = 0x400000 | O_DIRECTORY;
	/// <summary>
	/// Same value as O_NONBLOCK.
	/// </summary>
	public const int O_NDELAY = 0x0800;
	public const int F_DUPFD = 0;
	public const int F_GETFD = 1;
	public const int F_SETFD = 2;
	public const int F_GETFL = 3;
	public const int F_SETFL = 4;
	public const int F_GETLK = 5;
	public const int F_SETLK = 6;
	public const int F_SETLKW = 7;
	public const int F_SETOWN = 8;
	public const int F_GETOWN = 9;
	public const int F_SETSIG = 10;
	public const int F_GETSIG = 11;
	public const int F_GETLK64 = 12;
	public const int F_SETLK64 = 13;
	public const int F_SETLKW64 = 14;
	public const int F_SETOWN_EX = 15;
	public const int F_GETOWN_EX = 16;
	public const int F_GETOWNER_UIDS = 17;
	/// <summary>
	/// These are lock types stored in a lock record, not fcntl commands.
	/// </summary>
	public const int F_RDLCK = 0;
	public const int F_WRLCK = 1;
	public const int F_UNLCK = 2;

	public const int FD_CLOEXEC = 0x0001;

	public const int SEEK_SET = 0;
	public const int SEEK_CUR = 1;
	public const int SEEK_END = 2;

	public const int F_EXLCK = 4;
	public const int F_SHLCK = 8;

	public const int LOCK_SH = 1;
	public const int LOCK_EX = 2;
	public const int LOCK_NB = 4;
	public const int LOCK_UN = 8;
	public const int LOCK_MAND = 32;
	public const int LOCK_READ = 64;
	public const int LOCK_WRITE = 128;
	public const int LOCK_RW = 192;
	public const int F_LINUX_SPECIFIC_BASE = 1024;

	/// <summary>
	/// SetLastError keeps errno for Marshal.GetLastWin32Error after a call; open returns a
	/// descriptor or -1 on failure.
	/// </summary>
	[DllImport(LibcName, SetLastError = true)]
	public static extern int open([MarshalAs(UnmanagedType.LPStr)] string path, int oflag);

	/// <summary>
	/// Overload with a third argument for permission bits used when a file is created.
	/// </summary>
	[DllImport(LibcName, SetLastError = true)]
	public static extern int open([MarshalAs(UnmanagedType.LPStr)] string path, int oflag, int permissionFlags);

	[DllImport(LibcName, SetLastError = true)]
	public static extern int fcntl(int fd, int cmd);

	[DllImport(LibcName, SetLastError = true)]
	public static extern int fcntl(int fd, int cmd, int value);

	/// <summary>
	/// Overload passing two extra integer arguments after the command.
	/// </summary>
	[DllImport(LibcName, SetLastError = true)]
	public static extern int fcntl(int fd, int cmd, int typeWhenceStartLengthPid, int pid);

	[DllImport(LibcName, SetLastError = true)]
	public static extern int close(int fd);
}
