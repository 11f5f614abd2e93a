/*
 * Lets a device reached through a Linux hidraw node be run by one of Rewired's HID device drivers.
 * RawHidDevice owns the opened node, an InputReportReader for incoming reports and a
 * HidOutputSender for queued writes, and serves the driver's I/O and property requests.
 * HidControllerDriver builds and opens a RawHidDevice, gets a driver of the requested type, and
 * sizes its own button set and axis and hat calibrators from the driver's counts. Each report
 * accepted by the driver's parser is copied into those structures, which the element getters read.
 */
using System;
using Rewired;
using Rewired.Utils;
using Rewired.Config;
using Rewired.HID.Drivers;

#region Driver

/// <summary>
/// Hands the HID driver reads, writes and feature requests on one hidraw node, and forwards reports
/// from its reader thread to InputReceived.
/// </summary>
internal sealed class RawHidDevice : HIDDeviceDriver.IHIDDevice, IDisposable {
    ///////////////////////////
    // PRIVATE
    ///////////////////////////

    private readonly DeviceFile hidraw;
    private readonly HidOutputSender asyncWriteThread;
    private readonly InputReportReader asyncReadThread;
    private readonly HidrawDeviceInfo deviceStreamInfo;

    /// <summary>
    /// HidControllerDriver attaches OnDataReceived here; HandleOnDataReceived raises it for every
    /// report the reader delivers.
    /// </summary>
    public InputReportReader.ReportHandler InputReceived;

    readonly HIDDeviceDriver.HIDProperties _properties;
    public HIDDeviceDriver.HIDProperties properties { get { return _properties; } }
    public bool IsOpen => hidraw.IsOpen;

    public RawHidDevice(HidrawDeviceInfo deviceStreamInfo, uint pollRate) {
        hidraw = new DeviceFile();
        this.deviceStreamInfo = deviceStreamInfo;
        // Writes queued through WriteAsync end up in WriteSync, called from the sender.
        asyncWriteThread = new HidOutputSender(WriteSync);
        asyncReadThread = new InputReportReader(
            deviceStreamInfo.DevNode,
            (int)deviceStreamInfo.InputReportLength,
            deviceStreamInfo.SerialNumber,
            pollRate
        );
        asyncReadThread.OnDataReceived += HandleOnDataReceived;

        _properties = new HIDDeviceDriver.HIDProperties(
            deviceStreamInfo.VendorId,
            deviceStreamInfo.ProductId,
            deviceStreamInfo.SerialNumber,
            deviceStreamInfo.Manufacturer,
            deviceStreamInfo.UsagePage,
            deviceStreamInfo.Usage,
            (int)deviceStreamInfo.InputReportLength,
            (int)deviceStreamInfo.OutputReportLength,
            (int)deviceStreamInfo.FeatureReportLength
        );
    }

    public void Poll() {
        asyncReadThread.Update();
    }

    /// <summary>
    /// With a positive timeout, the write is retried every millisecond until it is written whole or
    /// the deadline passes. With zero or a negative timeout, it is retried until written or until
    /// the device is disposed. A short nonzero write returns false at once.
    /// </summary>
    public bool WriteSync(OutputReport outputReport, int timeoutMs) {
        if (!hidraw.CanWrite) return false;
        if (timeoutMs > 0) {
            // timeoutMs * 0.001 gives seconds, so 50 ms sets the deadline 0.05 s after now.
            double endTime = ReInput.realTime + timeoutMs * 0.001f;
            while (ReInput.realTime < endTime) {
                int bytesWritten = hidraw.WriteBytes(outputReport.data, outputReport.length);
                if (bytesWritten == outputReport.length) return true; // whole report written
                if (bytesWritten > 0) return false; // partial write
                System.Threading.Thread.Sleep(1);
            }
            return false; // timed out
        }
        while (true) {
            int bytesWritten = hidraw.WriteBytes(outputReport.data, outputReport.length);
            if (bytesWritten == outputReport.length) return true; // whole report written
            if (bytesWritten > 0) return false; // partial write
            if (disposed) return false;
            System.Threading.Thread.Sleep(1);
        }
    }

