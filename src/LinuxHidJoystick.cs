/*
 * Wraps one Linux HID input device as a joystick: the constructor opens the device handle, probes
 * its force-feedback support and builds button, axis and hat arrays from the device's capability
 * bitmasks. Each polling frame pushes fresh values into those element objects and sends any
 * vibration change queued since the last frame. Rumble requests only update `rumbleState` and set
 * `vibrationChanged`; the upload and play calls happen later, inside `PollingFrame`. Elements are
 * looked up by index through the getters and by code through the three dictionaries. Disposal
 * releases the device handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Rewired;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;
using Rewired.Platforms.Linux.Udev;

internal sealed partial class LinuxHidJoystick : JoystickInputBase {

    /// <summary>
    /// True only after `BuildElements` has read all three capability masks and the base reports the
    /// device as connected.
    /// </summary>
    public bool IsInputReady {
        get {
            if(!initialized) return false;
            if(IsConnected) return true;
            return false;
        }
    }

    public override int ButtonCount { get { return buttonCount; } }
    public override int AxisCount { get { return axisCount; } }
    public override int HatCount { get { return hatCount; } }

    public int ConnectionStatus { get { return connectionStatus; } }

    public HidAxis[] Axes { get { return axes; } }
    public HidButton[] Buttons { get { return buttons; } }
    public HidHat[] Hats { get { return hats; } }

    public ExtraInputState ExtraState { get { return extraState; } }

    public override ControllerType DeviceType { get { return ControllerType.Joystick; } }

    /// <summary>
    /// Any exception from construction is logged as a warning with its message only, and null is
    /// returned instead of rethrowing.
    /// </summary>
    public static LinuxHidJoystick Create(HidDeviceInfo deviceInfo) {
        try {
            return new LinuxHidJoystick(deviceInfo);
        } catch(Exception ex) {
            Logger.LogWarning(ex.Message, true);
            return null;
        }
    }

    private LinuxHidJoystick(HidDeviceInfo deviceInfo) : base(deviceInfo) {
        try {
            deviceHandle = new HidDeviceHandle();
            // The handle is first opened read-only so the capability queries below can run before
            // deciding whether write access is needed.
            bool success = deviceHandle.Open(deviceInfo.devicePath, HidDeviceHandle.ReadWrite.Read, HidDeviceHandle.TimeoutMode.NonBlockingRequired);
            if(!success) {
                throw new Exception("Failed to open HID device. The device will not function: " + deviceInfo.name);
            }

            // Only when the force-feedback bits could be read is the handle reopened read-write so
            // effects can be sent. If that fails it falls back to read-only, and the device still
            // works without output.
            if(ReadForceFeedbackCaps(deviceInfo.caps)) {
                bool success2 = deviceHandle.Open(deviceInfo.devicePath, HidDeviceHandle.ReadWrite.ReadWrite, HidDeviceHandle.TimeoutMode.NonBlockingRequired);
                if(!success2) {
                    success2 = deviceHandle.Open(deviceInfo.devicePath, HidDeviceHandle.ReadWrite.Read, HidDeviceHandle.TimeoutMode.NonBlockingRequired);
                    if(!success2) throw new Exception("Failed to open HID device. The device will not function: " + deviceInfo.name);
                }
            }

            absInfo = new PollState();

            // Holds the key state read from the device, one bit per key code. `GetKeyBit` indexes
            // it by `code / 8`, so code 767 lands in byte 95.
            keyStateBuffer = new NativeBuffer2(768);

            events = new HidNativeApi.NativeHidElement[maxEvents];
            eventsByteLength = events.Length * Marshal.SizeOf(typeof(HidNativeApi.NativeHidElement));
            eventSize = Marshal.SizeOf(typeof(HidNativeApi.NativeHidElement));

            BuildElements();

            // When the capability reads failed, the arrays are empty and the counts are zero. The
            // lookup dictionaries and controller extension are then never created.
            if(!IsInputReady) return;

            if(buttonCount > 0) {
                buttonsByCode = new Dictionary<int, HidButton>();
                for(int i = 0; i < buttonCount; i++) {
                    // `Dictionary.Add` throws if a code appears twice. The catch below then
                    // disposes this object and rethrows, so `Create` returns null.
                    buttonsByCode.Add(buttons[i].code, buttons[i]);
                }
            }
            if(axisCount > 0) {
                axesByCode = new Dictionary<int, HidAxis>();
                for(int i = 0; i < axisCount; i++) {
                    axesByCode.Add(axes[i].code, axes[i]);
                }
            }
            if(hatCount > 0) {
                hatsByCode = new Dictionary<int, HidHat>();
                for(int i = 0; i < hatCount; i++) {
                    hatsByCode.Add(hats[i].code, hats[i]);
                }
            }
            if(supportsVibration) {
                rumbleState = new RumbleOutputState();
                outputEventBuffer = new NativeBuffer2(Marshal.SizeOf(typeof(HidNativeApi.NativeHidElement)));
            }

            controllerExtension = new UdevControllerExtension(this);
        } catch {
            Dispose(); // clean up
            throw; // re-throw the exception
        }
    }

    #region Performance

    /// <summary>
    /// Order matters here: base and per-button frame bookkeeping first, then new element values,
    /// then output. Several `SetVibration` calls in one frame collapse into a single send.
    /// </summary>
    public override void PollingFrame(UpdateLoopType currentPlayerUpdateLoop) {
        base.PollingFrame(currentPlayerUpdateLoop);
        for(int i = 0; i < buttonCount; i++) {
            buttons[i].PollingFrame(currentPlayerUpdateLoop);
        }

        RefreshElementValues();

        // Send any queued output
        if(vibrationChanged) {
            SendVibrationCommand();
            // The flag is cleared after the attempt whether or not `SendVibrationCommand` actually
            // wrote anything.
            vibrationChanged = false;
        }
    }

    public override void UpdateFinished() {
        for(int i = 0; i < buttonCount; i++) {
            buttons[i].UpdateFinished();
        }
    }

    #endregion

    public override bool IsAttached() {
        return deviceHandle.isOpen;
    }

    #region Vibration

    public override void SetVibration(int motorIndex, float motorLevel, bool stopPrevious) {
        // Motor 0 drives the strong magnitude and motor 1 the weak one; any other index is
        // ignored.
        if(motorIndex < 0 || motorIndex >= motorCount) return;
        if(!supportsVibration) return;
        // With `stopPrevious`, the motor that is not being set is zeroed as well.
        if(stopPrevious) {
            rumbleState.weakMagnitude = 0;
            rumbleState.strongMagnitude = 0;
        }
        // The level is clamped to 0..1 and scaled to 16 bits. For example, 0.5 gives 32767.5,
        // truncated to 32767, and 1.5 clamps to 65535.
        UInt16 motorLevelPacket = (UInt16)(MathTools.Clamp01(motorLevel) * 65535f);
        switch(motorIndex) {
            case 0:
                rumbleState.strongMagnitude = motorLevelPacket;
                break;
            case 1:
                rumbleState.weakMagnitude = motorLevelPacket;
                break;
        }

        vibrationChanged = true;
    }

    public void SetVibration(float weakMotorLevel, float strongMotorLevel) {
        if(!supportsVibration) return;
        rumbleState.strongMagnitude = (UInt16)(MathTools.Clamp01(strongMotorLevel) * 65535f);
        rumbleState.weakMagnitude = (UInt16)(MathTools.Clamp01(weakMotorLevel) * 65535f);
        vibrationChanged = true;
    }

    public override void StopVibration() {
        // Only queues zero magnitudes; the device stops on the next `PollingFrame`.
        SetVibration(0.0f, 0.0f);
    }

    private void SendVibrationCommand() {

        // A handle that fell back to read-only cannot send effects, so the queued state is
        // skipped.
        if(!deviceHandle.canWrite) return;

        // The effect is uploaded first so that the play event refers to the effect id of the
        // current state.
        UploadEffect(rumbleState);
        PlayEffect(rumbleState);
    }

    private void UploadEffect(OutputReport report) {
        if(report == null) return;

        // The report's native memory is handed to the ioctl as the effect description.
        deviceHandle.Ioctl((ulong)HidNativeApi.UploadEffectRequest(), (IntPtr)(NativeBuffer)report);
    }

    private void PlayEffect(OutputReport report) {
        // Builds one event record in `outputEventBuffer`: the type field is 21, the next 16-bit
        // field is the effect id and the one after it is 1. The whole buffer is then written to
        // the device.
        int offset = HidEventLayout.Offsets.type;
        outputEventBuffer.SetValue((UInt16)21, offset);
        offset += 2;
        outputEventBuffer.SetValue((UInt16)report.effectId, offset);
        offset += 2;
        outputEventBuffer.SetValue(1, offset);
        deviceHandle.Write(NativeBuffer2.GetPointer(outputEventBuffer), outputEventBuffer.length);
    }

    #endregion

    #region Capabilities

    private bool ReadForceFeedbackCaps(HidDeviceCaps caps) {
        if(!deviceHandle.isOpen) return false;

        // Sizes a bitmask buffer in native longs. For example, with an 8-byte long this is 1 + 50
        // / 8 = 7 longs, or 56 bytes.
        int longCount = 1 + 50 / HidReportReader.LongSize;
        int byteCount = longCount * HidReportReader.LongSize;
        NativeBuffer2 bits = new NativeBuffer2(longCount * (SystemInfo.is64Bit ? 8 : 4));

        // A failed bit query returns false, which keeps the handle read-only in the constructor.
        if(deviceHandle.Ioctl((ulong)HidNativeApi.GetBitsRequest(21, byteCount), bits.pointer) < 0) {
            return false;
        }

        caps.supportsSine = HidReportReader.TestBit(90, NativeBuffer2.GetPointer(bits));
        caps.supportsConstant = HidReportReader.TestBit(82, NativeBuffer2.GetPointer(bits));
        caps.supportsSquare = HidReportReader.TestBit(88, NativeBuffer2.GetPointer(bits));
        caps.supportsTriangle = HidReportReader.TestBit(89, NativeBuffer2.GetPointer(bits));
        caps.supportsSawUp = HidReportReader.TestBit(91, NativeBuffer2.GetPointer(bits));
        caps.supportsSawDown = HidReportReader.TestBit(92, NativeBuffer2.GetPointer(bits));
        caps.supportsRamp = HidReportReader.TestBit(87, NativeBuffer2.GetPointer(bits));
        caps.supportsSpring = HidReportReader.TestBit(83, NativeBuffer2.GetPointer(bits));
        caps.supportsFriction = HidReportReader.TestBit(84, NativeBuffer2.GetPointer(bits));
        caps.supportsDamper = HidReportReader.TestBit(85, NativeBuffer2.GetPointer(bits));
        caps.supportsInertia = HidReportReader.TestBit(86, NativeBuffer2.GetPointer(bits));
        caps.supportsCustom = HidReportReader.TestBit(93, NativeBuffer2.GetPointer(bits));
        caps.supportsGain = HidReportReader.TestBit(96, NativeBuffer2.GetPointer(bits));
        caps.supportsAutoCenter = HidReportReader.TestBit(97, NativeBuffer2.GetPointer(bits));
        caps.supportsRumble = HidReportReader.TestBit(80, NativeBuffer2.GetPointer(bits));

        long effectCount;
        // The device's maximum effect count is read into the same caps object that receives the
        // flags above.
        deviceHandle.Ioctl((ulong)HidNativeApi.GetEffectCountRequest(), out effectCount);
        caps.maxEffects = (int)effectCount;

        return true;
    }

    public override bool HasElements {
        get {
            if(buttonCount > 0) return true;
            if(axisCount > 0) return true;
            if(hatCount > 0) return true;
            return false;
        }
    }

    public override InputSource Source { get { return InputSource.Linux; } }

    /// <summary>
    /// Once any element reports input, the result is cached in `receivedInput` so later calls skip
    /// the scans.
    /// </summary>
    public override bool HasReceivedInput {
        get {
            if(receivedInput) return true;
            for(int i = 0; i < axisCount; i++) {
                if(axes[i].hasReceivedInput) {
                    receivedInput = true;
                    return true;
                }
            }
            for(int i = 0; i < buttonCount; i++) {
                if(buttons[i].hasReceivedInput) {
                    receivedInput = true;
                    return true;
                }
            }
            for(int i = 0; i < hatCount; i++) {
                if(hats[i].hasReceivedInput) {
                    receivedInput = true;
                    return true;
                }
            }
            return false;
        }
    }

    #endregion

    #region Values

    /// <summary>
    /// Out-of-range indexes return neutral values: 0 for axes, false for buttons and -1 for hats.
    /// </summary>
    public override float GetAxisValue(int index) {
        if(index < 0 || index >= axisCount) return 0f;
        return axes[index].value;
    }

    public override int GetAxisRawValue(int index) {
        if(index < 0 || index >= axisCount) return 0;
        return axes[index].rawValue;
    }

    public override bool GetButtonValue(int index) {
        if(index < 0 || index >= buttonCount) return false;
        return buttons[index].value;
    }

    public override int GetHatValue(int index) {
        if(index < 0 || index >= hatCount) return -1;
        return hats[index].value;
    }

    public override bool SupportsRumble { get { return DeviceSettingsHolder.caps.supportsRumble; } }

    /// <summary>
    /// Two motors, matching the strong and weak cases in `SetVibration`.
    /// </summary>
    public override int VibrationMotorCount {
        get {
            if(!supportsVibration) return 0;
            return 2;
        }
    }

    #endregion

    #region Polling

    /// <summary>
    /// Reads the key, absolute and relative capability masks and creates one element per set bit.
    /// The three native buffers are freed in the finally block even if an element constructor
    /// throws.
    /// </summary>
    private void BuildElements() {
        int keyLongCount = HidReportReader.LongCount(767);
        int absLongCount = HidReportReader.LongCount(63);
        int relLongCount = HidReportReader.LongCount(15);
        int keyBitsSize = keyLongCount * HidReportReader.LongSize;
        int absBitsSize = absLongCount * HidReportReader.LongSize;
        int relBitsSize = relLongCount * HidReportReader.LongSize;
        IntPtr keyBits = Marshal.AllocHGlobal(keyBitsSize);
        IntPtr absBits = Marshal.AllocHGlobal(absBitsSize);
        IntPtr relBits = Marshal.AllocHGlobal(relBitsSize);

        List<HidAxis> axisList = new List<HidAxis>();
        List<HidButton> buttonList = new List<HidButton>();
        List<HidHat> hatList = new List<HidHat>();

        // Current key state is read first so each new button starts with its present pressed
        // value.
        ReadKeyState(keyStateBuffer);

        try {
            // All three masks must be read successfully. Otherwise the lists stay empty and
            // `initialized` remains false.
            if(deviceHandle.Ioctl((ulong)HidNativeApi.GetBitsRequest(1, keyBitsSize), keyBits) >= 0
                && deviceHandle.Ioctl((ulong)HidNativeApi.GetBitsRequest(3, absBitsSize), absBits) >= 0
                && deviceHandle.Ioctl((ulong)HidNativeApi.GetBitsRequest(2, relBitsSize), relBits) >= 0) {

                // Buttons
                for(int code = 288; code <= 767; code++) {
                    if(HidReportReader.TestBit(code, keyBits)) {
                        buttonList.Add(new HidButton(code, GetKeyBit(code, keyStateBuffer)));
                    }
                }

                for(int code = 256; code < 288; code++) {
                    if(HidReportReader.TestBit(code, keyBits)) {
                        buttonList.Add(new HidButton(code, GetKeyBit(code, keyStateBuffer)));
                    }
                }

                for(int code = 0; code < 256; code++) {
                    if(HidReportReader.TestBit(code, keyBits)) {
                        buttonList.Add(new HidButton(code, GetKeyBit(code, keyStateBuffer)));
                    }
                }

                // Absolute axes, skipping the hat range
                for(int code = 0; code <= absoluteAxisMax; code++) {
                    // Jumping to 23 lets the loop increment continue at 24, so codes 16–23 never
                    // become axes. Those codes are read as hats below.
                    if(code == 16) {
                        code = 23;
                    } else if(HidReportReader.TestBit(code, absBits) && ReadAbsInfo(code, absInfo)) {
                        axisList.Add(HidAxis.FromAbsInfo(code, PollState.GetPointer(absInfo)));
                    }
                }

                // Relative axes
                for(int code = 0; code <= 15; code++) {
                    if(HidReportReader.TestBit(code, relBits)) {
                        axisList.Add(CreateRelativeAxis(code));
                    }
                }

                // Hats
                for(int code = 16; code <= 23; code += 2) {
                    if(HidReportReader.TestBit(code, absBits) || HidReportReader.TestBit(code + 1, absBits)) {
                        if(ReadAbsInfo(code, absInfo)) {
                            // The first code's report is captured before the second read, because
                            // both reads overwrite the shared `absInfo`.
                            HatReport hatReport = new HatReport(PollState.GetPointer(absInfo));
                            if(ReadAbsInfo(code + 1, absInfo)) {
                                hatList.Add(new HidHat(code, code + 1, hatReport, PollState.GetPointer(absInfo)));
                            }
                        }
                    }
                }

                // Relative codes 0 or 1 create `extraState`, which also sets `connectionStatus` to
                // 1 below.
                if(HidReportReader.TestBit(0, relBits) || HidReportReader.TestBit(1, relBits)) {
                    extraState = new ExtraInputState();
                }

                initialized = true;
            }
        } finally {
            if(keyBits != IntPtr.Zero) Marshal.FreeHGlobal(keyBits);
            if(absBits != IntPtr.Zero) Marshal.FreeHGlobal(absBits);
            if(relBits != IntPtr.Zero) Marshal.FreeHGlobal(relBits);
        }

        buttons = buttonList.ToArray();
        axes = axisList.ToArray();
        hats = hatList.ToArray();

        buttonCount = buttons.Length;
        axisCount = axes.Length;
        hatCount = hats.Length;

        connectionStatus = extraState != null ? 1 : 0;
    }

    /// <summary>
    /// Every absolute read reuses `absInfo`, so each value is consumed before the next ioctl.
    /// Relative axes are skipped here. The key state is read once for the whole loop, and each
    /// button then takes its bit from it.
    /// </summary>
    private void PollElementValues() {
        double time = ReInput.realTime;

        // Axes
        for(int i = 0; i < axisCount; i++) {
            if(axes[i].info.isAbsolute && ReadAbsInfo(axes[i].code, absInfo)) {
                absInfo.Refresh();
                axes[i].SetValue(absInfo.value, time);
            }
        }
        // Hats
        for(int i = 0; i < hatCount; i++) {
            if(ReadAbsInfo(hats[i].code, absInfo)) {
                absInfo.Refresh();
                // The first hat code feeds component 0 and `codeY` feeds component 1.
                hats[i].SetValue(absInfo.value, 0, time);
            }
            if(ReadAbsInfo(hats[i].codeY, absInfo)) {
                hats[i].SetValue(absInfo.value, 1, time);
            }
        }
        // Buttons
        ReadKeyState(keyStateBuffer);
        for(int i = 0; i < buttonCount; i++) {
            buttons[i].SetValue(GetKeyBit(buttons[i].code, keyStateBuffer), time);
        }
    }

    /// <summary>
    /// The state is refreshed even when the ioctl fails, and success is reported as a non-negative
    /// result.
    /// </summary>
    private bool ReadAbsInfo(int code, PollState state) {
        int result = deviceHandle.Ioctl((ulong)HidNativeApi.GetAbsInfoRequest(code), PollState.GetPointer(state));
        state.Refresh();
        return result >= 0;
    }

    private bool ReadKeyState(NativeBuffer2 buffer) {
        if(deviceHandle.Ioctl((ulong)HidNativeApi.GetKeyStateRequest(buffer.length), buffer.pointer) < 0) {
            return false;
        }
        return true;
    }

    private int GetKeyBit(int code, NativeBuffer2 buffer) {
        int byteIndex = code / 8;
        int bitIndex = code % 8;
        // For example, code 289 tests byte 36, bit 1.
        if((buffer[byteIndex] & 1 << bitIndex) > 0) return 1;
        return 0;
    }

    private HidAxis CreateRelativeAxis(int code) {
        // Supported SpaceMouse devices get vendor-specific ranges and a dead zone. All other
        // devices use a plain relative axis.
        if(SpaceMouseDevices.IsSupported((ushort)vendorId, (ushort)productId, null) && code >= 0 && code <= 15) {
            float deadZone = SpaceMouseDevices.GetDeadZone((ushort)vendorId, (ushort)productId, null);
            int min, max, center;
            SpaceMouseDevices.TryGetAxisRanges((ushort)vendorId, (ushort)productId, out min, out max, out center);
            return HidAxis.CreateRelativeWithCaps(code, new HidValueCaps(min, max, center, deadZone));
        }
        return HidAxis.CreateRelative(code);
    }

    #endregion

    /// <summary>
    /// Repeated calls do nothing. The handle is disposed only on the managed path, while the base
    /// is always called on the first call.
    /// </summary>
    protected override void Dispose2(bool disposing) {
        if(disposed) return;
        if(disposing && deviceHandle != null) {
            deviceHandle.Dispose();
        }
        disposed = true;
        base.Dispose2(disposing);
    }

    public override void GetHatDebugData(int hatIndex, out string debugString, out string element0DebugValue) {
        debugString = null;
        element0DebugValue = null;
        // An out-of-range index leaves both outputs null.
        if(hatIndex < 0 || hatIndex >= hatCount) return;
        hats[hatIndex].GetDebugInfo(out debugString, out element0DebugValue);
    }

    public static bool IsKnownDevice(UInt16 vendorId, UInt16 productId) {
        return SpaceMouseDevices.IsKnownDevice(vendorId, productId, null);
    }
}
