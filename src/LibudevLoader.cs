/*
 * Routes udev calls to whichever of three native bindings worked when the class was first used.
 * The static constructor opens and releases a context through LibudevNative, then Libudev1Native,
 * then Libudev0Native, and records in loaderKind the first one whose calls did not throw. Every
 * public method then passes its arguments to the matching binding. When no binding worked,
 * loaderKind stays None, an error is logged, and the wrappers return fallbacks without calling
 * native code: zero pointers, -1, a default NativeStringReader, or nothing for void methods.
 * FindAncestor is the only method with logic of its own: it walks a device's parent chain through
 * GetParent, GetSubsystem and GetDevtype.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Static class with a static constructor, so the runtime runs the probe once, before any member is
/// first used. Callers need no init call and cannot run the probe again.
/// </summary>
internal static class LibudevLoader
{
	/// <summary>
	/// Compile-time constant: wherever it is referenced, the value CharSet.Unicode is substituted
	/// at compile time.
	/// </summary>
	public const CharSet UnicodeCharSet = CharSet.Unicode;

	/// <summary>
	/// The binding chosen by the probe. It is readonly and assigned only in the static constructor,
	/// so it is fixed before any wrapper runs and never changes afterwards. Every dispatch below
	/// only reads it.
	/// </summary>
	private static readonly LoaderKind loaderKind;

	static LibudevLoader()
	{
		// Start from None so that, if all three probes throw, the class is left in the fallback
		// state.
		loaderKind = LoaderKind.None;
		// Each probe opens a context and releases it when it is non-zero. A missing library or
		// entry point shows up as an exception on the call. The empty catch swallows it so that
		// the next binding is tried. A probe that returns a zero context without throwing still
		// selects that binding.
		try
		{
			IntPtr udev = LibudevNative.OpenContext();
			if (udev != IntPtr.Zero)
			{
				// Release only a non-zero context, so the probe leaves nothing open.
				LibudevNative.Release(udev);
			}
			// The return right after this skips the later probes. The first binding that did not
			// throw wins, even if later ones would also work.
			loaderKind = LoaderKind.Default;
			return;
		}
		catch
		{
		}
		// Second probe, Libudev1Native. It runs only after the default probe threw.
		try
		{
			IntPtr udev = Libudev1Native.OpenContext();
			if (udev != IntPtr.Zero)
			{
				Libudev1Native.Release(udev);
			}
			loaderKind = LoaderKind.One;
			return;
		}
		catch
		{
		}
		// Last probe, Libudev0Native. The probes run in the order Default, One, Zero, while the
		// dispatch code below tests Default, Zero, One. Results are the same either way because
		// loaderKind holds exactly one value.
		try
		{
			IntPtr udev = Libudev0Native.OpenContext();
			if (udev != IntPtr.Zero)
			{
				Libudev0Native.Release(udev);
			}
			loaderKind = LoaderKind.Zero;
			return;
		}
		catch
		{
		}
		// Reached only when all three probes threw. The class stays usable, but from here on every
		// wrapper returns its fallback instead of calling native code.
		Rewired.Logger.LogError("Libudev was not found! This is a required dependency.", true);
	}

	/// <summary>
	/// Like most wrappers, this is a nested conditional that checks Default, then Zero, then One.
	/// It returns IntPtr zero when loaderKind is None.
	/// </summary>
	public static IntPtr ResolveHandle(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.ResolveHandle(udev) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.ResolveHandle(udev) : ((loaderKind == LoaderKind.One) ? Libudev1Native.ResolveHandle(udev) : new IntPtr(0)));
	}

	/// <summary>
	/// Void wrappers use a switch with no None case. With no binding they do nothing rather than
	/// throw.
	/// </summary>
	public static void Release(IntPtr udev)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			LibudevNative.Release(udev);
			break;
		case LoaderKind.Zero:
			Libudev0Native.Release(udev);
			break;
		case LoaderKind.One:
			Libudev1Native.Release(udev);
			break;
		}
	}

	/// <summary>
	/// With no binding this returns IntPtr zero, which looks the same as a failed native open.
	/// Callers should check for zero before passing the context on.
	/// </summary>
	public static IntPtr OpenContext()
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.OpenContext() : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.OpenContext() : ((loaderKind == LoaderKind.One) ? Libudev1Native.OpenContext() : new IntPtr(0)));
	}

	/// <summary>
	/// Wrappers that return int give -1 when no binding was found.
	/// </summary>
	public static int GetFlags(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetFlags(udev) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetFlags(udev) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetFlags(udev) : (-1)));
	}

	/// <summary>
	/// Without a binding the flags value is dropped and nothing happens.
	/// </summary>
	public static void SetFlags(IntPtr udev, int flags)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			LibudevNative.SetFlags(udev, flags);
			break;
		case LoaderKind.Zero:
			Libudev0Native.SetFlags(udev, flags);
			break;
		case LoaderKind.One:
			Libudev1Native.SetFlags(udev, flags);
			break;
		}
	}

	/// <summary>
	/// Wrappers that return strings give default(NativeStringReader) when no binding exists.
	/// FindAncestorCore reads such results with NativeStringReader.ReadString and treats a null or
	/// empty string as no match.
	/// </summary>
	public static NativeStringReader GetDeviceEntry(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetDeviceEntry(udev) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetDeviceEntry(udev) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetDeviceEntry(udev) : default(NativeStringReader)));
	}

	/// <summary>
	/// Takes a list-entry pointer rather than a context. The pointer is passed unchanged to the
	/// chosen binding.
	/// </summary>
	public static NativeStringReader GetSyspathEntry(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetSyspathEntry(list_entry) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetSyspathEntry(list_entry) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetSyspathEntry(list_entry) : default(NativeStringReader)));
	}

	public static NativeStringReader GetSysnameEntry(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetSysnameEntry(list_entry) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetSysnameEntry(list_entry) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetSysnameEntry(list_entry) : default(NativeStringReader)));
	}

	/// <summary>
	/// The context pointer is passed through as is. Zero comes back when no binding exists.
	/// </summary>
	public static IntPtr UdevGetUserdata(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.UdevGetUserdata(udev) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.UdevGetUserdata(udev) : ((loaderKind == LoaderKind.One) ? Libudev1Native.UdevGetUserdata(udev) : new IntPtr(0)));
	}

	/// <summary>
	/// Both pointers are passed on in the same order. Neither is checked for zero here.
	/// </summary>
	public static void SetReference(IntPtr monitor, IntPtr callback)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			LibudevNative.SetReference(monitor, callback);
			break;
		case LoaderKind.Zero:
			Libudev0Native.SetReference(monitor, callback);
			break;
		case LoaderKind.One:
			Libudev1Native.SetReference(monitor, callback);
			break;
		}
	}

	/// <summary>
	/// Pointer fallback is zero, as in the other pointer wrappers.
	/// </summary>
	public static IntPtr GetFirstChild(IntPtr callback)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetFirstChild(callback) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetFirstChild(callback) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetFirstChild(callback) : new IntPtr(0)));
	}

	/// <summary>
	/// Does nothing without a binding. In that state EnumerateNew also returns zero, so no real
	/// enumerate pointer can reach this call.
	/// </summary>
	public static void EnumerateUnref(IntPtr enumerate)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			LibudevNative.EnumerateUnref(enumerate);
			break;
		case LoaderKind.Zero:
			Libudev0Native.EnumerateUnref(enumerate);
			break;
		case LoaderKind.One:
			Libudev1Native.EnumerateUnref(enumerate);
			break;
		}
	}

	/// <summary>
	/// Zero fallback when no binding exists.
	/// </summary>
	public static IntPtr EnumerateRef(IntPtr enumerate)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.EnumerateRef(enumerate) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.EnumerateRef(enumerate) : ((loaderKind == LoaderKind.One) ? Libudev1Native.EnumerateRef(enumerate) : new IntPtr(0)));
	}

	/// <summary>
	/// Returns zero without a binding. The match and scan wrappers a caller would chain onto the
	/// result return -1 in that state anyway.
	/// </summary>
	public static IntPtr EnumerateNew(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.EnumerateNew(udev) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.EnumerateNew(udev) : ((loaderKind == LoaderKind.One) ? Libudev1Native.EnumerateNew(udev) : new IntPtr(0)));
	}

	/// <summary>
	/// The subsystem string is handed straight to the binding. How it is marshalled depends on that
	/// binding's declarations, not on this class.
	/// </summary>
	public static int EnumerateAddMatchSubsystem(IntPtr enumerate, string subsystem)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.EnumerateAddMatchSubsystem(enumerate, subsystem) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.EnumerateAddMatchSubsystem(enumerate, subsystem) : ((loaderKind == LoaderKind.One) ? Libudev1Native.EnumerateAddMatchSubsystem(enumerate, subsystem) : (-1)));
	}

	/// <summary>
	/// Int fallback of -1. The string is passed on unchanged.
	/// </summary>
	public static int SetAttributeValue(IntPtr monitor, string devtype)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.SetAttributeValue(monitor, devtype) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.SetAttributeValue(monitor, devtype) : ((loaderKind == LoaderKind.One) ? Libudev1Native.SetAttributeValue(monitor, devtype) : (-1)));
	}

	/// <summary>
	/// Three arguments are passed on in order. The two strings are not checked here.
	/// </summary>
	public static int ConfigureFilter(IntPtr monitor, string subsystem, string devType)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.ConfigureFilter(monitor, subsystem, devType) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.ConfigureFilter(monitor, subsystem, devType) : ((loaderKind == LoaderKind.One) ? Libudev1Native.ConfigureFilter(monitor, subsystem, devType) : (-1)));
	}

	/// <summary>
	/// Arguments are passed in the same order as received. The result is -1 without a binding.
	/// </summary>
	public static int AddMatchProperty(IntPtr monitor, string subsystem, string deviceType)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.AddMatchProperty(monitor, subsystem, deviceType) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.AddMatchProperty(monitor, subsystem, deviceType) : ((loaderKind == LoaderKind.One) ? Libudev1Native.AddMatchProperty(monitor, subsystem, deviceType) : (-1)));
	}

	/// <summary>
	/// Same pattern as the other match wrappers: the string arguments are passed through and -1 is
	/// returned when no binding exists.
	/// </summary>
	public static int AddMatchSysattr(IntPtr monitor, string tagfilter, string subsystem)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.AddMatchSysattr(monitor, tagfilter, subsystem) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.AddMatchSysattr(monitor, tagfilter, subsystem) : ((loaderKind == LoaderKind.One) ? Libudev1Native.AddMatchSysattr(monitor, tagfilter, subsystem) : (-1)));
	}

	/// <summary>
	/// Single-string match wrapper with the -1 fallback.
	/// </summary>
	public static int AddMatchSubsystem(IntPtr monitor, string tag)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.AddMatchSubsystem(monitor, tag) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.AddMatchSubsystem(monitor, tag) : ((loaderKind == LoaderKind.One) ? Libudev1Native.AddMatchSubsystem(monitor, tag) : (-1)));
	}

	/// <summary>
	/// Both pointers are passed through. -1 comes back when no binding exists.
	/// </summary>
	public static int EnumerateAddMatchParent(IntPtr enumerate, IntPtr parent)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.EnumerateAddMatchParent(enumerate, parent) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.EnumerateAddMatchParent(enumerate, parent) : ((loaderKind == LoaderKind.One) ? Libudev1Native.EnumerateAddMatchParent(enumerate, parent) : (-1)));
	}

	/// <summary>
	/// Returns -1 without a binding. At this level that cannot be told apart from a native result
	/// of -1.
	/// </summary>
	public static int GetDevnum(IntPtr monitor)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetDevnum(monitor) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetDevnum(monitor) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetDevnum(monitor) : (-1)));
	}

	/// <summary>
	/// Sysname is passed on unchanged. -1 fallback.
	/// </summary>
	public static int EnumerateAddMatchSysname(IntPtr enumerate, string sysname)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.EnumerateAddMatchSysname(enumerate, sysname) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.EnumerateAddMatchSysname(enumerate, sysname) : ((loaderKind == LoaderKind.One) ? Libudev1Native.EnumerateAddMatchSysname(enumerate, sysname) : (-1)));
	}

	/// <summary>
	/// String argument passed through. -1 when no binding exists.
	/// </summary>
	public static int SetSysattr(IntPtr monitor, string gTag)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.SetSysattr(monitor, gTag) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.SetSysattr(monitor, gTag) : ((loaderKind == LoaderKind.One) ? Libudev1Native.SetSysattr(monitor, gTag) : (-1)));
	}

	/// <summary>
	/// Returns -1 without a binding. EnumerateGetListEntry below then returns zero, so an
	/// enumeration loop ends at once.
	/// </summary>
	public static int EnumerateScanDevices(IntPtr enumerate)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.EnumerateScanDevices(enumerate) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.EnumerateScanDevices(enumerate) : ((loaderKind == LoaderKind.One) ? Libudev1Native.EnumerateScanDevices(enumerate) : (-1)));
	}

	/// <summary>
	/// The device pointer is passed through. -1 fallback.
	/// </summary>
	public static int GetTimeout(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetTimeout(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetTimeout(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetTimeout(device) : (-1)));
	}

	/// <summary>
	/// Zero fallback. A caller that walks the list from this entry therefore processes nothing when
	/// no binding exists.
	/// </summary>
	public static IntPtr EnumerateGetListEntry(IntPtr enumerate)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.EnumerateGetListEntry(enumerate) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.EnumerateGetListEntry(enumerate) : ((loaderKind == LoaderKind.One) ? Libudev1Native.EnumerateGetListEntry(enumerate) : new IntPtr(0)));
	}

	/// <summary>
	/// Pointer wrapper with a zero fallback.
	/// </summary>
	public static IntPtr GetListEntryName(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetListEntryName(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetListEntryName(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetListEntryName(device) : new IntPtr(0)));
	}

	/// <summary>
	/// Does nothing without a binding, like the other void wrappers.
	/// </summary>
	public static void DeviceUnref(IntPtr device)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			LibudevNative.DeviceUnref(device);
			break;
		case LoaderKind.Zero:
			Libudev0Native.DeviceUnref(device);
			break;
		case LoaderKind.One:
			Libudev1Native.DeviceUnref(device);
			break;
		}
	}

	/// <summary>
	/// Zero fallback when no binding exists.
	/// </summary>
	public static IntPtr GetDeviceList(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetDeviceList(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetDeviceList(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetDeviceList(device) : new IntPtr(0)));
	}

	/// <summary>
	/// The syspath string is passed on together with the context. Returns zero without a binding.
	/// </summary>
	public static IntPtr DeviceNewFromSyspath(IntPtr udev, string syspath)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.DeviceNewFromSyspath(udev, syspath) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.DeviceNewFromSyspath(udev, syspath) : ((loaderKind == LoaderKind.One) ? Libudev1Native.DeviceNewFromSyspath(udev, syspath) : new IntPtr(0)));
	}

	/// <summary>
	/// Same dispatch as the other wrappers, written as an if chain. The char delimiter and copy
	/// pointer are passed on unchanged, and zero comes back when loaderKind is None.
	/// </summary>
	public static IntPtr WatchDevice(IntPtr list_entry, char delim, IntPtr copy)
	{
		if (loaderKind == LoaderKind.Default)
		{
			return LibudevNative.WatchDevice(list_entry, delim, copy);
		}
		if (loaderKind == LoaderKind.Zero)
		{
			return Libudev0Native.WatchDevice(list_entry, delim, copy);
		}
		if (loaderKind == LoaderKind.One)
		{
			return Libudev1Native.WatchDevice(list_entry, delim, copy);
		}
		return new IntPtr(0);
	}

	/// <summary>
	/// Both strings are passed on after the context pointer. Zero fallback.
	/// </summary>
	public static IntPtr OpenDeviceByName(IntPtr udev, string systemPath, string subsystem)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.OpenDeviceByName(udev, systemPath, subsystem) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.OpenDeviceByName(udev, systemPath, subsystem) : ((loaderKind == LoaderKind.One) ? Libudev1Native.OpenDeviceByName(udev, systemPath, subsystem) : new IntPtr(0)));
	}

	/// <summary>
	/// Pointer wrapper with a zero fallback.
	/// </summary>
	public static IntPtr GetParentDevice(IntPtr devices)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetParentDevice(devices) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetParentDevice(devices) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetParentDevice(devices) : new IntPtr(0)));
	}

	/// <summary>
	/// FindAncestorCore calls this repeatedly to move up one level at a time. Its zero fallback
	/// also ends that walk when no binding exists.
	/// </summary>
	public static IntPtr GetParent(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetParent(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetParent(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetParent(device) : new IntPtr(0)));
	}

	/// <summary>
	/// Public entry point. It passes its arguments unchanged to FindAncestorCore.
	/// </summary>
	public static IntPtr FindAncestor(IntPtr device, string subsystem, string devtype)
	{
		return FindAncestorCore(device, subsystem, devtype);
	}

	/// <summary>
	/// Walks upward from device and returns the first ancestor whose subsystem equals the given
	/// subsystem, ignoring case. When devtype is non-empty, the ancestor's devtype must match too.
	/// The starting device itself is never tested, because the loop calls GetParent before the
	/// first comparison. Example: for a chain device -&gt; A (usb, usb_interface) -&gt; B (usb,
	/// usb_device), a search with USB and usb_device skips A on devtype and returns B. Returns zero
	/// when nothing matches or the chain ends.
	/// </summary>
	private static IntPtr FindAncestorCore(IntPtr device, string subsystem, string devtype)
	{
		// A zero device returns before the subsystem check, so a blank subsystem only throws when
		// the device is non-zero.
		if (device == IntPtr.Zero)
		{
			return IntPtr.Zero;
		}
		if (string.IsNullOrEmpty(subsystem))
		{
			// Thrown outside both try blocks, so this is the only failure the method lets reach
			// the caller.
			throw new ArgumentNullException("subsystem cannot be blank.");
		}
		try
		{
			// intPtr moves up one parent per iteration. Because the assignment is inside the
			// condition, the loop ends when GetParent returns zero, which includes the case of no
			// binding.
			IntPtr intPtr = device;
			while ((intPtr = GetParent(intPtr)) != IntPtr.Zero)
			{
				// Each ancestor is checked inside its own try. An exception while reading its
				// subsystem or devtype skips only that ancestor, and the loop moves on to the next
				// parent.
				try
				{
					string text = NativeStringReader.ReadString(GetSubsystem(intPtr));
					// Ancestors with no subsystem string are skipped, not treated as a match.
					if (string.IsNullOrEmpty(text))
					{
						continue;
					}
					if (!subsystem.Equals(text, StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					// An empty devtype accepts any devtype once the subsystem matches.
					if (string.IsNullOrEmpty(devtype))
					{
						return intPtr;
					}
					string constraint = NativeStringReader.ReadString(GetDevtype(intPtr));
					// If the ancestor has no devtype, constraint is null and Equals returns false.
					// Such an ancestor never matches a non-empty devtype.
					if (!devtype.Equals(constraint, StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					return intPtr;
				}
				catch
				{
				}
			}
		}
		catch
		{
		}
		// Reached when the chain ends without a match, or when GetParent threw and the outer
		// handler caught it.
		return IntPtr.Zero;
	}

	/// <summary>
	/// Returns a default reader without a binding.
	/// </summary>
	public static NativeStringReader GetDriverEntry(IntPtr dev)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetDriverEntry(dev) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetDriverEntry(dev) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetDriverEntry(dev) : default(NativeStringReader)));
	}

	/// <summary>
	/// FindAncestorCore calls this for every ancestor it visits.
	/// </summary>
	public static NativeStringReader GetSubsystem(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetSubsystem(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetSubsystem(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetSubsystem(device) : default(NativeStringReader)));
	}

	/// <summary>
	/// FindAncestorCore calls this only when a devtype constraint was given and the subsystem
	/// already matched.
	/// </summary>
	public static NativeStringReader GetDevtype(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetDevtype(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetDevtype(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetDevtype(device) : default(NativeStringReader)));
	}

	/// <summary>
	/// String wrapper with a default-reader fallback.
	/// </summary>
	public static NativeStringReader GetSyspath(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetSyspath(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetSyspath(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetSyspath(device) : default(NativeStringReader)));
	}

	/// <summary>
	/// Default reader when no binding exists.
	/// </summary>
	public static NativeStringReader GetSysname(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetSysname(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetSysname(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetSysname(device) : default(NativeStringReader)));
	}

	/// <summary>
	/// Same string fallback as the other getters.
	/// </summary>
	public static NativeStringReader GetSysnum(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetSysnum(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetSysnum(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetSysnum(device) : default(NativeStringReader)));
	}

	/// <summary>
	/// Returns a default reader without a binding.
	/// </summary>
	public static NativeStringReader GetDevnode(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetDevnode(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetDevnode(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetDevnode(device) : default(NativeStringReader)));
	}

	/// <summary>
	/// Int fallback of -1, like the other int wrappers.
	/// </summary>
	public static int GetIsInitialized(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetIsInitialized(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetIsInitialized(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetIsInitialized(device) : (-1)));
	}

	/// <summary>
	/// Zero fallback. A caller that iterates the returned list sees no entries.
	/// </summary>
	public static IntPtr GetDevlinksListEntry(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetDevlinksListEntry(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetDevlinksListEntry(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetDevlinksListEntry(device) : new IntPtr(0)));
	}

	/// <summary>
	/// Pointer to the first entry, or zero when no binding exists.
	/// </summary>
	public static IntPtr GetPropertiesListEntry(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetPropertiesListEntry(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetPropertiesListEntry(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetPropertiesListEntry(device) : new IntPtr(0)));
	}

	/// <summary>
	/// Zero fallback when no binding exists.
	/// </summary>
	public static IntPtr GetTagsListEntry(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetTagsListEntry(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetTagsListEntry(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetTagsListEntry(device) : new IntPtr(0)));
	}

	/// <summary>
	/// The key is passed through unchanged. A default reader comes back when no binding exists.
	/// </summary>
	public static NativeStringReader GetPropertyValue(IntPtr device, string key)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetPropertyValue(device, key) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetPropertyValue(device, key) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetPropertyValue(device, key) : default(NativeStringReader)));
	}

	/// <summary>
	/// String wrapper with a default-reader fallback.
	/// </summary>
	public static NativeStringReader GetAccessEntry(IntPtr devices)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetAccessEntry(devices) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetAccessEntry(devices) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetAccessEntry(devices) : default(NativeStringReader)));
	}

	/// <summary>
	/// Zero fallback.
	/// </summary>
	public static IntPtr GetDeviceHandle(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetDeviceHandle(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetDeviceHandle(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetDeviceHandle(device) : new IntPtr(0)));
	}

	/// <summary>
	/// Returns a default reader without a binding.
	/// </summary>
	public static NativeStringReader GetAction(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetAction(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetAction(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetAction(device) : default(NativeStringReader)));
	}

	/// <summary>
	/// The sysattr name is passed on unchanged. A default reader comes back when no binding exists.
	/// </summary>
	public static NativeStringReader GetSysattrValue(IntPtr device, string sysattr)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetSysattrValue(device, sysattr) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetSysattrValue(device, sysattr) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetSysattrValue(device, sysattr) : default(NativeStringReader)));
	}

	/// <summary>
	/// Zero fallback, so iteration over the returned list yields nothing.
	/// </summary>
	public static IntPtr GetSysattrListEntry(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetSysattrListEntry(device) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetSysattrListEntry(device) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetSysattrListEntry(device) : new IntPtr(0)));
	}

	/// <summary>
	/// Pointer wrapper with a zero fallback.
	/// </summary>
	public static IntPtr GetNextEntry(IntPtr dev)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetNextEntry(dev) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetNextEntry(dev) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetNextEntry(dev) : new IntPtr(0)));
	}

	/// <summary>
	/// Zero fallback when no binding exists.
	/// </summary>
	public static IntPtr GetOwner(IntPtr q)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetOwner(q) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetOwner(q) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetOwner(q) : new IntPtr(0)));
	}

	/// <summary>
	/// Unlike the other pointer wrappers, the fallback here is IntPtr(-1), not zero. A caller
	/// checking the result for zero will not detect the missing binding.
	/// </summary>
	public static IntPtr GetInitFlag(IntPtr entry)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetInitFlag(entry) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetInitFlag(entry) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetInitFlag(entry) : new IntPtr(-1)));
	}

	/// <summary>
	/// Returns zero with no binding. A loop that advances entries until zero therefore stops after
	/// its first step.
	/// </summary>
	public static IntPtr ListEntryGetNext(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.ListEntryGetNext(list_entry) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.ListEntryGetNext(list_entry) : ((loaderKind == LoaderKind.One) ? Libudev1Native.ListEntryGetNext(list_entry) : new IntPtr(0)));
	}

	/// <summary>
	/// The string is passed on with the pointer. Zero fallback.
	/// </summary>
	public static IntPtr OpenByName(IntPtr q, string r)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.OpenByName(q, r) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.OpenByName(q, r) : ((loaderKind == LoaderKind.One) ? Libudev1Native.OpenByName(q, r) : new IntPtr(0)));
	}

	/// <summary>
	/// Reads the name of a list entry, or a default reader when no binding exists.
	/// </summary>
	public static NativeStringReader ListEntryGetName(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.ListEntryGetName(list_entry) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.ListEntryGetName(list_entry) : ((loaderKind == LoaderKind.One) ? Libudev1Native.ListEntryGetName(list_entry) : default(NativeStringReader)));
	}

	/// <summary>
	/// Reads the value of a list entry, with the same default-reader fallback.
	/// </summary>
	public static NativeStringReader ListEntryGetValue(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.ListEntryGetValue(list_entry) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.ListEntryGetValue(list_entry) : ((loaderKind == LoaderKind.One) ? Libudev1Native.ListEntryGetValue(list_entry) : default(NativeStringReader)));
	}

	/// <summary>
	/// Zero fallback.
	/// </summary>
	public static IntPtr GetSeatHandle(IntPtr h)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetSeatHandle(h) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetSeatHandle(h) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetSeatHandle(h) : new IntPtr(0)));
	}

	/// <summary>
	/// Does nothing when no binding exists.
	/// </summary>
	public static void MonitorUnref(IntPtr monitor)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			LibudevNative.MonitorUnref(monitor);
			break;
		case LoaderKind.Zero:
			Libudev0Native.MonitorUnref(monitor);
			break;
		case LoaderKind.One:
			Libudev1Native.MonitorUnref(monitor);
			break;
		}
	}

	/// <summary>
	/// Pointer wrapper with a zero fallback.
	/// </summary>
	public static IntPtr GetDevicePointer(IntPtr h)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetDevicePointer(h) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetDevicePointer(h) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetDevicePointer(h) : new IntPtr(0)));
	}

	/// <summary>
	/// Returns zero without a binding. The monitor wrappers that follow (filters, enable,
	/// descriptor, receive) then return -1 or zero fallbacks as well.
	/// </summary>
	public static IntPtr MonitorNewFromNetlink(IntPtr udev, string name)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.MonitorNewFromNetlink(udev, name) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.MonitorNewFromNetlink(udev, name) : ((loaderKind == LoaderKind.One) ? Libudev1Native.MonitorNewFromNetlink(udev, name) : new IntPtr(0)));
	}

	/// <summary>
	/// Both arguments are passed through. Zero comes back when no binding exists.
	/// </summary>
	public static IntPtr GetChildDevice(IntPtr hwdb, string modalias)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetChildDevice(hwdb, modalias) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetChildDevice(hwdb, modalias) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetChildDevice(hwdb, modalias) : new IntPtr(0)));
	}

	/// <summary>
	/// -1 fallback when no binding exists.
	/// </summary>
	public static int MonitorEnableReceiving(IntPtr monitor)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.MonitorEnableReceiving(monitor) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.MonitorEnableReceiving(monitor) : ((loaderKind == LoaderKind.One) ? Libudev1Native.MonitorEnableReceiving(monitor) : (-1)));
	}

	/// <summary>
	/// The int argument is passed on unchanged. -1 fallback.
	/// </summary>
	public static int SetMonitorIndex(IntPtr iter, int q)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.SetMonitorIndex(iter, q) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.SetMonitorIndex(iter, q) : ((loaderKind == LoaderKind.One) ? Libudev1Native.SetMonitorIndex(iter, q) : (-1)));
	}

	/// <summary>
	/// Returns -1 without a binding. A caller that tests for negative values covers that case along
	/// with native errors.
	/// </summary>
	public static int MonitorGetFd(IntPtr monitor)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.MonitorGetFd(monitor) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.MonitorGetFd(monitor) : ((loaderKind == LoaderKind.One) ? Libudev1Native.MonitorGetFd(monitor) : (-1)));
	}

	/// <summary>
	/// Zero fallback. A receive loop that stops on zero ends at once when no binding exists.
	/// </summary>
	public static IntPtr MonitorReceiveDevice(IntPtr monitor)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.MonitorReceiveDevice(monitor) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.MonitorReceiveDevice(monitor) : ((loaderKind == LoaderKind.One) ? Libudev1Native.MonitorReceiveDevice(monitor) : new IntPtr(0)));
	}

	/// <summary>
	/// Subsystem and devtype strings are passed on in that order. -1 fallback.
	/// </summary>
	public static int MonitorFilterAddMatchSubsystemDevtype(IntPtr monitor, string subsystem, string devtype)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.MonitorFilterAddMatchSubsystemDevtype(monitor, subsystem, devtype) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.MonitorFilterAddMatchSubsystemDevtype(monitor, subsystem, devtype) : ((loaderKind == LoaderKind.One) ? Libudev1Native.MonitorFilterAddMatchSubsystemDevtype(monitor, subsystem, devtype) : (-1)));
	}

	/// <summary>
	/// The string is passed through. -1 when no binding exists.
	/// </summary>
	public static int RemoveMatch(IntPtr q, string tag)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.RemoveMatch(q, tag) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.RemoveMatch(q, tag) : ((loaderKind == LoaderKind.One) ? Libudev1Native.RemoveMatch(q, tag) : (-1)));
	}

	/// <summary>
	/// -1 fallback.
	/// </summary>
	public static int MonitorFilterUpdate(IntPtr monitor)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.MonitorFilterUpdate(monitor) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.MonitorFilterUpdate(monitor) : ((loaderKind == LoaderKind.One) ? Libudev1Native.MonitorFilterUpdate(monitor) : (-1)));
	}

	/// <summary>
	/// Int wrapper returning -1 without a binding.
	/// </summary>
	public static int GetHasParent(IntPtr q)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetHasParent(q) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetHasParent(q) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetHasParent(q) : (-1)));
	}

	/// <summary>
	/// Zero fallback.
	/// </summary>
	public static IntPtr GetDevlinks(IntPtr q)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetDevlinks(q) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetDevlinks(q) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetDevlinks(q) : new IntPtr(0)));
	}

	/// <summary>
	/// Does nothing without a binding.
	/// </summary>
	public static void ClearDevlinks(IntPtr enumerate)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			LibudevNative.ClearDevlinks(enumerate);
			break;
		case LoaderKind.Zero:
			Libudev0Native.ClearDevlinks(enumerate);
			break;
		case LoaderKind.One:
			Libudev1Native.ClearDevlinks(enumerate);
			break;
		}
	}

	/// <summary>
	/// Zero fallback when no binding exists.
	/// </summary>
	public static IntPtr GetMonitorHandle(IntPtr entry)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetMonitorHandle(entry) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetMonitorHandle(entry) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetMonitorHandle(entry) : new IntPtr(0)));
	}

	/// <summary>
	/// Pointer wrapper with a zero fallback.
	/// </summary>
	public static IntPtr GetTagHandle(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetTagHandle(list_entry) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetTagHandle(list_entry) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetTagHandle(list_entry) : new IntPtr(0)));
	}

	/// <summary>
	/// -1 when no binding exists.
	/// </summary>
	public static int GetSeqnum(IntPtr q)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetSeqnum(q) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetSeqnum(q) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetSeqnum(q) : (-1)));
	}

	/// <summary>
	/// Int fallback of -1.
	/// </summary>
	public static int GetDevtypeFlag(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetDevtypeFlag(udev) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetDevtypeFlag(udev) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetDevtypeFlag(udev) : (-1)));
	}

	/// <summary>
	/// Both pointers are passed through in order. -1 fallback.
	/// </summary>
	public static int ReceiveDevice(IntPtr ctx, IntPtr spec)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.ReceiveDevice(ctx, spec) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.ReceiveDevice(ctx, spec) : ((loaderKind == LoaderKind.One) ? Libudev1Native.ReceiveDevice(ctx, spec) : (-1)));
	}

	/// <summary>
	/// Three pointers are passed on unchanged. -1 when no binding exists.
	/// </summary>
	public static int SelectDevice(IntPtr ctx, IntPtr spec, IntPtr addr)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.SelectDevice(ctx, spec, addr) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.SelectDevice(ctx, spec, addr) : ((loaderKind == LoaderKind.One) ? Libudev1Native.SelectDevice(ctx, spec, addr) : (-1)));
	}

	/// <summary>
	/// Zero fallback.
	/// </summary>
	public static IntPtr GetWatchHandle(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetWatchHandle(udev) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetWatchHandle(udev) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetWatchHandle(udev) : new IntPtr(0)));
	}

	/// <summary>
	/// Pointer wrapper with a zero fallback.
	/// </summary>
	public static IntPtr GetFdHandle(IntPtr ctx)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetFdHandle(ctx) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetFdHandle(ctx) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetFdHandle(ctx) : new IntPtr(0)));
	}

	/// <summary>
	/// Zero fallback when no binding exists.
	/// </summary>
	public static IntPtr GetUserData(IntPtr mon)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.GetUserData(mon) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.GetUserData(mon) : ((loaderKind == LoaderKind.One) ? Libudev1Native.GetUserData(mon) : new IntPtr(0)));
	}

	/// <summary>
	/// Unlike the other wrappers, the string comes first here, followed by two pointers. The
	/// argument order must match each binding's declaration.
	/// </summary>
	public static int ConnectDevice(string runtimePath, IntPtr ctx, IntPtr error)
	{
		return (loaderKind == LoaderKind.Default) ? LibudevNative.ConnectDevice(runtimePath, ctx, error) : ((loaderKind == LoaderKind.Zero) ? Libudev0Native.ConnectDevice(runtimePath, ctx, error) : ((loaderKind == LoaderKind.One) ? Libudev1Native.ConnectDevice(runtimePath, ctx, error) : (-1)));
	}

	/// <summary>
	/// The possible bindings. None is 0, the enum default, and is what loaderKind keeps when all
	/// probes throw. Default, Zero and One select LibudevNative, Libudev0Native and Libudev1Native
	/// in the dispatch code.
	/// </summary>
	private enum LoaderKind
	{
		None = 0,
		Default = 1,
		Zero = 2,
		One = 3
	}
}