    public void WriteAsync(OutputReport outputReport, int timeoutMs) {
        // When the node cannot be written, the report is dropped rather than queued.
        if (!hidraw.CanWrite) return;
        asyncWriteThread.Write(outputReport, timeoutMs);
    }

    /// <summary>
    /// Uses the same timing rules as WriteSync; any positive byte count counts as success.
    /// </summary>
    public bool ReadSync(IntPtr buffer, int bytesToRead, int timeoutMs) {
        if (!hidraw.CanWrite) return false;
        if (timeoutMs > 0) {
            double endTime = ReInput.realTime + timeoutMs * 0.001f;
            while (ReInput.realTime < endTime) {
                if (hidraw.ReadBytes(buffer, bytesToRead) > 0) return true; // got data
                System.Threading.Thread.Sleep(1);
            }
            return false; // timed out
        }
        while (true) {
            if (hidraw.ReadBytes(buffer, bytesToRead) > 0) return true; // got data
            if (disposed) return false;
            System.Threading.Thread.Sleep(1);
        }
    }

    /// <summary>
    /// Byte 0 carries the report id for the feature ioctl. The call is retried until it succeeds,
    /// retryCount drops below zero or, with a positive timeout, the deadline passes; retryCount 2
    /// allows three tries. It returns null on failure or a closed node, otherwise the whole buffer
    /// including the id byte.
    /// </summary>
    public byte[] GetHidFeatureData(byte reportId, int reportLength, int timeoutMs, int retryCount) {
        if (!hidraw.IsOpen) return null;
        var reportData = new byte[reportLength];
        reportData[0] = reportId;
        unsafe {
            fixed (byte* buffer = reportData) {
                int result = -1;
                double endTime = ReInput.realTime + timeoutMs * 0.001;
                do {
                    result = hidraw.IoctlBuffer(HidrawIoctl.GetFeatureRequest(reportLength), (IntPtr)buffer);
                    retryCount--;
                    if (timeoutMs > 0 && result < 0 && ReInput.realTime >= endTime) return null;
                } while (result < 0 && retryCount >= 0);
                if (result < 0) return null;
            }
        }
        return reportData;
    }

    public bool OpenDevice(DeviceFile.AccessMode accessMode) {
        // Reopening closes first, which also stops a running reader.
        if (hidraw.IsOpen) Close();
        // Opened non-blocking so the write and read loops above can poll with short sleeps.
        bool result = hidraw.Open(deviceStreamInfo.DevNode, accessMode, DeviceFile.BlockingMode.NonBlockingRequired);
        // If the reader cannot start, the node is closed again and the open fails as a whole.
        if (result && !asyncReadThread.Start()) {
            hidraw.Close();
            return false;
        }
        return result;
    }

    public bool Close() {
        if (asyncReadThread.IsRunning) {
            // Stop the read thread
            asyncReadThread.Stop();
        }
        // Returns false when no node was open.
        if (!hidraw.IsOpen) return false;
        return hidraw.Close();
    }

    private void HandleOnDataReceived(IntPtr buffer, int bytesRead, double time) {
        // Copying the delegate to a local means a handler removed between the check and the call
        // cannot leave a null to invoke.
        InputReportReader.ReportHandler handler = InputReceived;
        if (handler != null) handler(buffer, bytesRead, time);
    }

    #region IDisposable Pattern

    bool disposed = false;

    /// <summary>
    /// Runs only once. With disposing true, it disposes the sender and reader, then closes the
    /// node. The flag also ends the untimed loops in WriteSync and ReadSync.
    /// </summary>
    private void Dispose(bool disposing) {
        if (!disposed) {
            if (disposing) { // Release managed resources only if disposing = true;
                if (asyncWriteThread != null) asyncWriteThread.Dispose();
                if (asyncReadThread != null) asyncReadThread.Dispose();
                Close();
            }
            disposed = true;
        }
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}

#endregion

#region Joystick

internal sealed class HidControllerDriver : ControllerBase {
    private const InputSource RawHidInputSource = (InputSource)49;

