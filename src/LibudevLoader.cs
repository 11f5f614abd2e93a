using System;
using System.Runtime.InteropServices;

internal static class LibudevLoader
{
	public const CharSet UnicodeCharSet = CharSet.Unicode;

	private static readonly LoaderKind loaderKind;

	static LibudevLoader()
	{
		loaderKind = LoaderKind.None;
		try
		{
			IntPtr udev = PrimaryNative.OpenContext();
			if (udev != IntPtr.Zero)
			{
				PrimaryNative.Release(udev);
			}
			loaderKind = LoaderKind.Default;
			return;
		}
		catch
		{
		}
		try
		{
			IntPtr udev = TertiaryNative.OpenContext();
			if (udev != IntPtr.Zero)
			{
				TertiaryNative.Release(udev);
			}
			loaderKind = LoaderKind.One;
			return;
		}
		catch
		{
		}
		try
		{
			IntPtr udev = SecondaryNative.OpenContext();
			if (udev != IntPtr.Zero)
			{
				SecondaryNative.Release(udev);
			}
			loaderKind = LoaderKind.Zero;
			return;
		}
		catch
		{
		}
		Rewired.Logger.LogError("Libudev was not found! This is a required dependency.", true);
	}

	public static IntPtr ResolveHandle(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.ResolveHandle(udev) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.ResolveHandle(udev) : ((loaderKind == LoaderKind.One) ? TertiaryNative.ResolveHandle(udev) : new IntPtr(0)));
	}

	public static void Release(IntPtr udev)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			PrimaryNative.Release(udev);
			break;
		case LoaderKind.Zero:
			SecondaryNative.Release(udev);
			break;
		case LoaderKind.One:
			TertiaryNative.Release(udev);
			break;
		}
	}

	public static IntPtr OpenContext()
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.OpenContext() : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.OpenContext() : ((loaderKind == LoaderKind.One) ? TertiaryNative.OpenContext() : new IntPtr(0)));
	}

	public static int GetFlags(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetFlags(udev) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetFlags(udev) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetFlags(udev) : (-1)));
	}

	public static void SetFlags(IntPtr udev, int flags)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			PrimaryNative.SetFlags(udev, flags);
			break;
		case LoaderKind.Zero:
			SecondaryNative.SetFlags(udev, flags);
			break;
		case LoaderKind.One:
			TertiaryNative.SetFlags(udev, flags);
			break;
		}
	}

	public static NativeStringReader GetDeviceEntry(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDeviceEntry(udev) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDeviceEntry(udev) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDeviceEntry(udev) : default(NativeStringReader)));
	}

	public static NativeStringReader GetSyspathEntry(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSyspathEntry(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSyspathEntry(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSyspathEntry(list_entry) : default(NativeStringReader)));
	}

	public static NativeStringReader GetSysnameEntry(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSysnameEntry(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSysnameEntry(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSysnameEntry(list_entry) : default(NativeStringReader)));
	}

	public static IntPtr GetParent(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetParent(udev) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetParent(udev) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetParent(udev) : new IntPtr(0)));
	}

	public static void SetReference(IntPtr monitor, IntPtr callback)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			PrimaryNative.SetReference(monitor, callback);
			break;
		case LoaderKind.Zero:
			SecondaryNative.SetReference(monitor, callback);
			break;
		case LoaderKind.One:
			TertiaryNative.SetReference(monitor, callback);
			break;
		}
	}

	public static IntPtr GetFirstChild(IntPtr callback)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetFirstChild(callback) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetFirstChild(callback) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetFirstChild(callback) : new IntPtr(0)));
	}

	public static void Unref(IntPtr monitor)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			PrimaryNative.Unref(monitor);
			break;
		case LoaderKind.Zero:
			SecondaryNative.Unref(monitor);
			break;
		case LoaderKind.One:
			TertiaryNative.Unref(monitor);
			break;
		}
	}

	public static IntPtr GetDevnode(IntPtr monitor)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDevnode(monitor) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDevnode(monitor) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDevnode(monitor) : new IntPtr(0)));
	}

	public static IntPtr GetMonitor(IntPtr subsystem)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetMonitor(subsystem) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetMonitor(subsystem) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetMonitor(subsystem) : new IntPtr(0)));
	}

	public static int GetAttributeValue(IntPtr monitor, string subsystem)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetAttributeValue(monitor, subsystem) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetAttributeValue(monitor, subsystem) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetAttributeValue(monitor, subsystem) : (-1)));
	}

	public static int SetAttributeValue(IntPtr monitor, string devtype)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.SetAttributeValue(monitor, devtype) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.SetAttributeValue(monitor, devtype) : ((loaderKind == LoaderKind.One) ? TertiaryNative.SetAttributeValue(monitor, devtype) : (-1)));
	}

	public static int ConfigureFilter(IntPtr monitor, string subsystem, string devType)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.ConfigureFilter(monitor, subsystem, devType) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.ConfigureFilter(monitor, subsystem, devType) : ((loaderKind == LoaderKind.One) ? TertiaryNative.ConfigureFilter(monitor, subsystem, devType) : (-1)));
	}

	public static int AddMatchProperty(IntPtr monitor, string subsystem, string deviceType)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.AddMatchProperty(monitor, subsystem, deviceType) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.AddMatchProperty(monitor, subsystem, deviceType) : ((loaderKind == LoaderKind.One) ? TertiaryNative.AddMatchProperty(monitor, subsystem, deviceType) : (-1)));
	}

	public static int AddMatchSysattr(IntPtr monitor, string tagfilter, string subsystem)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.AddMatchSysattr(monitor, tagfilter, subsystem) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.AddMatchSysattr(monitor, tagfilter, subsystem) : ((loaderKind == LoaderKind.One) ? TertiaryNative.AddMatchSysattr(monitor, tagfilter, subsystem) : (-1)));
	}

	public static int AddMatchSubsystem(IntPtr monitor, string tag)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.AddMatchSubsystem(monitor, tag) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.AddMatchSubsystem(monitor, tag) : ((loaderKind == LoaderKind.One) ? TertiaryNative.AddMatchSubsystem(monitor, tag) : (-1)));
	}

	public static int CompareDevices(IntPtr monitor, IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.CompareDevices(monitor, device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.CompareDevices(monitor, device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.CompareDevices(monitor, device) : (-1)));
	}

	public static int GetDevnum(IntPtr monitor)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDevnum(monitor) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDevnum(monitor) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDevnum(monitor) : (-1)));
	}

	public static int CheckSysattr(IntPtr monitor, string subsystem)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.CheckSysattr(monitor, subsystem) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.CheckSysattr(monitor, subsystem) : ((loaderKind == LoaderKind.One) ? TertiaryNative.CheckSysattr(monitor, subsystem) : (-1)));
	}

	public static int SetSysattr(IntPtr monitor, string gTag)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.SetSysattr(monitor, gTag) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.SetSysattr(monitor, gTag) : ((loaderKind == LoaderKind.One) ? TertiaryNative.SetSysattr(monitor, gTag) : (-1)));
	}

	public static int GetMonitorFd(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetMonitorFd(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetMonitorFd(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetMonitorFd(device) : (-1)));
	}

	public static int GetTimeout(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetTimeout(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetTimeout(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetTimeout(device) : (-1)));
	}

	public static IntPtr GetNextListEntry(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetNextListEntry(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetNextListEntry(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetNextListEntry(device) : new IntPtr(0)));
	}

	public static IntPtr GetListEntryName(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetListEntryName(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetListEntryName(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetListEntryName(device) : new IntPtr(0)));
	}

	public static void FreeList(IntPtr device)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			PrimaryNative.FreeList(device);
			break;
		case LoaderKind.Zero:
			SecondaryNative.FreeList(device);
			break;
		case LoaderKind.One:
			TertiaryNative.FreeList(device);
			break;
		}
	}

	public static IntPtr GetDeviceList(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDeviceList(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDeviceList(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDeviceList(device) : new IntPtr(0)));
	}

	public static IntPtr FindDevice(IntPtr dev, string attr)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.FindDevice(dev, attr) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.FindDevice(dev, attr) : ((loaderKind == LoaderKind.One) ? TertiaryNative.FindDevice(dev, attr) : new IntPtr(0)));
	}

	public static IntPtr WatchDevice(IntPtr list_entry, char delim, IntPtr copy)
	{
		if (loaderKind == LoaderKind.Default)
		{
			return PrimaryNative.WatchDevice(list_entry, delim, copy);
		}
		if (loaderKind == LoaderKind.Zero)
		{
			return SecondaryNative.WatchDevice(list_entry, delim, copy);
		}
		if (loaderKind == LoaderKind.One)
		{
			return TertiaryNative.WatchDevice(list_entry, delim, copy);
		}
		return new IntPtr(0);
	}

	public static IntPtr OpenDeviceByName(IntPtr udev, string systemPath, string subsystem)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.OpenDeviceByName(udev, systemPath, subsystem) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.OpenDeviceByName(udev, systemPath, subsystem) : ((loaderKind == LoaderKind.One) ? TertiaryNative.OpenDeviceByName(udev, systemPath, subsystem) : new IntPtr(0)));
	}

	public static IntPtr GetParentDevice(IntPtr devices)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetParentDevice(devices) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetParentDevice(devices) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetParentDevice(devices) : new IntPtr(0)));
	}

	public static IntPtr GetNextAncestor(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetNextAncestor(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetNextAncestor(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetNextAncestor(list_entry) : new IntPtr(0)));
	}

	public static IntPtr FindAncestor(IntPtr enumerator, string subsystem, string sysname)
	{
		return FindAncestorCore(enumerator, subsystem, sysname);
	}

	private static IntPtr FindAncestorCore(IntPtr enumerator, string subsystem, string sysname)
	{
		if (enumerator == IntPtr.Zero)
		{
			return IntPtr.Zero;
		}
		if (string.IsNullOrEmpty(subsystem))
		{
			throw new ArgumentNullException("subsystem cannot be blank.");
		}
		try
		{
			IntPtr intPtr = enumerator;
			while ((intPtr = GetNextAncestor(intPtr)) != IntPtr.Zero)
			{
				try
				{
					string text = NativeStringReader.ReadString(GetNameEntry(intPtr));
					if (string.IsNullOrEmpty(text))
					{
						continue;
					}
					if (!subsystem.Equals(text, StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					if (string.IsNullOrEmpty(sysname))
					{
						return intPtr;
					}
					string constraint = NativeStringReader.ReadString(GetValueEntry(intPtr));
					if (!sysname.Equals(constraint, StringComparison.OrdinalIgnoreCase))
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
		return IntPtr.Zero;
	}

	public static NativeStringReader GetDriverEntry(IntPtr dev)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDriverEntry(dev) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDriverEntry(dev) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDriverEntry(dev) : default(NativeStringReader)));
	}

	public static NativeStringReader GetNameEntry(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetNameEntry(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetNameEntry(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetNameEntry(list_entry) : default(NativeStringReader)));
	}

	public static NativeStringReader GetValueEntry(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetValueEntry(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetValueEntry(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetValueEntry(list_entry) : default(NativeStringReader)));
	}

	public static NativeStringReader GetSubsystemEntry(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSubsystemEntry(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSubsystemEntry(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSubsystemEntry(list_entry) : default(NativeStringReader)));
	}

	public static NativeStringReader GetDevtypeEntry(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDevtypeEntry(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDevtypeEntry(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDevtypeEntry(list_entry) : default(NativeStringReader)));
	}

	public static NativeStringReader GetDevnodeEntry(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDevnodeEntry(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDevnodeEntry(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDevnodeEntry(list_entry) : default(NativeStringReader)));
	}

	public static NativeStringReader GetSysnumEntry(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSysnumEntry(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSysnumEntry(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSysnumEntry(list_entry) : default(NativeStringReader)));
	}

	public static int GetMajor(IntPtr monitor)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetMajor(monitor) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetMajor(monitor) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetMajor(monitor) : (-1)));
	}

	public static IntPtr GetParentNode(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetParentNode(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetParentNode(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetParentNode(device) : new IntPtr(0)));
	}

	public static IntPtr GetSiblingNode(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSiblingNode(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSiblingNode(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSiblingNode(device) : new IntPtr(0)));
	}

	public static IntPtr GetLinkHandle(IntPtr monitor)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetLinkHandle(monitor) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetLinkHandle(monitor) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetLinkHandle(monitor) : new IntPtr(0)));
	}

	public static NativeStringReader GetPropertyEntry(IntPtr enumerate, string v)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetPropertyEntry(enumerate, v) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetPropertyEntry(enumerate, v) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetPropertyEntry(enumerate, v) : default(NativeStringReader)));
	}

	public static NativeStringReader GetAccessEntry(IntPtr devices)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetAccessEntry(devices) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetAccessEntry(devices) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetAccessEntry(devices) : default(NativeStringReader)));
	}

	public static IntPtr GetDeviceHandle(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDeviceHandle(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDeviceHandle(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDeviceHandle(device) : new IntPtr(0)));
	}

	public static NativeStringReader GetModelEntry(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetModelEntry(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetModelEntry(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetModelEntry(list_entry) : default(NativeStringReader)));
	}

	public static NativeStringReader GetSysattrValue(IntPtr device, string sysattr)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSysattrValue(device, sysattr) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSysattrValue(device, sysattr) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSysattrValue(device, sysattr) : default(NativeStringReader)));
	}

	public static IntPtr GetFirstEntry(IntPtr hwdb)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetFirstEntry(hwdb) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetFirstEntry(hwdb) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetFirstEntry(hwdb) : new IntPtr(0)));
	}

	public static IntPtr GetNextEntry(IntPtr dev)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetNextEntry(dev) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetNextEntry(dev) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetNextEntry(dev) : new IntPtr(0)));
	}

	public static IntPtr GetOwner(IntPtr q)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetOwner(q) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetOwner(q) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetOwner(q) : new IntPtr(0)));
	}

	public static IntPtr GetInitFlag(IntPtr entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetInitFlag(entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetInitFlag(entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetInitFlag(entry) : new IntPtr(-1)));
	}

	public static IntPtr GetInitHandle(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetInitHandle(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetInitHandle(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetInitHandle(list_entry) : new IntPtr(0)));
	}

	public static IntPtr OpenByName(IntPtr q, string r)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.OpenByName(q, r) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.OpenByName(q, r) : ((loaderKind == LoaderKind.One) ? TertiaryNative.OpenByName(q, r) : new IntPtr(0)));
	}

	public static NativeStringReader GetVersionEntry(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetVersionEntry(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetVersionEntry(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetVersionEntry(list_entry) : default(NativeStringReader)));
	}

	public static NativeStringReader GetActionEntry(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetActionEntry(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetActionEntry(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetActionEntry(list_entry) : default(NativeStringReader)));
	}

	public static IntPtr GetSeatHandle(IntPtr h)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSeatHandle(h) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSeatHandle(h) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSeatHandle(h) : new IntPtr(0)));
	}

	public static void Dispose(IntPtr h)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			PrimaryNative.Dispose(h);
			break;
		case LoaderKind.Zero:
			SecondaryNative.Dispose(h);
			break;
		case LoaderKind.One:
			TertiaryNative.Dispose(h);
			break;
		}
	}

	public static IntPtr GetDevicePointer(IntPtr h)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDevicePointer(h) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDevicePointer(h) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDevicePointer(h) : new IntPtr(0)));
	}

	public static IntPtr GetDeviceByPath(IntPtr h, string to_match)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDeviceByPath(h, to_match) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDeviceByPath(h, to_match) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDeviceByPath(h, to_match) : new IntPtr(0)));
	}

	public static IntPtr GetChildDevice(IntPtr hwdb, string modalias)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetChildDevice(hwdb, modalias) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetChildDevice(hwdb, modalias) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetChildDevice(hwdb, modalias) : new IntPtr(0)));
	}

	public static int GetUsecSinceInit(IntPtr q)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetUsecSinceInit(q) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetUsecSinceInit(q) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetUsecSinceInit(q) : (-1)));
	}

	public static int SetMonitorIndex(IntPtr iter, int q)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.SetMonitorIndex(iter, q) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.SetMonitorIndex(iter, q) : ((loaderKind == LoaderKind.One) ? TertiaryNative.SetMonitorIndex(iter, q) : (-1)));
	}

	public static int GetNumValue(IntPtr q)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetNumValue(q) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetNumValue(q) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetNumValue(q) : (-1)));
	}

	public static IntPtr GetEnumerator(IntPtr q)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetEnumerator(q) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetEnumerator(q) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetEnumerator(q) : new IntPtr(0)));
	}

	public static int AddMatchTag(IntPtr q, string tag, string value)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.AddMatchTag(q, tag, value) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.AddMatchTag(q, tag, value) : ((loaderKind == LoaderKind.One) ? TertiaryNative.AddMatchTag(q, tag, value) : (-1)));
	}

	public static int RemoveMatch(IntPtr q, string tag)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.RemoveMatch(q, tag) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.RemoveMatch(q, tag) : ((loaderKind == LoaderKind.One) ? TertiaryNative.RemoveMatch(q, tag) : (-1)));
	}

	public static int GetIsInitialized(IntPtr q)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetIsInitialized(q) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetIsInitialized(q) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetIsInitialized(q) : (-1)));
	}

	public static int GetHasParent(IntPtr q)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetHasParent(q) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetHasParent(q) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetHasParent(q) : (-1)));
	}

	public static IntPtr GetDevlinks(IntPtr q)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDevlinks(q) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDevlinks(q) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDevlinks(q) : new IntPtr(0)));
	}

	public static void ClearDevlinks(IntPtr enumerate)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			PrimaryNative.ClearDevlinks(enumerate);
			break;
		case LoaderKind.Zero:
			SecondaryNative.ClearDevlinks(enumerate);
			break;
		case LoaderKind.One:
			TertiaryNative.ClearDevlinks(enumerate);
			break;
		}
	}

	public static IntPtr GetMonitorHandle(IntPtr entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetMonitorHandle(entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetMonitorHandle(entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetMonitorHandle(entry) : new IntPtr(0)));
	}

	public static IntPtr GetTagHandle(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetTagHandle(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetTagHandle(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetTagHandle(list_entry) : new IntPtr(0)));
	}

	public static int GetSeqnum(IntPtr q)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSeqnum(q) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSeqnum(q) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSeqnum(q) : (-1)));
	}

	public static int GetDevtypeFlag(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDevtypeFlag(udev) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDevtypeFlag(udev) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDevtypeFlag(udev) : (-1)));
	}

	public static int ReceiveDevice(IntPtr ctx, IntPtr spec)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.ReceiveDevice(ctx, spec) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.ReceiveDevice(ctx, spec) : ((loaderKind == LoaderKind.One) ? TertiaryNative.ReceiveDevice(ctx, spec) : (-1)));
	}

	public static int SelectDevice(IntPtr ctx, IntPtr spec, IntPtr addr)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.SelectDevice(ctx, spec, addr) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.SelectDevice(ctx, spec, addr) : ((loaderKind == LoaderKind.One) ? TertiaryNative.SelectDevice(ctx, spec, addr) : (-1)));
	}

	public static IntPtr GetWatchHandle(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetWatchHandle(udev) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetWatchHandle(udev) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetWatchHandle(udev) : new IntPtr(0)));
	}

	public static IntPtr GetFdHandle(IntPtr ctx)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetFdHandle(ctx) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetFdHandle(ctx) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetFdHandle(ctx) : new IntPtr(0)));
	}

	public static IntPtr GetUserData(IntPtr mon)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetUserData(mon) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetUserData(mon) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetUserData(mon) : new IntPtr(0)));
	}

	public static int ConnectDevice(string runtimePath, IntPtr ctx, IntPtr error)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.ConnectDevice(runtimePath, ctx, error) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.ConnectDevice(runtimePath, ctx, error) : ((loaderKind == LoaderKind.One) ? TertiaryNative.ConnectDevice(runtimePath, ctx, error) : (-1)));
	}

	private enum LoaderKind
	{
		None = 0,
		Default = 1,
		Zero = 2,
		One = 3
	}
}
