/*
 * Opens a Linux input device described by a DeviceInfo, reads which effects it supports into the
 * shared InputFlags, and keeps the open handle for subclasses that drive rumble and per-loop
 * updates. The constructor runs Setup, which binds at Idle, reads capabilities, rebinds at Held
 * when they were read, and then calls the subclass Initialize. Binding state lives in handle and
 * bindState, and only TryBind and TryUnbind change it. Dispose or the finalizer closes the handle.
 * Identity properties pass straight through to the DeviceInfo.
 */
using Rewired;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;

internal abstract class DeviceMatcher : System.IDisposable, HidJoystick {

    /// <summary>
    /// Bind modes, mapped by ToNativeState to 0, 1 and 2 for DeviceIo.Open.
    /// </summary>
    protected enum BindState {
        Idle,
        Active,
        Held
    }
    
    private readonly DeviceInfo deviceInfo;
    private BindState bindState;
    /// <summary>
    /// -1 means no open device; IsBound tests handle &gt;= 0.
    /// </summary>
    private int handle = -1;
    protected bool isActive;
    private bool disposed;

    public abstract DeviceKind Kind {
        get;
    }

    protected abstract void Initialize();

    public abstract void Update(UpdateLoopType p0);

    public abstract void UpdateFinished();

    public abstract void SetVibration(int p0, float p1, bool p2);

    public abstract void StopVibration();

    protected bool IsBound {
        get { 
            return handle >= 0;
        }
    }

    protected int Handle {
        get { 
            return handle; 
        }
    }

    /// <summary>
    /// True only while a device is open in Held or Active mode; an Idle binding does not count.
    /// </summary>
    protected bool IsEngaged {
        get { 
            return IsBound && (
                this.bindState == BindState.Held || 
                this.bindState == BindState.Active
            );
        }
    }

    /// <summary>
    /// Setup runs here, so the subclass Initialize is called before the subclass constructor body
    /// runs, and anything Initialize uses must not depend on that body.
    /// </summary>
    public DeviceMatcher(DeviceInfo deviceInfo) {
        if (deviceInfo == null) {
            throw new System.ArgumentNullException("deviceInfo");
        }
        this.deviceInfo = deviceInfo;
        Setup();
    }

    public string ProductName {
        get { 
            return this.deviceInfo.ProductName; 
        }
    }

    public string ProductKey {
        get { 
            return this.deviceInfo.ProductKey; 
        }
    }

    public string Description {
        get { 
            return this.deviceInfo.Description; 
        }
    }

    public int ProductId {
        get { 
            return this.deviceInfo.ProductId; 
        }
    }

    public int VendorId {
        get { 
            return this.deviceInfo.VendorId; 
        }
    }

    public PidVid VidPid {
        get { 
            return deviceInfo.VidPid; 
        }
    }

    public System.Guid InstanceGuid {
        get {
            return deviceInfo.InstanceGuid; 
        }
    }

    public bool IsVirtual {
        get { 
            return deviceInfo.IsVirtual; 
        }
    }

    public Controller.Extension ExtensionInfo { 
        get { 
            return null; 
        } 
    }

    public bool HasVibration {
        get { 
            // ReadCapabilities fills Flag15 from bit 80 of the capability bitmap; it stays false
            // if that read failed.
            return deviceInfo.RawState.Flag15; 
        } 
    }

    public int VibrationMotorCount {
        get { 
            // Reports two motors whenever vibration is present, otherwise none.
            return HasVibration ? 2 : 0; 
        }
    }

    public void Acquire() { }

    public void Unacquire() { }

    /// <summary>
    /// Null never matches; otherwise DeviceInfo.IsSameDevice decides by product, vendor, product
    /// key, virtual flag and hash source.
    /// </summary>
    public bool Matches(DeviceInfo c) {
        if (c == null) return false;
        return this.deviceInfo.IsSameDevice(c);
    }

    /// <summary>
    /// Asking for the mode already held returns true without reopening. A different mode closes the
    /// handle first and gives up if closing fails. A failed open leaves handle negative, so IsBound
    /// is false.
    /// </summary>
    protected bool TryBind(BindState c) {
        if (IsBound) {
            if (bindState == c) return true;
            if (!TryUnbind()) return false;
        }
        
        handle = DeviceIo.Open(deviceInfo.HashSource, ToNativeState(c), 0);
        if (handle < 0) return false;
        DeviceIo.Configure(handle, 4, 4000);
        bindState = c;
        return true;
    }

