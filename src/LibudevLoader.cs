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

	public static IntPtr UdevGetUserdata(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.UdevGetUserdata(udev) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.UdevGetUserdata(udev) : ((loaderKind == LoaderKind.One) ? TertiaryNative.UdevGetUserdata(udev) : new IntPtr(0)));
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

	public static void EnumerateUnref(IntPtr enumerate)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			PrimaryNative.EnumerateUnref(enumerate);
			break;
		case LoaderKind.Zero:
			SecondaryNative.EnumerateUnref(enumerate);
			break;
		case LoaderKind.One:
			TertiaryNative.EnumerateUnref(enumerate);
			break;
		}
	}

	public static IntPtr EnumerateRef(IntPtr enumerate)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.EnumerateRef(enumerate) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.EnumerateRef(enumerate) : ((loaderKind == LoaderKind.One) ? TertiaryNative.EnumerateRef(enumerate) : new IntPtr(0)));
	}

	public static IntPtr EnumerateNew(IntPtr udev)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.EnumerateNew(udev) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.EnumerateNew(udev) : ((loaderKind == LoaderKind.One) ? TertiaryNative.EnumerateNew(udev) : new IntPtr(0)));
	}

	public static int EnumerateAddMatchSubsystem(IntPtr enumerate, string subsystem)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.EnumerateAddMatchSubsystem(enumerate, subsystem) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.EnumerateAddMatchSubsystem(enumerate, subsystem) : ((loaderKind == LoaderKind.One) ? TertiaryNative.EnumerateAddMatchSubsystem(enumerate, subsystem) : (-1)));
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

	public static int EnumerateAddMatchParent(IntPtr enumerate, IntPtr parent)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.EnumerateAddMatchParent(enumerate, parent) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.EnumerateAddMatchParent(enumerate, parent) : ((loaderKind == LoaderKind.One) ? TertiaryNative.EnumerateAddMatchParent(enumerate, parent) : (-1)));
	}

	public static int GetDevnum(IntPtr monitor)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDevnum(monitor) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDevnum(monitor) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDevnum(monitor) : (-1)));
	}

	public static int EnumerateAddMatchSysname(IntPtr enumerate, string sysname)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.EnumerateAddMatchSysname(enumerate, sysname) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.EnumerateAddMatchSysname(enumerate, sysname) : ((loaderKind == LoaderKind.One) ? TertiaryNative.EnumerateAddMatchSysname(enumerate, sysname) : (-1)));
	}

	public static int SetSysattr(IntPtr monitor, string gTag)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.SetSysattr(monitor, gTag) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.SetSysattr(monitor, gTag) : ((loaderKind == LoaderKind.One) ? TertiaryNative.SetSysattr(monitor, gTag) : (-1)));
	}

	public static int EnumerateScanDevices(IntPtr enumerate)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.EnumerateScanDevices(enumerate) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.EnumerateScanDevices(enumerate) : ((loaderKind == LoaderKind.One) ? TertiaryNative.EnumerateScanDevices(enumerate) : (-1)));
	}

	public static int GetTimeout(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetTimeout(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetTimeout(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetTimeout(device) : (-1)));
	}

	public static IntPtr EnumerateGetListEntry(IntPtr enumerate)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.EnumerateGetListEntry(enumerate) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.EnumerateGetListEntry(enumerate) : ((loaderKind == LoaderKind.One) ? TertiaryNative.EnumerateGetListEntry(enumerate) : new IntPtr(0)));
	}

	public static IntPtr GetListEntryName(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetListEntryName(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetListEntryName(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetListEntryName(device) : new IntPtr(0)));
	}

	public static void DeviceUnref(IntPtr device)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			PrimaryNative.DeviceUnref(device);
			break;
		case LoaderKind.Zero:
			SecondaryNative.DeviceUnref(device);
			break;
		case LoaderKind.One:
			TertiaryNative.DeviceUnref(device);
			break;
		}
	}

	public static IntPtr GetDeviceList(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDeviceList(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDeviceList(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDeviceList(device) : new IntPtr(0)));
	}

	public static IntPtr DeviceNewFromSyspath(IntPtr udev, string syspath)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.DeviceNewFromSyspath(udev, syspath) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.DeviceNewFromSyspath(udev, syspath) : ((loaderKind == LoaderKind.One) ? TertiaryNative.DeviceNewFromSyspath(udev, syspath) : new IntPtr(0)));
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

	public static IntPtr GetParent(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetParent(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetParent(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetParent(device) : new IntPtr(0)));
	}

	public static IntPtr FindAncestor(IntPtr device, string subsystem, string devtype)
	{
		return FindAncestorCore(device, subsystem, devtype);
	}

	private static IntPtr FindAncestorCore(IntPtr device, string subsystem, string devtype)
	{
		if (device == IntPtr.Zero)
		{
			return IntPtr.Zero;
		}
		if (string.IsNullOrEmpty(subsystem))
		{
			throw new ArgumentNullException("subsystem cannot be blank.");
		}
		try
		{
			IntPtr intPtr = device;
			while ((intPtr = GetParent(intPtr)) != IntPtr.Zero)
			{
				try
				{
					string text = NativeStringReader.ReadString(GetSubsystem(intPtr));
					if (string.IsNullOrEmpty(text))
					{
						continue;
					}
					if (!subsystem.Equals(text, StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					if (string.IsNullOrEmpty(devtype))
					{
						return intPtr;
					}
					string constraint = NativeStringReader.ReadString(GetDevtype(intPtr));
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
		return IntPtr.Zero;
	}

	public static NativeStringReader GetDriverEntry(IntPtr dev)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDriverEntry(dev) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDriverEntry(dev) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDriverEntry(dev) : default(NativeStringReader)));
	}

	public static NativeStringReader GetSubsystem(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSubsystem(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSubsystem(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSubsystem(device) : default(NativeStringReader)));
	}

	public static NativeStringReader GetDevtype(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDevtype(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDevtype(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDevtype(device) : default(NativeStringReader)));
	}

	public static NativeStringReader GetSyspath(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSyspath(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSyspath(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSyspath(device) : default(NativeStringReader)));
	}

	public static NativeStringReader GetSysname(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSysname(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSysname(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSysname(device) : default(NativeStringReader)));
	}

	public static NativeStringReader GetSysnum(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSysnum(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSysnum(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSysnum(device) : default(NativeStringReader)));
	}

	public static NativeStringReader GetDevnode(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDevnode(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDevnode(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDevnode(device) : default(NativeStringReader)));
	}

	public static int GetIsInitialized(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetIsInitialized(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetIsInitialized(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetIsInitialized(device) : (-1)));
	}

	public static IntPtr GetDevlinksListEntry(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDevlinksListEntry(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDevlinksListEntry(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDevlinksListEntry(device) : new IntPtr(0)));
	}

	public static IntPtr GetPropertiesListEntry(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetPropertiesListEntry(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetPropertiesListEntry(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetPropertiesListEntry(device) : new IntPtr(0)));
	}

	public static IntPtr GetTagsListEntry(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetTagsListEntry(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetTagsListEntry(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetTagsListEntry(device) : new IntPtr(0)));
	}

	public static NativeStringReader GetPropertyValue(IntPtr device, string key)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetPropertyValue(device, key) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetPropertyValue(device, key) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetPropertyValue(device, key) : default(NativeStringReader)));
	}

	public static NativeStringReader GetAccessEntry(IntPtr devices)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetAccessEntry(devices) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetAccessEntry(devices) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetAccessEntry(devices) : default(NativeStringReader)));
	}

	public static IntPtr GetDeviceHandle(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDeviceHandle(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDeviceHandle(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDeviceHandle(device) : new IntPtr(0)));
	}

	public static NativeStringReader GetAction(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetAction(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetAction(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetAction(device) : default(NativeStringReader)));
	}

	public static NativeStringReader GetSysattrValue(IntPtr device, string sysattr)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSysattrValue(device, sysattr) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSysattrValue(device, sysattr) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSysattrValue(device, sysattr) : default(NativeStringReader)));
	}

	public static IntPtr GetSysattrListEntry(IntPtr device)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSysattrListEntry(device) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSysattrListEntry(device) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSysattrListEntry(device) : new IntPtr(0)));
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

	public static IntPtr ListEntryGetNext(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.ListEntryGetNext(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.ListEntryGetNext(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.ListEntryGetNext(list_entry) : new IntPtr(0)));
	}

	public static IntPtr OpenByName(IntPtr q, string r)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.OpenByName(q, r) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.OpenByName(q, r) : ((loaderKind == LoaderKind.One) ? TertiaryNative.OpenByName(q, r) : new IntPtr(0)));
	}

	public static NativeStringReader ListEntryGetName(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.ListEntryGetName(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.ListEntryGetName(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.ListEntryGetName(list_entry) : default(NativeStringReader)));
	}

	public static NativeStringReader ListEntryGetValue(IntPtr list_entry)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.ListEntryGetValue(list_entry) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.ListEntryGetValue(list_entry) : ((loaderKind == LoaderKind.One) ? TertiaryNative.ListEntryGetValue(list_entry) : default(NativeStringReader)));
	}

	public static IntPtr GetSeatHandle(IntPtr h)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetSeatHandle(h) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetSeatHandle(h) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetSeatHandle(h) : new IntPtr(0)));
	}

	public static void MonitorUnref(IntPtr monitor)
	{
		switch (loaderKind)
		{
		case LoaderKind.Default:
			PrimaryNative.MonitorUnref(monitor);
			break;
		case LoaderKind.Zero:
			SecondaryNative.MonitorUnref(monitor);
			break;
		case LoaderKind.One:
			TertiaryNative.MonitorUnref(monitor);
			break;
		}
	}

	public static IntPtr GetDevicePointer(IntPtr h)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetDevicePointer(h) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetDevicePointer(h) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetDevicePointer(h) : new IntPtr(0)));
	}

	public static IntPtr MonitorNewFromNetlink(IntPtr udev, string name)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.MonitorNewFromNetlink(udev, name) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.MonitorNewFromNetlink(udev, name) : ((loaderKind == LoaderKind.One) ? TertiaryNative.MonitorNewFromNetlink(udev, name) : new IntPtr(0)));
	}

	public static IntPtr GetChildDevice(IntPtr hwdb, string modalias)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.GetChildDevice(hwdb, modalias) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.GetChildDevice(hwdb, modalias) : ((loaderKind == LoaderKind.One) ? TertiaryNative.GetChildDevice(hwdb, modalias) : new IntPtr(0)));
	}

	public static int MonitorEnableReceiving(IntPtr monitor)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.MonitorEnableReceiving(monitor) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.MonitorEnableReceiving(monitor) : ((loaderKind == LoaderKind.One) ? TertiaryNative.MonitorEnableReceiving(monitor) : (-1)));
	}

	public static int SetMonitorIndex(IntPtr iter, int q)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.SetMonitorIndex(iter, q) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.SetMonitorIndex(iter, q) : ((loaderKind == LoaderKind.One) ? TertiaryNative.SetMonitorIndex(iter, q) : (-1)));
	}

	public static int MonitorGetFd(IntPtr monitor)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.MonitorGetFd(monitor) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.MonitorGetFd(monitor) : ((loaderKind == LoaderKind.One) ? TertiaryNative.MonitorGetFd(monitor) : (-1)));
	}

	public static IntPtr MonitorReceiveDevice(IntPtr monitor)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.MonitorReceiveDevice(monitor) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.MonitorReceiveDevice(monitor) : ((loaderKind == LoaderKind.One) ? TertiaryNative.MonitorReceiveDevice(monitor) : new IntPtr(0)));
	}

	public static int MonitorFilterAddMatchSubsystemDevtype(IntPtr monitor, string subsystem, string devtype)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.MonitorFilterAddMatchSubsystemDevtype(monitor, subsystem, devtype) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.MonitorFilterAddMatchSubsystemDevtype(monitor, subsystem, devtype) : ((loaderKind == LoaderKind.One) ? TertiaryNative.MonitorFilterAddMatchSubsystemDevtype(monitor, subsystem, devtype) : (-1)));
	}

	public static int RemoveMatch(IntPtr q, string tag)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.RemoveMatch(q, tag) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.RemoveMatch(q, tag) : ((loaderKind == LoaderKind.One) ? TertiaryNative.RemoveMatch(q, tag) : (-1)));
	}

	public static int MonitorFilterUpdate(IntPtr monitor)
	{
		return (loaderKind == LoaderKind.Default) ? PrimaryNative.MonitorFilterUpdate(monitor) : ((loaderKind == LoaderKind.Zero) ? SecondaryNative.MonitorFilterUpdate(monitor) : ((loaderKind == LoaderKind.One) ? TertiaryNative.MonitorFilterUpdate(monitor) : (-1)));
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