    private ButtonLoopSet buttonSet;
    private CalibratedHidAxis[] axisCalibrators;
    private HatSwitchAxis[] hatCalibrators;
    /// <summary>
    /// Last hat angle for each hat, -1 until the first report.
    /// </summary>
    private int[] prevHatValues;
    private HidAccelerometer[] accelerometers;
    private HidSampleReader[] gyroscopes;
    private HidTouchpad[] touchpads;
    private int buttonCount;
    private int axisCount;
    private int hatCount;
    private int accelerometerCount;
    private int gyroscopeCount;
    private int touchpadCount;

    private readonly RawHidDevice device;
    private AxisValueCollector axisValues;
    private bool disposed;

    ///////////////////////////////////////////////
    // Joystick Properties
    ///////////////////////////////////////////////

    public override InputDeviceType DeviceType { get { return InputDeviceType.Joystick; } }

    ///////////////////////////////////////////////
    // Constructor / Initialization
    ///////////////////////////////////////////////

    public static HidControllerDriver Create(DeviceInfo deviceInfo, HIDDeviceDriver.DriverType driverType, UpdateLoopSetting updateLoopSetting, uint pollRate) {
        // Failures come back as null instead of an exception: a missing driver silently, anything
        // else with a warning logged. The constructor has already disposed whatever it built.
        try {
            return new HidControllerDriver(deviceInfo, driverType, updateLoopSetting, pollRate);
        } catch (DriverCreationException) {
            return null; // the connection failed
        } catch (Exception ex) {
            Logger.LogWarning(ex.Message, true);
            return null; // the connection failed
        }
    }

    private HidControllerDriver(DeviceInfo deviceInfo, HIDDeviceDriver.DriverType driverType, UpdateLoopSetting updateLoopSetting, uint pollRate) : base(deviceInfo) {
        try {
            // Only infos with a hidraw connection can be driven here.
            if (!deviceInfo.Connection.HasValue) throw new Exception("Device is not a HID device.");
            device = new RawHidDevice(deviceInfo.Connection.Value, pollRate);
            device.InputReceived += OnDataReceived;

            // Open the native device for communication
            if (!device.OpenDevice(DeviceFile.AccessMode.ReadWrite)) throw new Exception("Failed to open hidraw device. Cannot support special features of " + GetSystemName() + ".");

            // Create driver
            HIDDeviceDriver hidDeviceDriver = HIDDeviceDriver.GetDriver(
                driverType,
                new HIDDeviceDriver.InitArgs(
                    updateLoop: updateLoopSetting,
                    initialAxisCalibrationMode: deviceInfo.IsBluetooth ? BusType.Bluetooth : BusType.USB,
                    axisCenter: 65535,
                    axisZero: -65535,
                    axisDeadZone: -1,
                    axisResolution: 4500,
                    deviceIOHandler: device
                )
            );
            // No driver for this type ends creation quietly; Create returns null without logging.
            if (hidDeviceDriver == null) throw new DriverCreationException();
            hidDriver = hidDeviceDriver;

            extension = hidDeviceDriver.CreateControllerExtension();

            axisValues = new AxisValueCollector();

            // Configure the controller from the HID device driver
            ConfigureController();

            // Seal follows ConfigureController, so every axis is registered with the collector
            // first.
            axisValues.Seal();
            // Recomputed now that hidDriver is set. The base constructor ran it without a driver,
            // so the identity lacked the hidraw connection details and interface number.
            ComputeIdentifiers();
        } catch (Exception) {
            // Do some cleanup before exiting
            Dispose();
            throw;
        }
    }

    public override void UpdateDevice(UpdateLoopType updateLoop) {
        // The base updates the HID driver before the reader is polled.
        base.UpdateDevice(updateLoop);
        device.Poll();
        buttonSet.SetUpdateLoop(updateLoop);
        // gyroscopeCount and the gyroscopes array both come from the driver in
        // ConfigureController.
        for (int i = 0; i < gyroscopeCount; i++) gyroscopes[i].Update(updateLoop);
    }

