/*
 * Routes a set of native device-query calls to one of three binding classes, chosen once when the
 * type is first used. The static constructor tries UdevBindings, then HidrawBindings, then
 * SysfsBindings, and keeps the first one whose OpenContext call does not throw. It records that
 * choice in a readonly field, and every public method switches on that field and forwards its
 * arguments unchanged. When no binding loads, the field stays Unknown, a message is logged, and
 * each method returns a neutral value (IntPtr.Zero, -1 or a default NativeUtf8String) or does
 * nothing if it is void. FindAncestor is the one method with logic of its own: it walks parent
 * links through GetParentDevice, GetSubsystem and GetSysName.
 */
using Rewired;
using System;

internal static class NativeBackendRouter
{
    /// <summary>
    /// Fixed for the life of the process. Because it is readonly, only the static constructor
    /// writes it, and the runtime runs that constructor once, before any other member of this class
    /// is used.
    /// </summary>
    private static readonly BackendKind _udevApi;

    /// <summary>
    /// The numeric values do not follow the probe order. The constructor tries Udev, then Hidraw,
    /// then Sysfs, so reordering these members has no effect on which backend wins.
    /// </summary>
    private enum BackendKind : int
    {
        Unknown = 0,
        Udev = 1,
        Sysfs = 2,
        Hidraw = 3,
    }

    static NativeBackendRouter()
    {
        // Starting at Unknown means that if all three probes throw, every dispatcher below takes
        // its fallback path.
        _udevApi = BackendKind.Unknown;
        try
        {
            // The probe succeeds as long as this call returns without an exception. A zero handle
            // still selects Udev; only a thrown exception moves on to the next backend.
            var lib = UdevBindings.OpenContext();
            if (lib != IntPtr.Zero)
            {
                // The probe context is freed at once with ReleaseDevice from the same bindings, so
                // the probe leaves no open handle behind.
                UdevBindings.ReleaseDevice(lib);
            }
            _udevApi = BackendKind.Udev;
            // Returning here skips the later probes, so Udev takes priority whenever its call
            // succeeds.
            return;
        }
        catch { }

        // Reached only when the Udev probe threw. Hidraw is tried second, so it wins over Sysfs
        // when both would load.
        try
        {
            var lib = HidrawBindings.OpenContext();
            if (lib != IntPtr.Zero)
            {
                HidrawBindings.ReleaseDevice(lib);
            }
            _udevApi = BackendKind.Hidraw;
            return;
        }
        catch { }

        try
        {
            // Last fallback, under the same rule: no exception means Sysfs is selected, even with
            // a zero handle.
            var lib = SysfsBindings.OpenContext();
            if (lib != IntPtr.Zero)
            {
                SysfsBindings.ReleaseDevice(lib);
            }
            _udevApi = BackendKind.Sysfs;
            return;
        }
        catch { }

        // Reached only after all three probes threw. The field is left Unknown, no exception
        // escapes the static constructor, and callers get neutral results instead.
        Logger.Log("Libudev was not found! This is a required dependency.");
    }

    /// <summary>
    /// Frees a handle through the chosen backend; with no backend it returns without touching the
    /// pointer. The static constructor pairs OpenContext with this call when it disposes of its
    /// probe context.
    /// </summary>
    public static void ReleaseDevice(IntPtr udev_ref)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
                return;
            
            case BackendKind.Udev:
                UdevBindings.ReleaseDevice(udev_ref);
                break;
            
            case BackendKind.Hidraw:
                HidrawBindings.ReleaseDevice(udev_ref);
                break;
            
