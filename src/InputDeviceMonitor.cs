/*
 * Keeps a list of joystick objects built from enumerated input devices and rebuilds it when a
 * background thread reports device events. The constructor opens a native context, allocates the
 * select buffers and the monitor handle, and builds the first list. It then starts a thread that
 * polls the monitor descriptor every 250 ms and queues a DeviceActionKey for each event it reads.
 * FlushPendingReports drains those queues under the same lock the thread uses; if anything was
 * queued, it re-enumerates the devices and raises DevicesChanged. The re-enumeration keeps the
 * existing object for any device that still matches and disposes the objects for devices that are
 * gone.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;

internal class InputDeviceMonitor : IDisposable {
    Thread _thread;
    /// <summary>
    /// Read by ThreadFunc on each loop pass and set only by StopThread; volatile so the worker
    /// thread sees the change without a lock.
    /// </summary>
    volatile bool _threadQuit;
    volatile IntPtr _udev;
    /// <summary>
    /// Descriptor number taken from GetDeviceMinor; ReadHardware puts it in the fd set and passes
    /// monitor + 1 as Select's first argument.
    /// </summary>
    volatile int _monitor;
    volatile IntPtr _monitorDevice; // monitor device

    /// <summary>
    /// Filled by the worker thread inside lock(_deviceAddEvents); that queue object is also the
    /// lock FlushPendingReports takes before draining it.
    /// </summary>
    volatile Queue<DeviceActionKey> _deviceAddEvents;
    volatile Queue<DeviceActionKey> _deviceRemoveEvents;
    /// <summary>
    /// Shared between the caller's thread and re-enumeration; every access below locks on the list
    /// itself.
    /// </summary>
    volatile List<HidJoystick> _deviceList;

    NativeBuffer _udevParamBuffer;
    /// <summary>
    /// Passed as Select's fifth argument in ReadHardware; its size comes from
    /// BufferConfig.NativeHandle.Size.
    /// </summary>
    NativeBuffer _sysNameBuffer;

    public event Action DevicesChanged;

    public InputDeviceMonitor() {
        _deviceAddEvents = new Queue<DeviceActionKey>();
        _deviceRemoveEvents = new Queue<DeviceActionKey>();
        _deviceList = new List<HidJoystick>();

        try {
            _udev = NativeBackendRouter.OpenContext();
            // With a zero context the constructor returns early, leaving _thread and both buffers
            // null; StopThread and Dispose2 check for that.
            if(_udev == IntPtr.Zero) return;
        }
        catch(Exception ex) { throw ex; }

        // Buffers and the monitor handle must exist before the thread starts, because ReadHardware
        // uses them on its first pass.
        AllocNativeStructs(_udev);
        PopulateDevices(_udev);

        _thread = new Thread(ThreadFunc);
        _thread.Start();
        while(!_thread.IsAlive) ; // Wait until thread starts
    }

    public void FlushPendingReports() {
        // Takes the worker's lock so no event is enqueued halfway through the move; the event
        // contents are discarded, and only whether any existed matters.
        lock(_deviceAddEvents) {
            while(_deviceAddEvents.Count > 0) _deviceRemoveEvents.Enqueue(_deviceAddEvents.Dequeue());
        }
        bool changesToProcess = false;
        while(_deviceRemoveEvents.Count > 0) {
            _deviceRemoveEvents.Dequeue();
            changesToProcess = true;
        }
        // With no queued events there is no re-enumeration and DevicesChanged is not raised.
        if(!changesToProcess) return;

        OnDeviceChanged();
    }

    /// <summary>
    /// Returns a new list filled under the lock, so callers can iterate it while the monitor
    /// replaces _deviceList.
    /// </summary>
    public List<JoystickBase> GetDevices() {
        List<JoystickBase> list = new List<JoystickBase>();
        int count;
        lock(_deviceList) {
            count = 0;
            for(; count < _deviceList.Count; count++) {
                // The is test also skips null entries, so the result holds only JoystickBase
                // instances.
                if(!(_deviceList[count] is JoystickBase)) continue;
                list.Add(_deviceList[count] as JoystickBase);
            }
        }
        return list;
    }
    void AllocNativeStructs(IntPtr udev) {
        _udevParamBuffer = LinuxInputNative.CreateFdSet();
        _sysNameBuffer = new NativeBuffer(BufferConfig.NativeHandle.Size);

        _monitorDevice = NativeBackendRouter.GetDeviceFromPath(udev, "udev");
        NativeBackendRouter.SetDeviceProperty(_monitorDevice, "input", null);
        NativeBackendRouter.GetDeviceMajor(_monitorDevice);
        _monitor = NativeBackendRouter.GetDeviceMinor(_monitorDevice);
    }
    /// <summary>
    /// Walks the enumeration from GetFirstListEntry to GetNextDevice. It keeps a device only when
    /// its parent exists, the parent's first property starts with "input", IsJoystickDevice accepts
    /// the parent, and the vendor/product pair is not excluded.
    /// </summary>
    void PopulateDevices(IntPtr udev) {
        DeviceInfo newDevice;
        DeviceBlacklist.Initialize();
        IntPtr enumerate = IntPtr.Zero;
        List<DeviceInfo> newList = new List<DeviceInfo>();
        try {
            enumerate = NativeBackendRouter.GetDeviceRoot(udev);
            NativeBackendRouter.WriteSysattr(enumerate, "input");
            NativeBackendRouter.TestAttribute(enumerate, "event*");
            NativeBackendRouter.GetDeviceFlags(enumerate);
            IntPtr list_entry = NativeBackendRouter.GetFirstListEntry(enumerate);
            while(list_entry != IntPtr.Zero) {
                string sysPath = (string)NativeBackendRouter.GetNextEntry(list_entry);
                IntPtr device = NativeBackendRouter.OpenDeviceByName(udev, sysPath);
                if(device != IntPtr.Zero) {
                    IntPtr interfaceDevice = NativeBackendRouter.GetParentDevice(device);
                    if(interfaceDevice != IntPtr.Zero && NativeBackendRouter.GetFirstProperty(interfaceDevice).ToString().StartsWith("input") && IsJoystickDevice(interfaceDevice)) {
                        newDevice = new DeviceInfo();
                        // A non-zero bluetooth ancestor selects the bluetooth branch below;
                        // otherwise a usb ancestor supplies manufacturer, product and serial.
                        IntPtr bluetoothDevice = NativeBackendRouter.FindAncestor(device, "bluetooth", "link");
                        newDevice.bluetooth = bluetoothDevice != IntPtr.Zero;
                        newDevice.sysPath = (string)NativeBackendRouter.GetDevnode(interfaceDevice);
                        newDevice.friendlyName = StringTools.SanitizeDeviceString((string)NativeBackendRouter.LookupSysattr(interfaceDevice, "name"));
                        // The ids are hex strings, e.g. "045e" parses to 0x045E = 1118. If parsing
                        // fails the field keeps whatever value it already had.
                        try { newDevice.vendorId = Convert.ToInt32((string)NativeBackendRouter.LookupSysattr(interfaceDevice, "id/vendor"), 16); } catch { }
                        try { newDevice.productId = Convert.ToInt32((string)NativeBackendRouter.LookupSysattr(interfaceDevice, "id/product"), 16); } catch { }
                        // The ids are cast to ushort here, so only their low 16 bits take part in
                        // the blacklist check.
                        if(!DeviceBlacklist.IsInExcludedGamepadList((ushort)newDevice.vendorId, (ushort)newDevice.productId)) {
                            // The device is added before its remaining fields are set; because the
                            // list holds a reference, the later assignments still appear in it.
                            newList.Add(newDevice);
                            newDevice.bustype = (string)NativeBackendRouter.LookupSysattr(interfaceDevice, "id/bustype");
                            newDevice.version = (string)NativeBackendRouter.LookupSysattr(interfaceDevice, "id/version");
                            if(newDevice.bluetooth) {
                                newDevice.bluetoothAddress = (string)NativeBackendRouter.LookupSysattr(bluetoothDevice, "address");
                                newDevice.productName = newDevice.friendlyName;
                            } else {
                                IntPtr usbDevice = NativeBackendRouter.FindAncestor(device, "usb", "usb_device");
                                if(usbDevice != IntPtr.Zero) {
                                    newDevice.manufacturer = StringTools.SanitizeDeviceString((string)NativeBackendRouter.LookupSysattr(usbDevice, "manufacturer"));
                                    newDevice.productName = StringTools.SanitizeDeviceString((string)NativeBackendRouter.LookupSysattr(usbDevice, "product"));
                                    newDevice.uniqueId = StringTools.SanitizeDeviceString((string)NativeBackendRouter.LookupSysattr(usbDevice, "serial"));
                                } else {
                                    newDevice.productName = newDevice.friendlyName;
                                }
                            }
                            newDevice.capabilities.abs = (string)NativeBackendRouter.LookupSysattr(interfaceDevice, "capabilities/abs");
                            newDevice.capabilities.ev = (string)NativeBackendRouter.LookupSysattr(interfaceDevice, "capabilities/ev");
                            newDevice.capabilities.ff = (string)NativeBackendRouter.LookupSysattr(interfaceDevice, "capabilities/ff");
                            newDevice.capabilities.key = (string)NativeBackendRouter.LookupSysattr(interfaceDevice, "capabilities/key");
                            newDevice.capabilities.led = (string)NativeBackendRouter.LookupSysattr(interfaceDevice, "capabilities/led");
                            newDevice.capabilities.msc = (string)NativeBackendRouter.LookupSysattr(interfaceDevice, "capabilities/msc");
                            newDevice.capabilities.rel = (string)NativeBackendRouter.LookupSysattr(interfaceDevice, "capabilities/rel");
                            newDevice.capabilities.snd = (string)NativeBackendRouter.LookupSysattr(interfaceDevice, "capabilities/snd");
                            newDevice.capabilities.sw = (string)NativeBackendRouter.LookupSysattr(interfaceDevice, "capabilities/sw");
                            newDevice.devNode = (string)NativeBackendRouter.GetDevnode(device);
                            newDevice.devPath = (string)NativeBackendRouter.GetFirstProperty(device);
                            newDevice.driver = (string)NativeBackendRouter.GetNextProperty(device);
                            newDevice.deviceNumber = (string)NativeBackendRouter.GetDeviceNumber(device);
                            newDevice.sysNum = (string)NativeBackendRouter.GetDeviceNumber(device);
                            newDevice.subsystem = (string)NativeBackendRouter.GetSysName(device);
                            newDevice.xInputDevice = NativeBackendRouter.GetDevTypeCode(device) == 1;
                            newDevice.RefreshDirectInputCompatibility();
                        }
                    }
                    // Runs for every device that was opened, whether or not it was kept.
                    NativeBackendRouter.DecrementRef(device);
                }
                list_entry = NativeBackendRouter.GetNextDevice(list_entry);
            }
        } catch { } finally { if(enumerate != IntPtr.Zero) NativeBackendRouter.CloseContext(enumerate); }

        UpdateDeviceList(newList);
    }

    void UpdateDeviceList(List<DeviceInfo> newList) {
        DeviceInfo deviceInfo;
        DeviceMatcher compareDevice;
        DeviceHandle handle;
        List<HidJoystick> updatedList = new List<HidJoystick>();

        lock(_deviceList) {
            for(int i = 0; i < newList.Count; i++) {
                deviceInfo = newList[i];
                if(deviceInfo == null) continue;
                // A still-present device keeps its existing object, so callers holding it are not
                // handed a new instance.
                compareDevice = RetrieveCompareDevice(_deviceList, deviceInfo);
                if(compareDevice != null) {
                    updatedList.Add((HidJoystick)compareDevice);
                    continue;
                }

                handle = new DeviceHandle(deviceInfo);
                // A handle that fails IsValid is disposed at once and never enters the list.
                if(handle.IsValid) updatedList.Add((HidJoystick)handle);
                else handle.Dispose();
            }

            for(int i = 0; i < _deviceList.Count; i++) {
                // Old objects that were not carried over are disposed here; kept ones are skipped
                // by the Contains check.
                if(!updatedList.Contains(_deviceList[i])) _deviceList[i].Dispose();
            }
            // Clearing and refilling happen inside one lock, so GetDevices sees either the whole
            // old list or the whole new one.
            _deviceList.Clear();

            for(int i = 0; i < updatedList.Count; i++) _deviceList.Add(updatedList[i]);
        }
    }

    /// <summary>
    /// The quit flag is only checked between passes, so stopping can take up to one read plus the
    /// 250 ms sleep.
    /// </summary>
    void ThreadFunc() {
        while(!_threadQuit) {
            ReadHardware(_monitor, _monitorDevice);
            Thread.Sleep(250);
        }
    }

    void ReadHardware(int monitor, IntPtr monitorDevice) {
        IntPtr device;
        DeviceActionKey eventArgs;

        lock(_deviceAddEvents) {
            LinuxInputNative.FDSetZero(_udevParamBuffer);
            LinuxInputNative.FDSet(monitor, _udevParamBuffer);
            // Keeps reading while Select succeeds and the monitor descriptor stays set, taking one
            // device per iteration.
            while(LinuxInputNative.Select(monitor + 1, (IntPtr)_udevParamBuffer, IntPtr.Zero, IntPtr.Zero, (IntPtr)_sysNameBuffer) >= 0 && LinuxInputNative.FDIsSet(monitor, _udevParamBuffer)) {
                device = NativeBackendRouter.GetUserData(monitorDevice);
                // A zero device ends the read and releases the lock without queuing anything.
                if(device == IntPtr.Zero) return;
                eventArgs = new DeviceActionKey(
                    (string)NativeBackendRouter.GetDeviceNumber(device), (string)NativeBackendRouter.GetSubsystem(device),
                    (string)NativeBackendRouter.GetSysName(device), (string)NativeBackendRouter.GetParentList(device)
                );
                _deviceAddEvents.Enqueue(eventArgs);
                NativeBackendRouter.DecrementRef(device);
            }
        }
    }

    /// <summary>
    /// Returns the first existing entry that is a DeviceMatcher and whose Matches accepts the new
    /// description, or null if none does.
    /// </summary>
    DeviceMatcher RetrieveCompareDevice(List<HidJoystick> deviceList, DeviceInfo findDevice) {
        if(deviceList == null) return null;
        if(findDevice == null) return null;
        DeviceMatcher result;
        for(int i = 0; i < deviceList.Count; i++)
        {
            result = deviceList[i] as DeviceMatcher;
            if(result != null && result.Matches(findDevice)) return result;
        }
        return null;
    }

    void OnDeviceChanged() {
        PopulateDevices(_udev);
        // Copying the delegate first means a handler removed on another thread cannot leave a null
        // to invoke.
        Action cachedAction = DevicesChanged;
        if(cachedAction != null) cachedAction();
    }

    /// <summary>
    /// Accepts a device on the first test that passes: a positive ID_INPUT_JOYSTICK property, any
    /// js0/dev to js31/dev attribute, or a vendor/product pair that DeviceHandle.IsKnownDevice
    /// recognises.
    /// </summary>
    static bool IsJoystickDevice(IntPtr device) {
        if(HasJoystickProperty(device)) return true;
        for(int i = 0; i < 32; i++) {
            string dev = (string)NativeBackendRouter.LookupSysattr(device, "js" + i + "/dev");
            if(!String.IsNullOrEmpty(dev)) return true;
        }
        try {
            // A missing or non-hex id throws, which makes the device count as not a joystick.
            ushort vendorId = (ushort)Convert.ToInt32((string)NativeBackendRouter.LookupSysattr(device, "id/vendor"), 16);
            ushort productId = (ushort)Convert.ToInt32((string)NativeBackendRouter.LookupSysattr(device, "id/product"), 16);
            if(DeviceHandle.IsKnownDevice(vendorId, productId)) return true;
        } catch { return false; }
        return false;
    }

    /// <summary>
    /// A value of "1" returns true; a null, empty, "0" or non-numeric value returns false.
    /// </summary>
    static bool HasJoystickProperty(IntPtr device) {
        string value = (string)NativeBackendRouter.LookupProperty(device, "ID_INPUT_JOYSTICK");
        if(String.IsNullOrEmpty(value)) return false;
        int result;
        if(!int.TryParse(value, out result)) return false;
        return result > 0;
    }

    void StopThread(bool wait) {
        if(_thread == null) return;
        _threadQuit = true;
        // Join blocks until the worker finishes its current read and sleep.
        if(wait && _thread.IsAlive) _thread.Join();
    }

    /// <summary>
    /// Managed objects (devices and buffers) are released only when disposing is true. The thread
    /// is stopped and the context released on both the Dispose path and the finalizer path.
    /// </summary>
    protected virtual void Dispose2(bool disposing) {
        if(_disposed) return;
        if(disposing) {
            for(int i = 0; i < _deviceList.Count; i++) {
                if(_deviceList[i] != null) _deviceList[i].Dispose();
            }
            _deviceList.Clear();
        }
        StopThread(true);
        if(disposing) {
            if(_udevParamBuffer != null) _udevParamBuffer.Dispose();
            if(_sysNameBuffer != null) _sysNameBuffer.Dispose();
        }
        if(_udev != IntPtr.Zero) NativeBackendRouter.ReleaseDevice(_udev);
        // Set last, so a second call returns at the first check.
        _disposed = true;
    }

    #region IDisposable Members

    private bool _disposed = false;

    public void Dispose() {
        Dispose2(true);
        GC.SuppressFinalize(this);
    }

    ~InputDeviceMonitor() {
        Dispose2(false);
    }

    #endregion
}