    public override void UpdateFinished() {
        // Clear the was true for this update on the polling sets
        buttonSet.Current.ClearWasTrueThisFrame();
    }

    public override bool IsDeviceActive() {
        return device.IsOpen;
    }

    // Callback for device's InputReceived event
    private void OnDataReceived(IntPtr buffer, int bytesRead, double time) {
        // Reads of zero or fewer bytes are ignored.
        if (bytesRead <= 0) return; // not a valid report
        HIDDeviceDriver driver = hidDriver;
        // Element data is copied only when the driver accepts the report; a rejected report leaves
        // buttons, axes and hats at their previous values.
        if (driver.ParseInputReport(buffer, bytesRead, time)) {
            // Update the data sets
            UpdateButtonData(driver);
            UpdateAxes(driver);
            UpdateHats(driver);
        }
    }

    ///////////////////////////////////////////////
    // Controller Extensions
    ///////////////////////////////////////////////

    public override void SetVibration(int index, float value, bool stopOthers) {
    }

    public void SetVibration(float heavyMotorStrength, float lightMotorStrength) {
    }

    public override void StopVibration() {
    }

    ///////////////////////////////////////////////
    // Element Info
    ///////////////////////////////////////////////

    public override int ButtonCount { get { return buttonCount; } }

    public override int AxisCount { get { return axisCount; } }

    public override int HatCount { get { return hatCount; } }

    public override bool HasElements {
        get {
            // Accelerometers, gyroscopes and touchpads do not count as elements here.
            if (buttonCount > 0) return true;
            if (axisCount > 0) return true;
            if (hatCount > 0) return true;
            return false;
        }
    }

    public override InputSource SourceKind { get { return RawHidInputSource; } }

    public override bool HasReceivedInput { get { return true; } }

    public override float GetAxisState(int index) {
        // Out-of-range indices give neutral values: 0 for axes, false for buttons and -1 for hats.
        if (index < 0 || index >= axisCount) return 0f;
        return axisValues.GetAxisValue(index);
    }

    public override int GetAxisRawValue(int index) {
        if (index < 0 || index >= axisCount) return 0;
        return axisValues.GetRawValue(index);
    }

    public override bool IsButtonDown(int index) {
        if (index < 0 || index >= buttonCount) return false;
        return buttonSet.Current.effectiveValue[index];
    }

    public override int GetHatValue(int index) {
        if (index < 0 || index >= hatCount) return -1;
        return hatCalibrators[index].HatAngle;
    }

    /// <summary>
    /// Vibration support follows the HID driver's motor count.
    /// </summary>
    public override bool SupportsVibration { get { return hidDriver.VibrationMotorCount > 0; } }

    public override int VibrationMotorCount { get { return hidDriver.VibrationMotorCount; } }

    public override void GetElementNames(int index, out string name, out string description) {
        // No element names are provided; callers get null for both.
        name = null;
        description = null;
    }

    ///////////////////////////////////////////////
    // Hardware Config
    ///////////////////////////////////////////////

    // Configures the controller for this platform
    private void ConfigureController() {
        // Counts are taken from the driver once. The arrays below are sized from them, and every
        // later loop over elements uses these counts as bounds.
        HIDDeviceDriver driver = hidDriver;

        // Counts
        buttonCount = driver.ButtonCount;
        axisCount = driver.AxisCount;
        hatCount = driver.HatCount;
        accelerometerCount = driver.AccelerometerCount;
        gyroscopeCount = driver.GyroscopeCount;
        touchpadCount = driver.TouchpadCount;

        // Init polling sets
        buttonSet = new ButtonLoopSet(ReInput.configVars.updateLoop, buttonCount);

        axisCalibrators = new CalibratedHidAxis[axisCount];
        hatCalibrators = new HatSwitchAxis[hatCount];
        prevHatValues = new int[hatCount];
        // -1 marks every hat as not yet read.
        ArrayTools.Fill(prevHatValues, -1);
        accelerometers = driver.accelerometers;
        gyroscopes = driver.gyroscopes;
        touchpads = driver.touchpads;

        // Create calibrators
        for (int i = 0; i < axisCount; i++) {
            // Calibrator i mirrors driver axis i, so indices line up; each calibrator is
            // registered with the collector in the same order.
            axisCalibrators[i] = ToAxisCalibrator(driver.axes[i]);
            axisValues.RegisterAxis(axisCalibrators[i]);
        }
        for (int i = 0; i < hatCount; i++) {
            hatCalibrators[i] = ToHatCalibrator(driver.hats[i]);
        }
    }