            case BackendKind.Sysfs:
                SysfsBindings.ReleaseDevice(udev_ref);
                break;
        }
    }


    /// <summary>
    /// Returns a fresh context from the selected backend, or IntPtr.Zero when none loaded. Callers
    /// therefore cannot tell a missing backend from a failed open by the result alone.
    /// </summary>
    public static IntPtr OpenContext()
    {
        // do not set udev api, it must already be set
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return IntPtr.Zero;
            case BackendKind.Udev:
                return UdevBindings.OpenContext();
            case BackendKind.Hidraw:
                return HidrawBindings.OpenContext();
            case BackendKind.Sysfs:
                return SysfsBindings.OpenContext();
        }
    }


    /// <summary>
    /// Does nothing when no backend loaded. Otherwise the handle is forwarded unchanged, and any
    /// exception from the binding reaches the caller, because only the constructor and
    /// FindAncestorCore catch exceptions here.
    /// </summary>
    public static void CloseContext(IntPtr udev_monitor)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
                return;
            
            case BackendKind.Udev:
                UdevBindings.CloseContext(udev_monitor);
                break;
            
            case BackendKind.Hidraw:
                HidrawBindings.CloseContext(udev_monitor);
                break;
            
            case BackendKind.Sysfs:
                SysfsBindings.CloseContext(udev_monitor);
                break;
        }
    }


    /// <summary>
    /// Unknown and any value outside the enum both fall to the default label and return
    /// IntPtr.Zero.
    /// </summary>
    public static IntPtr GetDeviceRoot(IntPtr device_entry)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return IntPtr.Zero;
            case BackendKind.Udev:
                return UdevBindings.GetDeviceRoot(device_entry);
            case BackendKind.Hidraw:
                return HidrawBindings.GetDeviceRoot(device_entry);
            case BackendKind.Sysfs:
                return SysfsBindings.GetDeviceRoot(device_entry);
        }
    }


    /// <summary>
    /// -1 is the fallback for every int-returning dispatcher here. A backend's own results pass
    /// through unchanged, so a -1 from the backend looks the same as the no-backend -1.
    /// </summary>
    public static int WriteSysattr(IntPtr udev_monitor, string subsystem)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return -1;
            case BackendKind.Udev:
                return UdevBindings.WriteSysattr(udev_monitor, subsystem);
            case BackendKind.Hidraw:
                return HidrawBindings.WriteSysattr(udev_monitor, subsystem);
            case BackendKind.Sysfs:
                return SysfsBindings.WriteSysattr(udev_monitor, subsystem);
        }
    }


    /// <summary>
    /// Same shape as WriteSysattr: -1 with no backend, otherwise the backend's result as is.
    /// </summary>
    public static int TestAttribute(IntPtr udev_monitor, string devtype)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return -1;
            case BackendKind.Udev:
                return UdevBindings.TestAttribute(udev_monitor, devtype);
            case BackendKind.Hidraw:
                return HidrawBindings.TestAttribute(udev_monitor, devtype);
            case BackendKind.Sysfs:
                return SysfsBindings.TestAttribute(udev_monitor, devtype);
        }
    }


    /// <summary>
    /// Returns -1 rather than 0 with no backend, so a caller testing bits in the result sees every
    /// bit set in that case.
    /// </summary>
    public static int GetDeviceFlags(IntPtr udev_monitor)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return -1;
            case BackendKind.Udev:
                return UdevBindings.GetDeviceFlags(udev_monitor);
            case BackendKind.Hidraw:
                return HidrawBindings.GetDeviceFlags(udev_monitor);
            case BackendKind.Sysfs:
                return SysfsBindings.GetDeviceFlags(udev_monitor);
        }
    }


    /// <summary>
    /// Returns IntPtr.Zero with no backend; a pointer from a loaded backend is passed through
    /// untouched.
    /// </summary>
    public static IntPtr GetFirstListEntry(IntPtr udev_monitor)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return IntPtr.Zero;
            case BackendKind.Udev:
                return UdevBindings.GetFirstListEntry(udev_monitor);
            case BackendKind.Hidraw:
                return HidrawBindings.GetFirstListEntry(udev_monitor);
            case BackendKind.Sysfs:
                return SysfsBindings.GetFirstListEntry(udev_monitor);
        }
    }


    /// <summary>
    /// Uses return rather than break in each case, with the same effect. With no backend, or an
    /// undefined enum value, nothing is called.
    /// </summary>
    public static void DecrementRef(IntPtr udev_device)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
                return;
            
            case BackendKind.Udev:
                UdevBindings.DecrementRef(udev_device);
                return;
            
            case BackendKind.Hidraw:
                HidrawBindings.DecrementRef(udev_device);
                return;
            
            case BackendKind.Sysfs:
                SysfsBindings.DecrementRef(udev_device);
                return;
        }
    }


    /// <summary>
    /// Both arguments go to the backend as given; IntPtr.Zero is returned without any native call
    /// when no backend loaded.
    /// </summary>
    public static IntPtr OpenDeviceByName(IntPtr udev, string syspath)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return IntPtr.Zero;
            
            case BackendKind.Udev:
                return UdevBindings.OpenDeviceByName(udev, syspath);
            
            case BackendKind.Hidraw:
                return HidrawBindings.OpenDeviceByName(udev, syspath);
            
            case BackendKind.Sysfs:
                return SysfsBindings.OpenDeviceByName(udev, syspath);
        }
    }


    /// <summary>
    /// FindAncestorCore calls this repeatedly, and a zero result ends its loop. With no backend,
    /// the ancestor search returns zero at once.
    /// </summary>
    public static IntPtr GetParentDevice(IntPtr udev_device)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return IntPtr.Zero;
            
            case BackendKind.Udev:
                return UdevBindings.GetParentDevice(udev_device);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetParentDevice(udev_device);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetParentDevice(udev_device);
        }
    }


    /// <summary>
    /// Public entry that forwards to FindAncestorCore with the same arguments.
    /// </summary>
    public static IntPtr FindAncestor(IntPtr udev_device, string key, string value) { return FindAncestorCore(udev_device, key, value); }
    /// <summary>
    /// Walks up from udev_device's parent and returns the first ancestor whose subsystem equals
    /// key, ignoring case. The starting device itself is never tested. When value is non-empty, the
    /// ancestor's sys name must also equal value. Example: key "usb" with value null returns the
    /// nearest ancestor whose subsystem is "USB" or "usb"; key "usb" with value "1-2" skips usb
    /// ancestors with other names. Returns IntPtr.Zero when no ancestor matches.
    /// </summary>
    private static IntPtr FindAncestorCore(IntPtr udev_device, string key, string value)
    {
        // A zero start handle returns zero before the key is checked, so a blank key with a zero
        // device does not throw.
        if (udev_device == IntPtr.Zero) return IntPtr.Zero;
        // The only exception this method lets escape; everything after it runs inside the try
        // blocks.
        if (String.IsNullOrEmpty(key)) throw new ArgumentNullException("subsystem cannot be blank.");
        try
        {
            var curr = udev_device;
            // The assignment in the condition moves curr to its parent before each test, and a
            // zero parent ends the loop.
            while ((curr = GetParentDevice(curr)) != IntPtr.Zero)
            {
                // An exception while reading one ancestor's strings skips that ancestor. The walk
                // then continues with its parent, because curr was already advanced.
                try
                {
                    // Relies on the conversion from NativeUtf8String to string. An ancestor with a
                    // null or empty subsystem is skipped rather than compared.
                    var currKey = (string)GetSubsystem(curr);
                    if (String.IsNullOrEmpty(currKey) || !key.Equals(currKey, StringComparison.OrdinalIgnoreCase)) continue;
                    // A null or empty value means the name is not checked, so the first subsystem
                    // match wins.
                    if (!String.IsNullOrEmpty(value))
                    {
                        var currValue = (string)GetSysName(curr);
                        // A null name fails this comparison, and the search moves on to the next
                        // parent.
                        if (!value.Equals(currValue, StringComparison.OrdinalIgnoreCase)) continue;
                    }
                    // The pointer returned is the one GetParentDevice produced; nothing here
                    // changes its reference count.
                    return curr;
                }
                catch { }
            }
        }
        catch { }
        // Reached when the walk runs out of parents, when GetParentDevice throws (caught by the
        // outer handler), or when no backend is loaded.
        return IntPtr.Zero;
    }


    /// <summary>
    /// With no backend, FindAncestorCore never reaches this, because GetParentDevice already
    /// returns zero.
    /// </summary>
    public static NativeUtf8String GetSubsystem(IntPtr device_entry)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return default(NativeUtf8String);
            
            case BackendKind.Udev:
                return UdevBindings.GetSubsystem(device_entry);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetSubsystem(device_entry);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetSubsystem(device_entry);
        }
    }


    /// <summary>
    /// FindAncestorCore calls this only when it is given a non-empty value.
    /// </summary>
    public static NativeUtf8String GetSysName(IntPtr device_entry)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return default(NativeUtf8String);
            
            case BackendKind.Udev:
                return UdevBindings.GetSysName(device_entry);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetSysName(device_entry);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetSysName(device_entry);
        }
    }


    /// <summary>
    /// Unlike its neighbours, this switch has no default label. Undefined enum values fall out of
    /// the switch to the return after it, which gives the same result.
    /// </summary>
    public static NativeUtf8String GetDevnode(IntPtr udev_monitor)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
                return default(NativeUtf8String);
            
            case BackendKind.Udev:
                return UdevBindings.GetDevnode(udev_monitor);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetDevnode(udev_monitor);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetDevnode(udev_monitor);
        }
        return default(NativeUtf8String);
    }


    /// <summary>
    /// GetFirstProperty and GetNextProperty take only the device handle, so any position between
    /// calls is kept by the backend, not by this class, which holds no cursor.
    /// </summary>
    public static NativeUtf8String GetFirstProperty(IntPtr udev_device)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return default(NativeUtf8String);
            
            case BackendKind.Udev:
                return UdevBindings.GetFirstProperty(udev_device);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetFirstProperty(udev_device);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetFirstProperty(udev_device);
        }
    }


    /// <summary>
    /// Pairs with GetFirstProperty on the same handle. With no backend, both return the default
    /// string.
    /// </summary>
    public static NativeUtf8String GetNextProperty(IntPtr udev_device)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return default(NativeUtf8String);
            
            case BackendKind.Udev:
                return UdevBindings.GetNextProperty(udev_device);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetNextProperty(udev_device);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetNextProperty(udev_device);
        }
    }


    /// <summary>
    /// Returns a NativeUtf8String rather than a number. GetDeviceMajor and GetDeviceMinor give the
    /// numeric parts separately.
    /// </summary>
    public static NativeUtf8String GetDeviceNumber(IntPtr udev_device)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return default(NativeUtf8String);
            
            case BackendKind.Udev:
                return UdevBindings.GetDeviceNumber(udev_device);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetDeviceNumber(udev_device);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetDeviceNumber(udev_device);
        }
    }


    /// <summary>
    /// -1 with no backend, matching the other int dispatchers.
    /// </summary>
    public static int GetDevTypeCode(IntPtr udev_device)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return -1;
            
            case BackendKind.Udev:
                return UdevBindings.GetDevTypeCode(udev_device);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetDevTypeCode(udev_device);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetDevTypeCode(udev_device);
        }
    }


    /// <summary>
    /// The sysattr argument is passed through as given; this class does no check on it.
    /// </summary>
    public static NativeUtf8String LookupProperty(IntPtr udev_device, string sysattr)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return default(NativeUtf8String);
            case BackendKind.Udev:
                return UdevBindings.LookupProperty(udev_device, sysattr);
            case BackendKind.Hidraw:
                return HidrawBindings.LookupProperty(udev_device, sysattr);
            case BackendKind.Sysfs:
                return SysfsBindings.LookupProperty(udev_device, sysattr);
        }
    }


    /// <summary>
    /// Returns a string type, unlike GetParentDevice, which returns a handle. Both fall back to an
    /// empty default when no backend loaded.
    /// </summary>
    public static NativeUtf8String GetParentList(IntPtr udev_device)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return default(NativeUtf8String);
            
            case BackendKind.Udev:
                return UdevBindings.GetParentList(udev_device);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetParentList(udev_device);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetParentList(udev_device);
        }
    }


    /// <summary>
    /// Takes the name key where LookupProperty takes sysattr; both are forwarded unchanged to the
    /// same backend.
    /// </summary>
    public static NativeUtf8String LookupSysattr(IntPtr udev_device, string key)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return default(NativeUtf8String);
            
            case BackendKind.Udev:
                return UdevBindings.LookupSysattr(udev_device, key);
            
            case BackendKind.Hidraw:
                return HidrawBindings.LookupSysattr(udev_device, key);
            
            case BackendKind.Sysfs:
                return SysfsBindings.LookupSysattr(udev_device, key);
        }
    }


    /// <summary>
    /// Returns IntPtr.Zero with no backend, so a loop that stops on zero exits at once.
    /// </summary>
    public static IntPtr GetNextDevice(IntPtr device_entry)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return IntPtr.Zero;
            
            case BackendKind.Udev:
                return UdevBindings.GetNextDevice(device_entry);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetNextDevice(device_entry);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetNextDevice(device_entry);
        }
    }


    /// <summary>
    /// Yields a string value for an entry handle, whereas GetNextDevice yields a handle; the
    /// fallback is the default string.
    /// </summary>
    public static NativeUtf8String GetNextEntry(IntPtr udev_device_entry)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return default(NativeUtf8String);
            
            case BackendKind.Udev:
                return UdevBindings.GetNextEntry(udev_device_entry);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetNextEntry(udev_device_entry);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetNextEntry(udev_device_entry);
        }
    }


    /// <summary>
    /// Same fallback as OpenDeviceByName: IntPtr.Zero when no backend loaded.
    /// </summary>
    public static IntPtr GetDeviceFromPath(IntPtr udev, string path)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return IntPtr.Zero;
            
            case BackendKind.Udev:
                return UdevBindings.GetDeviceFromPath(udev, path);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetDeviceFromPath(udev, path);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetDeviceFromPath(udev, path);
        }
    }


    /// <summary>
    /// Major and minor both fall back to -1 with no backend, so a caller that checks only one of
    /// them still sees the unloaded case.
    /// </summary>
    public static int GetDeviceMajor(IntPtr udev_device)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return -1;
            
            case BackendKind.Udev:
                return UdevBindings.GetDeviceMajor(udev_device);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetDeviceMajor(udev_device);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetDeviceMajor(udev_device);
        }
    }


    /// <summary>
    /// Mirrors GetDeviceMajor, including the -1 fallback.
    /// </summary>
    public static int GetDeviceMinor(IntPtr udev_device)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return -1;
            
            case BackendKind.Udev:
                return UdevBindings.GetDeviceMinor(udev_device);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetDeviceMinor(udev_device);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetDeviceMinor(udev_device);
        }
    }


    /// <summary>
    /// Returns the backend's pointer as is; this class never stores or reads it.
    /// </summary>
    public static IntPtr GetUserData(IntPtr udev)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return IntPtr.Zero;
            
            case BackendKind.Udev:
                return UdevBindings.GetUserData(udev);
            
            case BackendKind.Hidraw:
                return HidrawBindings.GetUserData(udev);
            
            case BackendKind.Sysfs:
                return SysfsBindings.GetUserData(udev);
        }
    }


    /// <summary>
    /// Forwards key and value untouched. Unlike FindAncestorCore, it makes no blank-key check, so
    /// any check is left to the backend.
    /// </summary>
    public static int SetDeviceProperty(IntPtr udev_device, string key, string value)
    {
        switch (_udevApi)
        {
            case BackendKind.Unknown:
            default:
                return -1;
            
            case BackendKind.Udev:
                return UdevBindings.SetDeviceProperty(udev_device, key, value);
            
            case BackendKind.Hidraw:
                return HidrawBindings.SetDeviceProperty(udev_device, key, value);
            
            case BackendKind.Sysfs:
                return SysfsBindings.SetDeviceProperty(udev_device, key, value);
        }
    }
}
