/*
 * Tracks joystick input devices on Linux through libudev. The constructor opens a udev context,
 * subscribes to input-subsystem events, scans once and starts a background thread that polls the
 * monitor socket with a 250 ms sleep between polls. The thread only queues udev events. A caller's
 * ApplyPendingEvents drains the queue and, if anything arrived, rescans every device and raises
 * DevicesChanged. Each scan builds DeviceInfo records from sysfs attributes and any matching
 * hidraw node, then reconciles them with the current sources, which the joysticks list and the
 * incoming queue share across threads under locks on themselves.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Rewired;
using Rewired.Config;
using Rewired.Data;
using Rewired.HID;
using Rewired.HID.Drivers;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;

internal class JoystickDeviceMonitor : IDisposable {
    /// <summary>
    /// Raised by RefreshDevices on the thread that called ApplyPendingEvents, after the joystick
    /// list has been rebuilt.
    /// </summary>
    public event Action DevicesChanged;

    private const int PollIntervalMs = 250;
    /// <summary>
    /// udev property whose positive integer value marks a device as a joystick in
    /// HasJoystickProperty.
    /// </summary>
    private const string JoystickProperty = "ID_INPUT_JOYSTICK";
    /// <summary>
    /// Compared with the numeric id/bustype sysattr when no bluetooth link ancestor is found.
    /// </summary>
    private const uint BusBluetooth = 5;
    /// <summary>
    /// Evaluates to 240 and is passed unchanged to every custom driver made in CreateJoystick.
    /// </summary>
    private readonly uint driverPollRate = 16 * 15;

    private Thread monitorThread; // Monitor thread
    /// <summary>
    /// Set by StopMonitor and read by the monitor thread's loop; volatile so that loop sees the
    /// change without taking a lock.
    /// </summary>
    private volatile bool stopRequested;
    private volatile IntPtr udevContext;

    private volatile int monitorFd;
    private volatile IntPtr udevMonitor;

    /// <summary>
    /// Filled by the monitor thread and emptied by ApplyPendingEvents, both while holding a lock on
    /// this queue.
    /// </summary>
    private volatile Queue<DeviceEvent> incomingEvents;
    /// <summary>
    /// Touched only by ApplyPendingEvents, so it needs no lock.
    /// </summary>
    private volatile Queue<DeviceEvent> pendingEvents;
    /// <summary>
    /// Current device sources; also the lock object for snapshots, the rebuild in UpdateJoysticks
    /// and the disposal in Dispose.
    /// </summary>
    private volatile List<IDeviceSource> joysticks;

    private readonly UpdateLoopSetting updateLoop;
    private readonly bool useCustomDrivers;
    private readonly List<EnhancedDeviceSupportDeviceType> excludedDeviceTypes;
    /// <summary>
    /// Native fd_set and timeval buffers are allocated once in StartMonitor and reused by every
    /// PollMonitor call.
    /// </summary>
    private NativeBuffer readFdSet;
    private NativeBuffer selectTimeout;
    private bool disposed;

    public JoystickDeviceMonitor(ConfigVars config, bool enableCustomDrivers) {
        updateLoop = config.updateLoop;
        useCustomDrivers = enableCustomDrivers;
        incomingEvents = new Queue<DeviceEvent>();
        pendingEvents = new Queue<DeviceEvent>();
        joysticks = new List<IDeviceSource>();
        // Copied into a new list that CreateJoystick passes to driver lookup to leave out those
        // device types.
        excludedDeviceTypes = new List<EnhancedDeviceSupportDeviceType>(config.GetPlatformVar_enhancedDeviceSupportExcludedDeviceTypes());

        try {
            udevContext = LibudevLoader.OpenContext();
            // With no context the constructor returns with no monitor, no thread and an empty
            // list; Dispose then skips the wait in StopMonitor because monitorThread is null.
            if (udevContext == IntPtr.Zero) return;
        } catch (Exception) {
            throw;
        }

        // Receiving is enabled before the first scan, so a device that appears during the scan
        // produces a queued event rather than going unnoticed.
        StartMonitor(udevContext);
        ScanDevices(udevContext);

        monitorThread = new Thread(MonitorThreadRun);
        monitorThread.Start();
        // Spins until the thread reports it is alive, so the constructor returns only once polling
        // has begun.
        while (!monitorThread.IsAlive) {
        }
    }

    /// <summary>
    /// Moves all queued events out under the lock, then works on them outside it so the monitor
    /// thread is not blocked during the rescan. Event contents are not inspected: three queued
    /// events still cause a single full rescan.
    /// </summary>
    public void ApplyPendingEvents() {
        lock (incomingEvents) {
            while (incomingEvents.Count > 0) {
                pendingEvents.Enqueue(incomingEvents.Dequeue());
            }
        }

        var changed = false;
        while (pendingEvents.Count > 0) {
            pendingEvents.Dequeue();
            changed = true;
        }

        if (changed) RefreshDevices();
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can iterate it while a rescan replaces the
    /// list.
    /// </summary>
    public IDeviceSource[] GetJoysticks() {
        IDeviceSource[] result;
        lock (joysticks) {
            result = joysticks.ToArray();
        }
        return result;
    }

    /// <summary>
    /// Filters a locked pass over the list down to the sources that also implement IGamepadSource.
    /// </summary>
    public List<IGamepadSource> GetGamepadSources() {
        var result = new List<IGamepadSource>();
        lock (joysticks) {
            for (int i = 0; i < joysticks.Count; i++) {
                if (joysticks[i] is IGamepadSource) {
                    result.Add(joysticks[i] as IGamepadSource);
                }
            }
        }
        return result;
    }

    // Starts the monitor
    private void StartMonitor(IntPtr context) {
        // These buffers are later reused by PollMonitor for every select call.
        readFdSet = LinuxInputNative.CreateFdSet();
        selectTimeout = new NativeBuffer(InputEventLayout.Timeval.Size);

        // The "udev" netlink source delivers events after udev has processed them, and the filter
        // narrows them to the input subsystem with any devtype.
        udevMonitor = LibudevLoader.MonitorNewFromNetlink(context, "udev");
        LibudevLoader.MonitorFilterAddMatchSubsystemDevtype(udevMonitor, "input", null);
        LibudevLoader.MonitorEnableReceiving(udevMonitor);
        // The descriptor that PollMonitor waits on with select.
        monitorFd = LibudevLoader.MonitorGetFd(udevMonitor);
    }

    // Check for devices
    private unsafe void ScanDevices(IntPtr context) {
        SteamControllerFilter.Initialize();

        IntPtr enumerator = IntPtr.Zero;
        var devices = new List<DeviceInfo>();

        try {
            enumerator = LibudevLoader.EnumerateNew(context);
            LibudevLoader.EnumerateAddMatchSubsystem(enumerator, "input");
            LibudevLoader.EnumerateAddMatchSysname(enumerator, "event*");
            LibudevLoader.EnumerateScanDevices(enumerator);

            // Each list entry's name is the syspath of one matching event node.
            for (var entry = LibudevLoader.EnumerateGetListEntry(enumerator); entry != IntPtr.Zero; entry = LibudevLoader.ListEntryGetNext(entry)) {
                var syspath = NativeStringReader.ReadString(LibudevLoader.ListEntryGetName(entry));
                var device = LibudevLoader.DeviceNewFromSyspath(context, syspath);
                if (device == IntPtr.Zero) continue;

                // libudev ties the parent to the child, so every read from parent happens before
                // the child is unreferenced below.
                var parent = LibudevLoader.GetParent(device);
                if (parent == IntPtr.Zero) {
                    LibudevLoader.DeviceUnref(device);
                    continue;
                }

                if (LibudevLoader.GetSysname(parent).ToString().StartsWith("input") && IsJoystick(parent)) {
                    var info = new DeviceInfo();
                    info.ParentSysPath = NativeStringReader.ReadString(LibudevLoader.GetSyspath(parent));
                    info.SystemName = StringTools.SanitizeDeviceString(NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(parent, "name")));

                    try {
                        // Parsed as hex, so "045e" becomes 1118; a bad or missing value leaves
                        // VendorId at its default.
                        info.VendorId = Convert.ToInt32(NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(parent, "id/vendor")), 16);
                    } catch {
                        // ignored
                    }

                    try {
                        info.ProductId = Convert.ToInt32(NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(parent, "id/product")), 16);
                    } catch {
                        // ignored
                    }

                    // The casts keep the low 16 bits of each id; ignored devices are released and
                    // never added.
                    if (SteamControllerFilter.ShouldIgnoreDevice((ushort)info.VendorId, (ushort)info.ProductId)) {
                        LibudevLoader.DeviceUnref(device);
                        continue;
                    }

                    devices.Add(info);

                    info.BusType = NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(parent, "id/bustype"));
                    info.Version = NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(parent, "id/version"));

                    // A bluetooth link ancestor marks the device as Bluetooth; otherwise a bus
                    // type equal to BusBluetooth does.
                    var bluetoothLink = LibudevLoader.FindAncestor(device, "bluetooth", "link");
                    info.IsBluetooth = bluetoothLink != IntPtr.Zero;
                    if (!info.IsBluetooth && !string.IsNullOrEmpty(info.BusType)) {
                        uint busType;
                        if (uint.TryParse(info.BusType, out busType) && busType == BusBluetooth) {
                            info.IsBluetooth = true;
                        }
                    }

                    if (info.IsBluetooth) {
                        info.BluetoothAddress = NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(bluetoothLink, "address"));
                        info.Product = info.SystemName;
                    } else {
                        // USB devices take manufacturer, product and serial from their usb_device
                        // ancestor; without one the input name serves as product.
                        var usbDevice = LibudevLoader.FindAncestor(device, "usb", "usb_device");
                        if (usbDevice != IntPtr.Zero) {
                            info.Manufacturer = StringTools.SanitizeDeviceString(NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(usbDevice, "manufacturer")));
                            info.Product = StringTools.SanitizeDeviceString(NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(usbDevice, "product")));
                            info.SerialNumber = StringTools.SanitizeDeviceString(NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(usbDevice, "serial")));
                        } else {
                            info.Product = info.SystemName;
                        }
                    }

                    // Takes the first hidraw node under the same HID parent whose vendor and
                    // product ids match the input device.
                    HidDeviceEntry hidEntry = null;
                    var hidEntries = new List<HidDeviceEntry>();
                    FindHidDevices(context, device, hidEntries);
                    for (int i = 0; i < hidEntries.Count; i++) {
                        if (hidEntries[i].Device.ProductId == info.ProductId && hidEntries[i].Device.VendorId == info.VendorId) {
                            hidEntry = hidEntries[i];
                            break;
                        }
                    }
                    if (hidEntry != null) {
                        var file = new DeviceFile();
                        try {
                            // Open HID device
                            if (!file.Open(hidEntry.Device.Path, DeviceFile.AccessMode.Read, DeviceFile.BlockingMode.Blocking)) {
                                throw new Exception("Could not open HID device");
                            }

                            HidrawIoctl.ReportDescriptor descriptor;
                            var result = HidApiNative.GetReportDescriptor(file.Handle, out descriptor);
                            if (result < 0) {
                                throw new Exception();
                            }

                            HidApiNative.DescriptorInfo parsed;
                            // Passes the address of the descriptor payload's first byte together
                            // with its reported size.
                            var parseResult = HidApiNative.ParseDescriptor(&(descriptor.Payload.Value), descriptor.Size, out parsed);
                            if (parseResult < 0) {
                                throw new Exception();
                            }

                            info.Connection = new HidrawDeviceInfo {DevNode = hidEntry.Device.Path, SysPath = hidEntry.SysPath, VendorId = hidEntry.Device.VendorId, ProductId = hidEntry.Device.ProductId, ProductName = hidEntry.Device.ProductName, Version = hidEntry.Device.Version, Manufacturer = hidEntry.Device.Manufacturer, SerialNumber = hidEntry.Device.SerialNumber, UsagePage = hidEntry.Device.UsagePage, Usage = hidEntry.Device.Usage, InterfaceNumber = hidEntry.Device.InterfaceNumber, IsBluetooth = hidEntry.Device.Bus == HidApiNative.HidBusType.HID_API_BUS_BLUETOOTH, InputReportLength = parsed.InputReportLength, OutputReportLength = parsed.OutputReportLength, FeatureReportLength = parsed.FeatureReportLength};
                        } catch {
                            // ignored
                        } finally {
                            // Closes the node on every path, whether Connection was set or not.
                            if (file.IsOpen) file.Close();
                        }
                    }

                    // Raw capability bitmask strings, copied as sysfs reports them.
                    info.Capabilities.Abs = NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(parent, "capabilities/abs"));
                    info.Capabilities.Ev = NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(parent, "capabilities/ev"));
                    info.Capabilities.Ff = NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(parent, "capabilities/ff"));
                    info.Capabilities.Key = NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(parent, "capabilities/key"));
                    info.Capabilities.Led = NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(parent, "capabilities/led"));
                    info.Capabilities.Msc = NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(parent, "capabilities/msc"));
                    info.Capabilities.Rel = NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(parent, "capabilities/rel"));
                    info.Capabilities.Snd = NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(parent, "capabilities/snd"));
                    info.Capabilities.Sw = NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(parent, "capabilities/sw"));

                    info.SysPath = NativeStringReader.ReadString(LibudevLoader.GetSyspath(device));
                    info.SysName = NativeStringReader.ReadString(LibudevLoader.GetSysname(device));
                    info.SysNum = NativeStringReader.ReadString(LibudevLoader.GetSysnum(device));
                    info.DevNode = NativeStringReader.ReadString(LibudevLoader.GetDevnode(device));
                    info.DevType = NativeStringReader.ReadString(LibudevLoader.GetDevtype(device));

                    info.IsInitialized = LibudevLoader.GetIsInitialized(device) == 1;
                }

                if (device != IntPtr.Zero) LibudevLoader.DeviceUnref(device);
            }
        } catch {
            // ignored
        } finally {
            if (enumerator != IntPtr.Zero) LibudevLoader.EnumerateUnref(enumerator);
        }

        UpdateJoysticks(devices);
    }

    /// <summary>
    /// Finds the device's hid ancestor, enumerates hidraw nodes under it and adds one entry for
    /// each that HidApiNative can describe. A missing ancestor or enumerator, or an exception,
    /// leaves results with whatever was added so far.
    /// </summary>
    private static void FindHidDevices(IntPtr context, IntPtr device, List<HidDeviceEntry> results) {
        if (results == null) throw new ArgumentNullException("results");

        var enumerator = IntPtr.Zero;

        try {
            var hidParent = LibudevLoader.FindAncestor(device, "hid", null);
            if (hidParent == IntPtr.Zero)
                return;

            enumerator = LibudevLoader.EnumerateNew(context);
            if (enumerator == IntPtr.Zero)
                return;

            LibudevLoader.EnumerateAddMatchSubsystem(enumerator, "hidraw");
            // Limits matches to children of the hid ancestor, that is, hidraw interfaces of the
            // same HID device.
            LibudevLoader.EnumerateAddMatchParent(enumerator, hidParent);

            LibudevLoader.EnumerateScanDevices(enumerator);

            for (var entry = LibudevLoader.EnumerateGetListEntry(enumerator); entry != IntPtr.Zero; entry = LibudevLoader.ListEntryGetNext(entry)) {
                var hidDevice = IntPtr.Zero;
                HidApiNative.HidDeviceInfo hidInfo = null;

                var path = NativeStringReader.ReadString(LibudevLoader.ListEntryGetName(entry));
                if (!string.IsNullOrEmpty(path)) {
                    hidDevice = LibudevLoader.DeviceNewFromSyspath(context, path);
                    if (hidDevice == IntPtr.Zero) continue;

                    hidInfo = HidApiNative.GetDeviceInfo(hidDevice);
                    if (hidInfo != null) {
                        results.Add(new HidDeviceEntry {Device = hidInfo, SysPath = path});
                    }
                }

                if (hidDevice != IntPtr.Zero) LibudevLoader.DeviceUnref(hidDevice);
            }
        } catch {
            // ignored
        } finally {
            if (enumerator != IntPtr.Zero) LibudevLoader.EnumerateUnref(enumerator);
        }
    }

    /// <summary>
    /// Rebuilds the list under its lock: sources matching a scanned device are kept, new devices
    /// get created sources, and unmatched old sources are disposed. With [A, B] present and B and C
    /// scanned, B is reused, C is created, A is disposed and the list becomes [B, C].
    /// </summary>
    private void UpdateJoysticks(List<DeviceInfo> devices) {
        var updated = new List<IDeviceSource>();
        lock (joysticks) {
            for (int i = 0; i < devices.Count; i++) {
                var info = devices[i];
                if (info == null) continue;
                // A device scanned twice that matches a source already taken in this pass is
                // skipped, so it yields one source.
                if (FindExisting(updated, info) != null) continue;
                DeviceSourceBase existing = FindExisting(joysticks, info);
                if (existing != null) {
                    updated.Add(existing);
                } else {
                    var created = CreateJoystick(info);
                    // A device whose creation fails is left out, and the next rescan tries again
                    // because no source matches it.
                    if (created != null) updated.Add(created);
                }
            }

            for (int i = 0; i < joysticks.Count; i++) {
                if (updated.Contains(joysticks[i])) continue;
                joysticks[i].Dispose();
            }

            joysticks.Clear();
            for (int i = 0; i < updated.Count; i++) joysticks.Add(updated[i]);
        }
    }

    private IDeviceSource CreateJoystick(DeviceInfo info) {
        HidJoystick joystick;
        try {
            if (useCustomDrivers && info.Connection.HasValue) {
                // skipDefault is true when the usage page is not 1 or the usage is unknown. For
                // example, UsagePage 12 with no matching driver returns null, so the device gets
                // no source.
                var skipDefault = info.Connection.Value.UsagePage != 1 || !HidUsages.Default.IsKnownUsage(info.Connection.Value.Usage);
                var driverType = HIDDeviceDriver.FindDriverId(info.VendorId, info.ProductId, excludedDeviceTypes);
                if (driverType != HIDDeviceDriver.DriverType.None) {
                    var driver = HidControllerDriver.Create(info, driverType, updateLoop, driverPollRate);
                    if (driver != null) return driver;
                }
                if (skipDefault) return null;
            }
        } catch {
            Logger.LogWarning("Exception creating custom driver joystick. Will fall back to default joystick handling. Device special features will not be supported.");
        }

        joystick = HidJoystick.Create(info);
        if (joystick == null) return null;
        // A source that isn't ready is disposed here, because it never reaches the list that would
        // own it.
        if (!joystick.IsReady) {
            joystick.Dispose();
            return null;
        }

        return joystick;
    }

    /// <summary>
    /// Runs a full rescan on the calling thread, then notifies subscribers.
    /// </summary>
    private void RefreshDevices() {
        ScanDevices(udevContext);

        if (DevicesChanged != null) DevicesChanged();
    }

    /// <summary>
    /// Identity is decided by DeviceSourceBase.IsSameDevice; entries of other types never match.
    /// </summary>
    private DeviceSourceBase FindExisting(List<IDeviceSource> list, DeviceInfo info) {
        if (list == null || info == null) return null;
        for (int i = 0; i < list.Count; i++) {
            var candidate = list[i] as DeviceSourceBase;
            if (candidate != null && candidate.IsSameDevice(info)) return candidate;
        }
        return null;
    }

    /// <summary>
    /// Three tests in order: the udev joystick property, any js0 to js31 child node, then a vendor
    /// and product pair that HidJoystick supports. Unparsable ids return false.
    /// </summary>
    private static bool IsJoystick(IntPtr device) {
        if (HasJoystickProperty(device)) return true;
        for (int i = 0; i < 32; i++) {
            if (!string.IsNullOrEmpty(NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(device, "js" + i.ToString() + "/dev")))) return true;
        }
        try {
            var vendorId = (ushort) Convert.ToInt32(NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(device, "id/vendor")), 16);
            var productId = (ushort) Convert.ToInt32(NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(device, "id/product")), 16);
            if (HidJoystick.IsSupportedDevice(vendorId, productId)) return true;
        } catch {
            return false;
        }
        return false;
    }

    /// <summary>
    /// "1" gives true, while "0", an empty value or non-numeric text gives false.
    /// </summary>
    private static bool HasJoystickProperty(IntPtr device) {
        var value = NativeStringReader.ReadString(LibudevLoader.GetPropertyValue(device, JoystickProperty));
        if (string.IsNullOrEmpty(value)) return false;
        int number;
        if (!int.TryParse(value, out number)) return false;
        return number > 0;
    }

    /// <summary>
    /// Logs every udev property of the device as a name and value pair.
    /// </summary>
    private static void LogProperties(IntPtr device) {
        for (var entry = LibudevLoader.GetPropertiesListEntry(device); entry != IntPtr.Zero; entry = LibudevLoader.ListEntryGetNext(entry)) {
            var name = NativeStringReader.ReadString(LibudevLoader.ListEntryGetName(entry));
            var value = NativeStringReader.ReadString(LibudevLoader.ListEntryGetValue(entry));
            Logger.Log("Property Name = " + name + " Value = " + value);
        }
    }

    /// <summary>
    /// Logs every udev tag on the device.
    /// </summary>
    private static void LogTags(IntPtr device) {
        for (var entry = LibudevLoader.GetTagsListEntry(device); entry != IntPtr.Zero; entry = LibudevLoader.ListEntryGetNext(entry)) {
            var name = NativeStringReader.ReadString(LibudevLoader.ListEntryGetName(entry));
            Logger.Log("Tag Name = " + name);
        }
    }

    /// <summary>
    /// Logs the name of every sysfs attribute on the device.
    /// </summary>
    private static void LogSysattrs(IntPtr device) {
        for (var entry = LibudevLoader.GetSysattrListEntry(device); entry != IntPtr.Zero; entry = LibudevLoader.ListEntryGetNext(entry)) {
            var name = NativeStringReader.ReadString(LibudevLoader.ListEntryGetName(entry));
            Logger.Log("Sysattr = " + name);
        }
    }

    /// <summary>
    /// Logs every device symlink udev reports for the device.
    /// </summary>
    private static void LogDevlinks(IntPtr device) {
        for (var entry = LibudevLoader.GetDevlinksListEntry(device); entry != IntPtr.Zero; entry = LibudevLoader.ListEntryGetNext(entry)) {
            var name = NativeStringReader.ReadString(LibudevLoader.ListEntryGetName(entry));
            Logger.Log("Devlink = " + name);
        }
    }

    private void HandleDeviceEvent(DeviceEvent deviceEvent) {
    }

    // Internal monitor thread start
    private void MonitorThreadRun() {
        // The flag is checked once per iteration, so a stop can take up to one poll plus a 250 ms
        // sleep to be seen.
        while (!stopRequested) {
            PollMonitor(monitorFd, udevMonitor);
            Thread.Sleep(PollIntervalMs);
        }
    }

    /// <summary>
    /// Holds the queue lock for the whole drain, so ApplyPendingEvents waits until every readable
    /// event has been queued. The loop keeps receiving while select reports the descriptor
    /// readable.
    /// </summary>
    private void PollMonitor(int fd, IntPtr monitorHandle) {
        lock (incomingEvents) {
            // Receive all data available
            LinuxInputNative.FdZero(readFdSet);
            LinuxInputNative.FdSet(fd, readFdSet);
            while (LinuxInputNative.Select(fd + 1, (IntPtr)readFdSet, IntPtr.Zero, IntPtr.Zero, (IntPtr)selectTimeout) >= 0 && LinuxInputNative.FdIsSet(fd, readFdSet)) {
                // A device was added or removed
                var device = LibudevLoader.MonitorReceiveDevice(monitorHandle);
                // A failed receive ends this poll early and leaves the rest for the next one.
                if (device == IntPtr.Zero) return;
                var action = NativeStringReader.ReadString(LibudevLoader.GetAction(device));
                // Devnode, subsystem, devtype and action are copied into managed strings before
                // the device is unreferenced below.
                var deviceEvent = new DeviceEvent(NativeStringReader.ReadString(LibudevLoader.GetDevnode(device)), NativeStringReader.ReadString(LibudevLoader.GetSubsystem(device)), NativeStringReader.ReadString(LibudevLoader.GetDevtype(device)), action);
                incomingEvents.Enqueue(deviceEvent);
                LibudevLoader.DeviceUnref(device);
            }
        }
    }

    // Clean up monitor
    private void StopMonitor(bool wait) {
        // Does nothing when no thread was started; otherwise sets the flag and, if asked, spins
        // until the thread ends.
        if (monitorThread == null) return;
        stopRequested = true;
        if (wait) {
            do {
            } while (monitorThread.IsAlive);
        }
    }

    #region Dispose

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~JoystickDeviceMonitor() {
        Dispose(false);
    }

    /// <summary>
    /// Sources are disposed only on an explicit Dispose call. Stopping the thread and releasing the
    /// udev handles happen on both paths, and the disposed flag stops a second run.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
        if (disposed) return;
        if (disposing) {
            for (int i = 0; i < joysticks.Count; i++) {
                if (joysticks[i] != null) joysticks[i].Dispose();
            }
            joysticks.Clear();
        }

        // The thread is stopped before the monitor handle it polls is released below.
        StopMonitor(true);

        if (disposing) {
            if (readFdSet != null) readFdSet.Dispose();
            if (selectTimeout != null) selectTimeout.Dispose();
        }
        if (udevMonitor != IntPtr.Zero) LibudevLoader.MonitorUnref(udevMonitor);
        if (udevContext != IntPtr.Zero) LibudevLoader.Release(udevContext);

        disposed = true;
    }

    #endregion

    /// <summary>
    /// Pairs hidapi's description of a hidraw node with that node's syspath for building
    /// HidrawDeviceInfo.
    /// </summary>
    private class HidDeviceEntry {
        public HidApiNative.HidDeviceInfo Device;
        public string SysPath;
    }
}
