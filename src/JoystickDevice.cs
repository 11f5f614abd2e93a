/// <summary>
/// Presents a HID joystick read through a hidraw device, using a Rewired HID driver to decode its
/// reports. Construction opens the hidraw device, gets a driver for the requested driver type, and
/// then builds button, axis and hat element arrays sized from the driver's counts. Each report
/// arriving at OnHidrawReport is parsed by the driver. On success, the driver's button, axis and
/// hat values are copied into this object's elements, which the getters then read by index with
/// bounds checks. A failed construction disposes whatever was built, and TryCreate turns the
/// failure into a null result.
/// </summary>
internal sealed class JoystickDevice : JoystickInputBase {
    [System.Runtime.CompilerServices.SpecialName]
    public override ControllerType DeviceType() {
        return ControllerType.Joystick;
    }
    /// <summary>
    /// Never throws. An InitFailedException (no driver available) returns null silently, while any
    /// other construction error logs its message as a warning and also returns null, so callers
    /// must check for null.
    /// </summary>
    public static JoystickDevice TryCreate(HidDeviceInfo q, Rewired.HID.Drivers.HIDDeviceDriver.DriverType r, Rewired.Config.UpdateLoopSetting s, uint t) {
        try {
            return new JoystickDevice(q, r, s, t);
        } catch (JoystickDevice.InitFailedException) {
            return null;
        } catch (System.Exception w) {
            Rewired.Logger.LogWarning(w.Message, true);
            return null;
        }
    }
    /// <summary>
    /// Order matters here: the driver must exist before InterpretElements reads its counts, and
    /// joystickState must exist before InterpretElements adds axes to it. Initialize runs only
    /// after every axis has been added.
    /// </summary>
    private JoystickDevice(HidDeviceInfo q, Rewired.HID.Drivers.HIDDeviceDriver.DriverType r, Rewired.Config.UpdateLoopSetting s, uint t) : base(q) {
        try {
            // Without HID info there is nothing to open as hidraw. This is raised as a general
            // exception, so TryCreate logs it.
            if (!q.hidInfo.HasValue) {
                throw new System.Exception("Device is not a HID device.");
            }
            hidrawDevice = new HidrawDevice(q.hidInfo.Value, t);
            // The report handler is attached before Open is called.
            hidrawDevice.ReportReceived += new HidReportHandler.ReportCallback(OnHidrawReport);
            if (!hidrawDevice.Open(HidDeviceHandle.ReadWrite.ReadWrite)) {
                throw new System.Exception(string.Concat("Failed to open hidraw device. Cannot support special features of ", deviceName, "."));
            }
            Rewired.HID.Drivers.HIDDeviceDriver u = Rewired.HID.Drivers.HIDDeviceDriver.GetDriver(r, new Rewired.HID.Drivers.HIDDeviceDriver.InitArgs(s, q.isBluetooth ? ControllerKind.Bluetooth : ControllerKind.Usb, 65535, -65535, -1, 4500, hidrawDevice));
            // A missing driver is the only case raised as InitFailedException, which TryCreate
            // swallows without logging.
            if (u == null) {
                throw new JoystickDevice.InitFailedException();
            }
            driver = u;
            controllerExtension = u.CreateControllerExtension();
            joystickState = new JoystickState();
            InterpretElements();
            joystickState.Initialize();
            TryRestoreController();
        } catch (System.Exception) {
            Dispose();
            throw;
        }
    }
    /// <summary>
    /// Clears buffered hidraw data on a loop switch, then moves the button set and each gyroscope
    /// to the new loop as well.
    /// </summary>
    public override void SetUpdateLoop2(Rewired.UpdateLoopType q) {
        base.SetUpdateLoop2(q);
        hidrawDevice.ClearBuffer();
        ((Rewired.UpdateLoopDataSet<Rewired.ButtonLoopSet.ButtonData>)buttons).SetUpdateLoop(q);
        for (int r = 0; r < gyroscopeCount; r++) {
            gyroscopes[r].SetUpdateLoop2(q);
        }
    }
    /// <summary>
    /// Resets the per-frame "was true" flags of the current button data once the frame is done.
    /// </summary>
    public override void UpdateFinished() {
        ((Rewired.UpdateLoopDataSet<Rewired.ButtonLoopSet.ButtonData>)buttons).Current.ClearWasTrueThisFrame();
    }
    public override bool IsAttached() {
        return hidrawDevice.IsConnected;
    }
    /// <summary>
    /// r is the report length, and empty or negative lengths are ignored. Elements change only when
    /// the driver parses the report successfully, so a rejected report leaves the previous values
    /// in place.
    /// </summary>
    private void OnHidrawReport(System.IntPtr q, int r, double s) {
        if (r <= 0) {
            return;
        }
        Rewired.HID.Drivers.HIDDeviceDriver t = Driver as Rewired.HID.Drivers.HIDDeviceDriver;
        if (t.ParseInputReport(q, r, s)) {
            UpdateButtons(t);
            UpdateAxes(t);
            UpdateHats(t);
        }
    }
    public override void SetVibration(int q, float r, bool s) {
    }
    public void SetRumble(float q, float r) {
    }
    public override void StopVibration() {
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override int ButtonCount2() {
        return buttonCount;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override int AxisCount() {
        return axisCount;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override int HatCount2() {
        return hatCount;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override bool HasInputs() {
        if (buttonCount > 0) {
            return true;
        }
        if (axisCount > 0) {
            return true;
        }
        if (hatCount > 0) {
            return true;
        }
        return false;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override Rewired.InputSource SourceType() {
        return (Rewired.InputSource)49;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override bool IsEnabled() {
        return true;
    }
    /// <summary>
    /// An out-of-range index gives 0 instead of throwing. For example, with axisCount 4, index 4
    /// returns 0f. The raw getter below behaves the same way.
    /// </summary>
    public override float GetAxisValue(int q) {
        if (q < 0 || q >= axisCount) {
            return 0f;
        }
        return joystickState.GetAxis(q);
    }
    public override int GetAxisRawValue(int q) {
        if (q < 0 || q >= axisCount) {
            return 0;
        }
        return joystickState.GetAxisRaw(q);
    }
    public override bool GetButtonValue(int q) {
        if (q < 0 || q >= buttonCount) {
            return false;
        }
        return ((Rewired.UpdateLoopDataSet<Rewired.ButtonLoopSet.ButtonData>)buttons).Current.effectiveValue[q];
    }
    /// <summary>
    /// An out-of-range hat returns -1, the same value hatValues is filled with before any report.
    /// </summary>
    public override int GetHatValue(int q) {
        if (q < 0 || q >= hatCount) {
            return -1;
        }
        return hats[q].hatValue;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override bool HasVibration() {
        return Driver.VibrationMotorCount > 0;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override int VibrationMotorCount() {
        return Driver.VibrationMotorCount;
    }
    public override void GetHatDebugData(int q, out string r, out string s) {
        r = null;
        s = null;
    }
    /// <summary>
    /// Counts come from the driver. The sensor arrays are assigned by reference, so they are the
    /// driver's own arrays rather than copies.
    /// </summary>
    private void InterpretElements() {
        Rewired.HID.Drivers.HIDDeviceDriver q = Driver as Rewired.HID.Drivers.HIDDeviceDriver;
        buttonCount = q.ButtonCount;
        axisCount = q.AxisCount;
        hatCount = q.HatCount;
        accelerometerCount = q.AccelerometerCount;
        gyroscopeCount = q.GyroscopeCount;
        touchpadCount = q.TouchpadCount;
        buttons = new Rewired.ButtonLoopSet(Rewired.ReInput.configVars.updateLoop, buttonCount);
        axes = new AxisElement[axisCount];
        hats = new HatElement[hatCount];
        hatValues = new int[hatCount];
        // Hats read -1 until the first parsed report sets them.
        Rewired.Utils.ArrayTools.Fill<int>(hatValues, -1);
        accelerometers = q.accelerometers;
        gyroscopes = q.gyroscopes;
        touchpads = q.touchpads;
        // Axes are added to joystickState in index order, which keeps joystickState's axis indices
        // matching the axes array indices that GetAxisValue relies on.
        for (int r = 0; r < axisCount; r++) {
            axes[r] = CreateAxisElement(q.axes[r]);
            joystickState.AddAxis(axes[r]);
        }
        for (int s = 0; s < hatCount; s++) {
            hats[s] = CreateHatElement(q.hats[s]);
        }
    }
    private void UpdateButtons(Rewired.HID.Drivers.HIDDeviceDriver q) {
        if (buttonCount == 0) {
            return;
        }
        ButtonState[] r = q.buttons;
        for (int s = 0; s < buttonCount; s++) {
            // Stores both the processed value and the raw value for each button index in the
            // current loop's set.
            buttons.SetValue(s, r[s].value, r[s].rawValue);
        }
    }
    private void UpdateHats(Rewired.HID.Drivers.HIDDeviceDriver q) {
        if (hatCount == 0) {
            return;
        }
        for (int r = 0; r < hatCount; r++) {
            // The driver's value is cast to uint. hatValue is then derived by HatElement and
            // mirrored into hatValues.
            hats[r].value = (uint)q.hats[r].value;
            hatValues[r] = hats[r].hatValue;
        }
    }
    private void UpdateAxes(Rewired.HID.Drivers.HIDDeviceDriver q) {
        if (axisCount == 0) {
            return;
        }
        for (int r = 0; r < axisCount; r++) {
            // Only the raw value is written here, cast to uint.
            axes[r].value = (uint)q.axes[r].value;
        }
    }
    private AxisElement CreateAxisElement(HidAxisInfo q) {
        if (q == null) {
            return null;
        }
        // The axis type is looked up from the usage page and usage pair.
        return new AxisElement(q.index, q.hidInfo.usagePage, q.hidInfo.usage, q.hidInfo.dataIndex, q.hidInfo.bitSize, q.hidInfo.logicalMin, q.hidInfo.logicalMax, q.hidInfo.physicalMin, q.hidInfo.physicalMax, q.hidInfo.units, q.hidInfo.unitsExp, 0, HidUsageTable.GetAxisType(q.hidInfo.usagePage, q.hidInfo.usage));
    }
    private HatElement CreateHatElement(HidHatInfo q) {
        if (q == null) {
            return null;
        }
        return new HatElement(q.index, q.hidInfo.usagePage, q.hidInfo.usage, q.hidInfo.dataIndex, q.hidInfo.bitSize, q.hidInfo.logicalMin, q.hidInfo.logicalMax, q.hidInfo.physicalMin, q.hidInfo.physicalMax, q.hidInfo.units, q.hidInfo.unitsExp, 0);
    }
    /// <summary>
    /// The disposed flag makes repeat calls no-ops. The hidraw device is released only when q is
    /// true, and the base class is called once, on the first pass.
    /// </summary>
    protected override void Dispose2(bool q) {
        if (disposed) {
            return;
        }
        if (q && hidrawDevice != null) {
            hidrawDevice.Dispose();
        }
        disposed = true;
        base.Dispose2(q);
    }
    /// <summary>
    /// Private marker used only to signal that no driver was found, so TryCreate can return null
    /// without logging.
    /// </summary>
    private class InitFailedException : System.Exception {
        public InitFailedException() {
        }
    }
}