    private void UpdateButtonData(HIDDeviceDriver driver) {
        if (buttonCount == 0) return;
        HidButtonData[] buttonData = driver.buttons;
        // Button i takes the driver's engaged-this-update and engaged-this-frame flags for the
        // same index.
        for (int i = 0; i < buttonCount; i++)
            buttonSet.SetValue(i, buttonData[i].engagedThisUpdate, buttonData[i].engagedThisFrame);
    }

    private void UpdateHats(HIDDeviceDriver driver) {
        if (hatCount == 0) return;
        for (int i = 0; i < hatCount; i++) {
            // unchecked keeps a negative driver value as its bit pattern, so -1 becomes 0xFFFFFFFF
            // instead of throwing in a checked build.
            hatCalibrators[i].CurrentRawValue = unchecked((uint)driver.hats[i].Value);
            // HatAngle is read right after the raw value is set, so prevHatValues holds the angle
            // from the newest report.
            prevHatValues[i] = hatCalibrators[i].HatAngle;
        }
    }

    private void UpdateAxes(HIDDeviceDriver driver) {
        if (axisCount == 0) return;
        for (int i = 0; i < axisCount; i++) {
            // The same bit-pattern conversion as for hats; the calibrator turns the raw value into
            // the axis value.
            axisCalibrators[i].RawValue = unchecked((uint)driver.axes[i].rawValue);
        }
    }

    private CalibratedHidAxis ToAxisCalibrator(HidAxisSource hidAxis) {
        // A null driver element gives a null calibrator.
        if (hidAxis == null) return null;
        return new CalibratedHidAxis(
            hidAxis.axisIndex,
            hidAxis.usage.usagePage,
            hidAxis.usage.usage,
            hidAxis.usage.dataIndex,
            hidAxis.usage.bitSize,
            hidAxis.usage.logicalMin,
            hidAxis.usage.logicalMax,
            hidAxis.usage.physicalMin,
            hidAxis.usage.physicalMax,
            hidAxis.usage.units,
            hidAxis.usage.unitsExp,
            0,
            HidUsages.IsZeroBasedAxis(hidAxis.usage.usagePage, hidAxis.usage.usage)
        );
    }

    private HatSwitchAxis ToHatCalibrator(IntegerInputReader hidHat) {
        if (hidHat == null) return null;
        return new HatSwitchAxis(
            hidHat.axisIndex,
            hidHat.usage.usagePage,
            hidHat.usage.usage,
            hidHat.usage.dataIndex,
            hidHat.usage.bitSize,
            hidHat.usage.logicalMin,
            hidHat.usage.logicalMax,
            hidHat.usage.physicalMin,
            hidHat.usage.physicalMax,
            hidHat.usage.units,
            hidHat.usage.unitsExp,
            0
        );
    }

    protected override void DisposeCore(bool disposing) {
        // This class keeps its own flag so the device is disposed only once; base.DisposeCore then
        // disposes the HID driver.
        if (disposed) return;
        if (disposing && device != null) {
            // Release managed resources only if disposing = true;
            device.Dispose();
        }
        disposed = true;
        base.DisposeCore(disposing);
    }

    /// <summary>
    /// Marks the case where no driver exists for the requested type, which Create swallows without
    /// logging.
    /// </summary>
    private class DriverCreationException : Exception {
        public DriverCreationException() {
        }
    }
}

#endregion