    /// <summary>
    /// If Close fails, the handle and mode are kept and false is returned, so the device still
    /// counts as bound.
    /// </summary>
    protected bool TryUnbind() {
        if (!IsBound) return true;
        if (DeviceIo.Close(handle) < 0) return false;
        handle = -1;
        bindState = BindState.Idle;
        return true;
    }

    /// <summary>
    /// If the first Idle bind fails, Initialize is skipped. When capabilities were read but the
    /// Held rebind fails, an Idle rebind is tried so a handle is still held. Initialize then runs
    /// whether or not capabilities were read.
    /// </summary>
    private void Setup() {
        if (!TryBind(BindState.Idle)) return;
        if (ReadCapabilities(deviceInfo.RawState) && !TryBind(BindState.Held)) {
            TryBind(BindState.Idle);
        }
        Initialize();
    }

    /// <summary>
    /// Writes into the caller's InputFlags object, which is deviceInfo.RawState, so HasVibration
    /// sees the results. Returns false and leaves the flags unchanged when not bound or when the
    /// bitmap ioctl fails.
    /// </summary>
    private bool ReadCapabilities(InputFlags c) {
        if (!IsBound) return false;
        int wordCount = 1 + 0x7f / HidDescriptorUtil.BitsPerWord; // FF_MAX: the bits tested below run to 97
        int bitsLength = wordCount * HidDescriptorUtil.BitsPerWord;

        // The buffer holds wordCount native words, 8 bytes each on 64-bit and 4 on 32-bit, sized
        // from the same word count as the bit length passed in the request.
        var nativeBuffer = new NativeBuffer(wordCount * (SystemInfo.is64Bit ? 8 : 4));
        if (NativeApi.Ioctl(Handle, (ulong)NativeStructLayouts.GetNativeOffsetAt(21, bitsLength), (System.IntPtr)nativeBuffer) < 0) return false;
        // Each flag is one bit of the returned bitmap, tested by index.
        c.Flag1 = HidDescriptorUtil.TestBit(90, (System.IntPtr)nativeBuffer);
        c.Flag2 = HidDescriptorUtil.TestBit(82, (System.IntPtr)nativeBuffer);
        c.Flag3 = HidDescriptorUtil.TestBit(88, (System.IntPtr)nativeBuffer);
        c.Flag4 = HidDescriptorUtil.TestBit(89, (System.IntPtr)nativeBuffer);
        c.Flag5 = HidDescriptorUtil.TestBit(91, (System.IntPtr)nativeBuffer);
        c.Flag6 = HidDescriptorUtil.TestBit(92, (System.IntPtr)nativeBuffer);
        c.Flag7 = HidDescriptorUtil.TestBit(87, (System.IntPtr)nativeBuffer);
        c.Flag8 = HidDescriptorUtil.TestBit(83, (System.IntPtr)nativeBuffer);
        c.Flag9 = HidDescriptorUtil.TestBit(84, (System.IntPtr)nativeBuffer);
        c.Flag10 = HidDescriptorUtil.TestBit(85, (System.IntPtr)nativeBuffer);
        c.Flag11 = HidDescriptorUtil.TestBit(86, (System.IntPtr)nativeBuffer);
        c.Flag12 = HidDescriptorUtil.TestBit(93, (System.IntPtr)nativeBuffer);
        c.Flag13 = HidDescriptorUtil.TestBit(96, (System.IntPtr)nativeBuffer);
        c.Flag14 = HidDescriptorUtil.TestBit(97, (System.IntPtr)nativeBuffer);
        c.Flag15 = HidDescriptorUtil.TestBit(80, (System.IntPtr)nativeBuffer);
        long mode;
        // Mode comes from a second ioctl, read into a long and narrowed to int.
        NativeApi.Ioctl(Handle, (ulong)NativeStructLayouts.GetFixedFieldSize(), out mode);
        c.Mode = (int)mode;
        return true;
    }

    private int ToNativeState(BindState c) {
        switch (c) {
            case BindState.Held:
                return 2;
            case BindState.Active:
                return 1;
            case BindState.Idle:
                return 0;
            default:
                throw new System.ArgumentOutOfRangeException("c");
        }
    }

    public void Dispose() {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    ~DeviceMatcher() {
        Dispose(false);
    }

    /// <summary>
    /// Unbinds once, and later calls return early. The finalizer path also closes the handle, since
    /// it is a native handle rather than a managed object.
    /// </summary>
    protected virtual void Dispose(bool c) {
        if (disposed) return;
        TryUnbind();
        disposed = true;
    }
}
