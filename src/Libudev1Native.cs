/*
 * Declares P/Invoke bindings to libudev.so.1 for creating a udev context, enumerating and opening
 * devices, reading their properties and sysfs attributes, walking entry lists and receiving
 * netlink events through a monitor. The EntryPoint string, not the C# member name, decides which
 * libudev function each member calls, so behaviour must be read from the EntryPoint. Handles
 * follow libudev reference counting: a handle from a *_new or *_ref call belongs to the caller
 * until the matching unref. List entries and strings read from a handle stay valid only while that
 * handle lives. Each binding resolves on its first call, so a missing library or symbol fails at
 * that call with DllNotFoundException or EntryPointNotFoundException.
 */
using System;
using System.Runtime.InteropServices;

// Bindings of libudev.so.1, one of the three libraries LibudevLoader tries.
internal static class Libudev1Native
{
	/// <summary>
	/// Every DllImport in the class names this constant, so changing it retargets all bindings at
	/// once; the .so.1 suffix ties them to the major-version-1 soname.
	/// </summary>
	private const string LibraryName = "libudev.so.1";

	/// <summary>
	/// udev_ref adds one reference to the context and returns the same pointer, so each call must
	/// later be balanced by one Release.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "udev_ref")]
	public static extern IntPtr ResolveHandle(IntPtr udev);
	/// <summary>
	/// udev_unref drops one reference and frees the context when the count reaches zero; the handle
	/// must not be used after its last release.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "udev_unref")]
	public static extern void Release(IntPtr udev);
	/// <summary>
	/// udev_new returns a context holding one reference, or IntPtr.Zero on failure, so test the
	/// result before passing it to any other binding here.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "udev_new")]
	public static extern IntPtr OpenContext();
	[DllImport(LibraryName, EntryPoint = "udev_get_log_priority")]
	public static extern int GetFlags(IntPtr udev);
	[DllImport(LibraryName, EntryPoint = "udev_set_log_priority")]
	public static extern void SetFlags(IntPtr udev, int flags);
	/// <summary>
	/// udev_device_get_devpath reads the devpath of the device passed in; like every
	/// NativeStringReader from a udev_device_get_* binding, the characters belong to that device
	/// and live only until it is unreffed.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "udev_device_get_devpath")]
	public static extern NativeStringReader GetDeviceEntry(IntPtr udev);
	[DllImport(LibraryName, EntryPoint = "udev_list_entry_get_name")]
	public static extern NativeStringReader GetSyspathEntry(IntPtr list_entry);
	[DllImport(LibraryName, EntryPoint = "udev_list_entry_get_value")]
	public static extern NativeStringReader GetSysnameEntry(IntPtr list_entry);
	/// <summary>
	/// udev_set_userdata stores an opaque pointer on the context and udev_get_userdata returns it
	/// unchanged; libudev never dereferences it, so the caller must keep its target alive.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "udev_get_userdata")]
	public static extern IntPtr UdevGetUserdata(IntPtr udev);
	[DllImport(LibraryName, EntryPoint = "udev_set_userdata")]
	public static extern void SetReference(IntPtr monitor, IntPtr callback);
	[DllImport(LibraryName, EntryPoint = "udev_queue_new")]
	public static extern IntPtr GetFirstChild(IntPtr callback);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_unref")]
	public static extern void EnumerateUnref(IntPtr enumerate);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_ref")]
	public static extern IntPtr EnumerateRef(IntPtr enumerate);
	/// <summary>
	/// Enumeration order: EnumerateNew on a context, add match filters, EnumerateScanDevices, then
	/// EnumerateGetListEntry and ListEntryGetNext until IntPtr.Zero; each entry name is a syspath
	/// for DeviceNewFromSyspath.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_new")]
	public static extern IntPtr EnumerateNew(IntPtr udev);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_add_match_subsystem")]
	public static extern int EnumerateAddMatchSubsystem(IntPtr enumerate, string subsystem);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_add_nomatch_subsystem")]
	public static extern int SetAttributeValue(IntPtr monitor, string devtype);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_add_match_sysattr")]
	public static extern int ConfigureFilter(IntPtr monitor, string subsystem, string devType);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_add_match_property")]
	public static extern int AddMatchProperty(IntPtr monitor, string subsystem, string deviceType);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_add_nomatch_sysattr")]
	public static extern int AddMatchSysattr(IntPtr monitor, string tagfilter, string subsystem);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_add_match_tag")]
	public static extern int AddMatchSubsystem(IntPtr monitor, string tag);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_add_match_parent")]
	public static extern int EnumerateAddMatchParent(IntPtr enumerate, IntPtr parent);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_add_match_is_initialized")]
	public static extern int GetDevnum(IntPtr monitor);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_add_match_sysname")]
	public static extern int EnumerateAddMatchSysname(IntPtr enumerate, string sysname);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_add_syspath")]
	public static extern int SetSysattr(IntPtr monitor, string gTag);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_scan_devices")]
	public static extern int EnumerateScanDevices(IntPtr enumerate);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_scan_subsystems")]
	public static extern int GetTimeout(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_get_list_entry")]
	public static extern IntPtr EnumerateGetListEntry(IntPtr enumerate);
	[DllImport(LibraryName, EntryPoint = "udev_enumerate_get_udev")]
	public static extern IntPtr GetListEntryName(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_unref")]
	public static extern void DeviceUnref(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_ref")]
	public static extern IntPtr GetDeviceList(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_new_from_syspath")]
	public static extern IntPtr DeviceNewFromSyspath(IntPtr udev, string syspath);
	[DllImport(LibraryName, EntryPoint = "udev_device_new_from_devnum")]
	public static extern IntPtr WatchDevice(IntPtr list_entry, [MarshalAs(UnmanagedType.U1)] char delim, IntPtr copy);
	[DllImport(LibraryName, EntryPoint = "udev_device_new_from_subsystem_sysname")]
	public static extern IntPtr OpenDeviceByName(IntPtr udev, string systemPath, string subsystem);
	[DllImport(LibraryName, EntryPoint = "udev_device_new_from_environment")]
	public static extern IntPtr GetParentDevice(IntPtr devices);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_parent")]
	public static extern IntPtr GetParent(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_driver")]
	public static extern NativeStringReader GetDriverEntry(IntPtr dev);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_subsystem")]
	public static extern NativeStringReader GetSubsystem(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_devtype")]
	public static extern NativeStringReader GetDevtype(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_syspath")]
	public static extern NativeStringReader GetSyspath(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_sysname")]
	public static extern NativeStringReader GetSysname(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_sysnum")]
	public static extern NativeStringReader GetSysnum(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_devnode")]
	public static extern NativeStringReader GetDevnode(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_is_initialized")]
	public static extern int GetIsInitialized(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_devlinks_list_entry")]
	public static extern IntPtr GetDevlinksListEntry(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_properties_list_entry")]
	public static extern IntPtr GetPropertiesListEntry(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_tags_list_entry")]
	public static extern IntPtr GetTagsListEntry(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_property_value")]
	public static extern NativeStringReader GetPropertyValue(IntPtr device, string key);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_devpath")]
	public static extern NativeStringReader GetAccessEntry(IntPtr devices);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_udev")]
	public static extern IntPtr GetDeviceHandle(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_action")]
	public static extern NativeStringReader GetAction(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_sysattr_value")]
	public static extern NativeStringReader GetSysattrValue(IntPtr device, string sysattr);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_sysattr_list_entry")]
	public static extern IntPtr GetSysattrListEntry(IntPtr device);
	[DllImport(LibraryName, EntryPoint = "udev_device_get_current_tags_list_entry")]
	public static extern IntPtr GetNextEntry(IntPtr dev);
	[DllImport(LibraryName, EntryPoint = "udev_queue_ref")]
	public static extern IntPtr GetOwner(IntPtr q);
	[DllImport(LibraryName, EntryPoint = "udev_queue_unref")]
	public static extern IntPtr GetInitFlag(IntPtr entry);
	[DllImport(LibraryName, EntryPoint = "udev_list_entry_get_next")]
	public static extern IntPtr ListEntryGetNext(IntPtr list_entry);
	[DllImport(LibraryName, EntryPoint = "udev_list_entry_get_by_name")]
	public static extern IntPtr OpenByName(IntPtr q, string r);
	[DllImport(LibraryName, EntryPoint = "udev_list_entry_get_name")]
	public static extern NativeStringReader ListEntryGetName(IntPtr list_entry);
	[DllImport(LibraryName, EntryPoint = "udev_list_entry_get_value")]
	public static extern NativeStringReader ListEntryGetValue(IntPtr list_entry);
	[DllImport(LibraryName, EntryPoint = "udev_monitor_ref")]
	public static extern IntPtr GetSeatHandle(IntPtr h);
	[DllImport(LibraryName, EntryPoint = "udev_monitor_unref")]
	public static extern void MonitorUnref(IntPtr monitor);
	[DllImport(LibraryName, EntryPoint = "udev_monitor_get_udev")]
	public static extern IntPtr GetDevicePointer(IntPtr h);
	[DllImport(LibraryName, EntryPoint = "udev_monitor_new_from_netlink")]
	public static extern IntPtr MonitorNewFromNetlink(IntPtr udev, string name);
	[DllImport(LibraryName, EntryPoint = "udev_device_new_from_device_id")]
	public static extern IntPtr GetChildDevice(IntPtr hwdb, string modalias);
	[DllImport(LibraryName, EntryPoint = "udev_monitor_enable_receiving")]
	public static extern int MonitorEnableReceiving(IntPtr monitor);
	[DllImport(LibraryName, EntryPoint = "udev_monitor_set_receive_buffer_size")]
	public static extern int SetMonitorIndex(IntPtr iter, int q);
	[DllImport(LibraryName, EntryPoint = "udev_monitor_get_fd")]
	public static extern int MonitorGetFd(IntPtr monitor);
	[DllImport(LibraryName, EntryPoint = "udev_monitor_receive_device")]
	public static extern IntPtr MonitorReceiveDevice(IntPtr monitor);
	[DllImport(LibraryName, EntryPoint = "udev_monitor_filter_add_match_subsystem_devtype")]
	public static extern int MonitorFilterAddMatchSubsystemDevtype(IntPtr monitor, string subsystem, string devtype);
	[DllImport(LibraryName, EntryPoint = "udev_monitor_filter_add_match_tag")]
	public static extern int RemoveMatch(IntPtr q, string tag);
	[DllImport(LibraryName, EntryPoint = "udev_monitor_filter_update")]
	public static extern int MonitorFilterUpdate(IntPtr monitor);
	[DllImport(LibraryName, EntryPoint = "udev_monitor_filter_remove")]
	public static extern int GetHasParent(IntPtr q);
	[DllImport(LibraryName, EntryPoint = "udev_queue_get_udev")]
	public static extern IntPtr GetDevlinks(IntPtr q);
	[DllImport(LibraryName, EntryPoint = "udev_queue_flush")]
	public static extern void ClearDevlinks(IntPtr enumerate);
	[DllImport(LibraryName, EntryPoint = "udev_hwdb_new")]
	public static extern IntPtr GetMonitorHandle(IntPtr entry);
	[DllImport(LibraryName, EntryPoint = "udev_hwdb_ref")]
	public static extern IntPtr GetTagHandle(IntPtr list_entry);
	[DllImport(LibraryName, EntryPoint = "udev_queue_get_udev_is_active")]
	public static extern int GetSeqnum(IntPtr q);
	[DllImport(LibraryName, EntryPoint = "udev_queue_get_queue_is_empty")]
	public static extern int GetDevtypeFlag(IntPtr udev);
	[DllImport(LibraryName, EntryPoint = "udev_queue_get_seqnum_is_finished")]
	public static extern int ReceiveDevice(IntPtr ctx, IntPtr spec);
	[DllImport(LibraryName, EntryPoint = "udev_queue_get_seqnum_sequence_is_finished")]
	public static extern int SelectDevice(IntPtr ctx, IntPtr spec, IntPtr addr);
	[DllImport(LibraryName, EntryPoint = "udev_hwdb_unref")]
	public static extern IntPtr GetWatchHandle(IntPtr udev);
	[DllImport(LibraryName, EntryPoint = "udev_queue_get_queued_list_entry")]
	public static extern IntPtr GetFdHandle(IntPtr ctx);
	[DllImport(LibraryName, EntryPoint = "udev_queue_get_udev_seqnum")]
	public static extern IntPtr GetUserData(IntPtr mon);
	[DllImport(LibraryName, EntryPoint = "udev_util_encode_string")]
	public static extern int ConnectDevice(string runtimePath, IntPtr ctx, IntPtr error);
}
