internal sealed partial class HidJoystick : ControllerBase {

    /// <summary>
    /// Cap on report items fetched per read. ReadEvents keeps reading until a read returns less
    /// than one whole item, so this bounds only the batch size, not how many events a frame
    /// handles.
    /// </summary>
    private const int MaxReportItems = 32;
    /// <summary>
    /// A count must exceed this for its lookup dictionary to be built.
    /// </summary>
    private const int MinElementCount = 0;
    /// <summary>
    /// Highest code scanned by the absolute-axis loop in ParseCapabilities. Codes 16 to 23 inside
    /// that range go to hats instead.
    /// </summary>
    private const int LastAbsoluteAxisCode = 46;

    private readonly DeviceFile _deviceFile;

    /// <summary>
    /// Maps from event code to element. They are built in the constructor only when parsing
    /// succeeded and the matching count is above zero, so ReadEvents must null-check them.
    /// </summary>
    private System.Collections.Generic.Dictionary<int, HidAxisElement> _axesByCode;
    private System.Collections.Generic.Dictionary<int, HidButtonElement> _buttonsByCode;
    private System.Collections.Generic.Dictionary<int, HidHatElement> _hatsByCode;
    /// <summary>
    /// Latches once any element reports a change. Nothing shown resets it.
    /// </summary>
    private bool _hasReceivedInputCached;
    /// <summary>
    /// Set by the SetVibration overloads and consumed once per UpdateDevice, so several changes in
    /// one frame lead to a single upload and play.
    /// </summary>
    private bool _rumbleDirty;
    /// <summary>
    /// One reader shared by every axis and hat query, so each ReadAbsInfo call overwrites what the
    /// previous one read.
    /// </summary>
    private AbsInfoReader _absInfo;
    /// <summary>
    /// Snapshot of the key state bitmap, one bit per key code. 768 bytes cover the codes 0 to 767
    /// that ParseCapabilities scans.
    /// </summary>
    private MirroredBuffer _keyStateBuffer;
    /// <summary>
    /// Pinned during ReadEvents and filled directly by each device read.
    /// </summary>
    private HidNativeInterop.HidReportItem[] _reportItems;
    private int _reportItemsSize;
    private int _reportItemSize;
    private MirroredBuffer _outputBuffer;
    /// <summary>
    /// Holds both motor magnitudes. It is created only when the device is ready and supports
    /// vibration.
    /// </summary>
    private RumbleEffect _rumbleState;

    /// <summary>
    /// True only after all three capability queries succeeded and at least one button, axis or hat
    /// was found. When it is false, the constructor stops before building the lookups.
    /// </summary>
    public bool IsReady {
        get {
            return _isParsed && (HasElements);
        }
    }
    private bool _isParsed;

    public override int ButtonCount {
        get { return _buttonCount; }
    }
    private int _buttonCount;

    public override int AxisCount {
        get { return _axisCount; }
    }
    private int _axisCount;

    public override int HatCount {
        get { return _hatCount; }
    }
    private int _hatCount;

    public int TouchpadCount {
        get { return _touchpadCount; }
    }
    private int _touchpadCount;

    public HidAxisElement[] Axes {
        get { return _axes; }
    }
    private HidAxisElement[] _axes;

    public HidButtonElement[] Buttons {
        get { return _buttons; }
    }
    private HidButtonElement[] _buttons;

    public HidHatElement[] Hats {
        get { return _hats; }
    }
    private HidHatElement[] _hats;

    public HidTouchpadState Touchpad {
        get { return _touchpad; }
    }
    private HidTouchpadState _touchpad;

    public override InputDeviceType DeviceType {
        get { return InputDeviceType.Joystick; }
    }

    // Constructor

    public static HidJoystick Create(DeviceInfo deviceInfo) {
        // Any failure in the constructor, including a failed open, is logged as a warning and
        // turned into a null return, so callers must check for null.
        try {
            return new HidJoystick(deviceInfo);
        } catch(System.Exception ex) {
            Rewired.Logger.LogWarning(ex.Message, true);
            return null;
        }
    }

    /// <summary>
    /// Opens read-only first because QueryForceFeedback needs an open handle. Only when feedback
    /// support is reported does it try read-write, and it falls back to read-only so input still
    /// works without write access.
    /// </summary>
    private HidJoystick(DeviceInfo deviceInfo) : base(deviceInfo) {
        try {
            // Open the HID device.
            _deviceFile = new DeviceFile();
            if(!_deviceFile.Open(deviceInfo.DevNode, DeviceFile.AccessMode.Read, DeviceFile.BlockingMode.NonBlockingRequired)) {
                throw new System.Exception("Failed to open HID device. The device will not function: " + deviceInfo.SystemName);
            }
            // Besides the result, this fills the feedback flags in deviceInfo.Extras, which
            // SupportsVibration reads later.
            if(QueryForceFeedback(deviceInfo.Extras)) {
                // Supports Force Feedback
                if(!_deviceFile.Open(deviceInfo.DevNode, DeviceFile.AccessMode.ReadWrite, DeviceFile.BlockingMode.NonBlockingRequired)) {
                    // Failed to open HID device with Force Feedback capability. Try Read-only
                    if(!_deviceFile.Open(deviceInfo.DevNode, DeviceFile.AccessMode.Read, DeviceFile.BlockingMode.NonBlockingRequired)) {
                        throw new System.Exception("Failed to open HID device. The device will not function: " + deviceInfo.SystemName);
                    }
                }
            }

            // These must exist before ParseCapabilities, which reads key states into
            // _keyStateBuffer and axis ranges through _absInfo.
            _absInfo = new AbsInfoReader();
            _keyStateBuffer = new MirroredBuffer(768);
            _reportItems = new HidNativeInterop.HidReportItem[MaxReportItems];
            // The total byte size is passed to each read. The single-item size turns the bytes
            // read back into an item count.
            _reportItemsSize = _reportItems.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(HidNativeInterop.HidReportItem));
            _reportItemSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(HidNativeInterop.HidReportItem));

            // Read the device capabilities
            ParseCapabilities();

            // A device whose capability query failed, or which has no elements, gets no lookups,
            // output buffer or extension, but is still constructed and returned.
            if(!IsReady) return;

            // Create lookup dictionaries
            if(_buttonCount > MinElementCount) {
                _buttonsByCode = new System.Collections.Generic.Dictionary<int, HidButtonElement>();
                // Dictionary.Add throws on a duplicate code, and the catch below then disposes and
                // rethrows.
                for(int i = 0; i < _buttonCount; i++) _buttonsByCode.Add(_buttons[i].Code, _buttons[i]);
            }
            if(_axisCount > MinElementCount) {
                _axesByCode = new System.Collections.Generic.Dictionary<int, HidAxisElement>();
                for(int i = 0; i < _axisCount; i++) _axesByCode.Add(_axes[i].Code, _axes[i]);
            }
            if(_hatCount > MinElementCount) {
                _hatsByCode = new System.Collections.Generic.Dictionary<int, HidHatElement>();
                for(int i = 0; i < _hatCount; i++) _hatsByCode.Add(_hats[i].Code, _hats[i]);
            }

            if(SupportsVibration) {
                _rumbleState = new RumbleEffect();
                // Holds exactly one report item, which PlayEffect fills with the play command.
                _outputBuffer = new MirroredBuffer(System.Runtime.InteropServices.Marshal.SizeOf(typeof(HidNativeInterop.HidReportItem)));
            }

            extension = new Rewired.Platforms.Linux.Udev.UdevControllerExtension(this);

        } catch {
            // Clean up resources that may have been created in the event of an exception
            Dispose();
            throw;
        }
    }
   
    /// <summary>
    /// Per frame: the base update runs first, then each button's per-frame update before new events
    /// arrive, then the event queue is drained, and finally any pending rumble change is sent once.
    /// </summary>
    public override void UpdateDevice(Rewired.UpdateLoopType updateLoop) {
        base.UpdateDevice(updateLoop);
        for(int i = 0; i < _buttonCount; i++) {
            _buttons[i].Update(updateLoop);
        }
        ReadEvents();

        // Set the effects if they have been updated
        if(_rumbleDirty) {
            ApplyRumble(); // Output force feedback effects
            _rumbleDirty = false;
        }
    }

    /// <summary>
    /// Must run after the frame's input has been consumed, since it clears the press flags set
    /// while handling that frame's events.
    /// </summary>
    public override void UpdateFinished() {
        for(int i = 0; i < _buttonCount; i++) {
            _buttons[i].ClearFrameFlag(); // clear this frame's press flag
        }
    }

    public override bool IsDeviceActive() {
        return _deviceFile.IsOpen; // device is still attached
    }
    
    /// <summary>
    /// Index 0 drives the strong motor and index 1 the weak one. Out-of-range indices and devices
    /// without rumble are ignored. With stopOthers both magnitudes are zeroed first, so only the
    /// motor named by index keeps a nonzero value.
    /// </summary>
    public override void SetVibration(int index, float value, bool stopOthers) {
        if(index < 0 || index >= VibrationMotorCount) return;
        if(!SupportsVibration) return;

        if(stopOthers) {
            _rumbleState.WeakMagnitude = 0;
            _rumbleState.StrongMagnitude = 0;
        }

        // Scale 0 - 1 to 0 - 65535 and clamp
        ushort magnitude = (ushort)(Rewired.Utils.MathTools.Clamp01(value) * ushort.MaxValue);
        // The value is clamped to 0..1, then scaled and truncated. For example, 0.5 gives 32767
        // and -1 gives 0.
        switch(index) {
            case 0: _rumbleState.StrongMagnitude = magnitude; break; // low freq motor
            case 1: _rumbleState.WeakMagnitude = magnitude; break; // high freq motor
        }

        _rumbleDirty = true;
    }
    
    /// <summary>
    /// Sets both motors at once. Nothing is sent here; UpdateDevice applies the change on its next
    /// call.
    /// </summary>
    public void SetVibration(float weakMotor, float strongMotor) {
        if(!SupportsVibration) return;
        _rumbleState.StrongMagnitude = (ushort)(Rewired.Utils.MathTools.Clamp01(strongMotor) * ushort.MaxValue);
        _rumbleState.WeakMagnitude = (ushort)(Rewired.Utils.MathTools.Clamp01(weakMotor) * ushort.MaxValue);
        _rumbleDirty = true;
    }
    
    /// <summary>
    /// Zeroes both motors. Like any other change, it reaches the device at the next UpdateDevice.
    /// </summary>
    public override void StopVibration() {
        SetVibration(0.0f, 0.0f);
    }

    // Private methods

    private void ApplyRumble() {
        if(!_deviceFile.CanWrite) return; // can't write to device
        // Upload comes before play, so the play command uses the effect as just updated.
        UploadEffect(_rumbleState);
        PlayEffect(_rumbleState);
    }

    private void UploadEffect(ForceFeedbackEffect effect) {
        if(effect == null) return;
        _deviceFile.IoctlBuffer(HidNativeInterop.GetUploadEffectRequest(), (nint)effect);
    }

    /// <summary>
    /// Writes the effect type, then the effect id, then a repeat count of 1 into _outputBuffer,
    /// starting at the layout's type offset, and sends the whole buffer to the device.
    /// </summary>
    private void PlayEffect(ForceFeedbackEffect effect) {
        // Build the report
        int offset = InputEventLayout.EventLayout.TypeOffset; // start at the event type
        _outputBuffer.WriteUInt16(21, offset); offset += 2; // event type (force feedback)
        _outputBuffer.WriteUInt16((ushort)effect.EffectId, offset); offset += 2; // effect id
        _outputBuffer.WriteInt32(1, offset); // times to repeat

        // Send the report
        _deviceFile.WriteBytes(MirroredBuffer.GetPointer(_outputBuffer), _outputBuffer.Length);
    }

    // Construction methods

    private bool QueryForceFeedback(DeviceExtras extras) {
        // Called from the constructor right after the read-only open. Returning false leaves every
        // flag in extras untouched.
        if(!_deviceFile.IsOpen) return false; // device is not open

        // Get FF features
        int blockCount = 1 + 50 / NativeBitSet.PointerSize;
        // The buffer is sized in whole pointer-size blocks. With an 8-byte pointer, for example, 1
        // + 50 / 8 = 7 blocks, or 56 bytes, which holds the bits up to 97 tested below.
        int size = blockCount * NativeBitSet.PointerSize;
        MirroredBuffer buffer = new MirroredBuffer(size); // allocate pointer size for each block
        if(_deviceFile.IoctlBuffer(HidNativeInterop.GetBitsRequest(21, size), buffer.Pointer) < 0) return false; // io error

        // Supported effects
        extras.SupportsSine = NativeBitSet.IsBitSet(90, MirroredBuffer.GetPointer(buffer));
        extras.SupportsConstant = NativeBitSet.IsBitSet(82, MirroredBuffer.GetPointer(buffer));
        extras.SupportsSquare = NativeBitSet.IsBitSet(88, MirroredBuffer.GetPointer(buffer));
        extras.SupportsTriangle = NativeBitSet.IsBitSet(89, MirroredBuffer.GetPointer(buffer));
        extras.SupportsSawUp = NativeBitSet.IsBitSet(91, MirroredBuffer.GetPointer(buffer));
        extras.SupportsSawDown = NativeBitSet.IsBitSet(92, MirroredBuffer.GetPointer(buffer));
        extras.SupportsRamp = NativeBitSet.IsBitSet(87, MirroredBuffer.GetPointer(buffer));
        extras.SupportsSpring = NativeBitSet.IsBitSet(83, MirroredBuffer.GetPointer(buffer));
        extras.SupportsFriction = NativeBitSet.IsBitSet(84, MirroredBuffer.GetPointer(buffer));
        extras.SupportsDamper = NativeBitSet.IsBitSet(85, MirroredBuffer.GetPointer(buffer));
        extras.SupportsInertia = NativeBitSet.IsBitSet(86, MirroredBuffer.GetPointer(buffer));
        extras.SupportsCustom = NativeBitSet.IsBitSet(93, MirroredBuffer.GetPointer(buffer));
        extras.SupportsGain = NativeBitSet.IsBitSet(96, MirroredBuffer.GetPointer(buffer));
        extras.SupportsAutocenter = NativeBitSet.IsBitSet(97, MirroredBuffer.GetPointer(buffer));
        // Of these flags, only SupportsRumble is used in this class; it alone enables vibration.
        extras.SupportsRumble = NativeBitSet.IsBitSet(80, MirroredBuffer.GetPointer(buffer));

        // Number of simultaneous effects
        long effectCount;
        _deviceFile.IoctlOut(HidNativeInterop.GetEffectCountRequest(), out effectCount);
        extras.MaxEffects = (int)effectCount;
        
        return true;
    }

    public override bool HasElements {
        get {
            return _buttonCount > 0 || _axisCount > 0 || _hatCount > 0;
        }
    }

    public override Rewired.InputSource SourceKind { // Rewired InputSource type
        get { return (Rewired.InputSource)7; }
    }

    /// <summary>
    /// Scans axes, then buttons, then hats, and stops at the first change. Once true, the result is
    /// cached so later calls skip the scan.
    /// </summary>
    public override bool HasReceivedInput {
        get {
            if(_hasReceivedInputCached) return true;
            for(int i = 0; i < _axisCount; i++) {
                if(_axes[i].HasChanged) {
                    _hasReceivedInputCached = true;
                    return true;
                }
            }
            for(int i = 0; i < _buttonCount; i++) {
                if(_buttons[i].HasChanged) {
                    _hasReceivedInputCached = true;
                    return true;
                }
            }
            for(int i = 0; i < _hatCount; i++) {
                if(_hats[i].HasChanged) {
                    _hasReceivedInputCached = true;
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Out-of-range indices return neutral values instead of throwing: 0 for axes here, false for
    /// buttons and -1 for hats.
    /// </summary>
    public override float GetAxisState(int index) {
        if(index < 0 || index >= _axisCount) return 0.0f;
        return _axes[index].Value;
    }

    public override int GetAxisRawValue(int index) {
        if(index < 0 || index >= _axisCount) return 0;
        return _axes[index].RawValue;
    }

    public override bool IsButtonDown(int index) {
        if(index < 0 || index >= _buttonCount) return false;
        return _buttons[index].IsPressed;
    }

    public override int GetHatValue(int index) {
        if(index < 0 || index >= _hatCount) return -1;
        return _hats[index].Angle;
    }

    public override bool SupportsVibration {
        get { return GetDeviceInfo().Extras.SupportsRumble; }
    }
    
    public override int VibrationMotorCount {
        // Two motors whenever rumble is supported, matching the two indices SetVibration accepts.
        get { return !SupportsVibration ? 0 : 2; }
    }

    // Control Methods

    private void ParseCapabilities() {
        // Highest key code scanned. Each bitmap query below is sized from its code limit in whole
        // pointer-size blocks.
        int maxKeyCode = 767;
        int keyBlocks = NativeBitSet.GetBlockCount(maxKeyCode);
        int absBlocks = NativeBitSet.GetBlockCount(63);
        int relBlocks = NativeBitSet.GetBlockCount(15);

        int keySize = keyBlocks * NativeBitSet.PointerSize;
        int absSize = absBlocks * NativeBitSet.PointerSize;
        int relSize = relBlocks * NativeBitSet.PointerSize;

        // Freed in the finally block whether or not the queries succeed.
        nint keyBits = System.Runtime.InteropServices.Marshal.AllocHGlobal(keySize);
        nint absBits = System.Runtime.InteropServices.Marshal.AllocHGlobal(absSize);
        nint relBits = System.Runtime.InteropServices.Marshal.AllocHGlobal(relSize);

        System.Collections.Generic.List<HidAxisElement> axes = new System.Collections.Generic.List<HidAxisElement>();
        System.Collections.Generic.List<HidButtonElement> buttons = new System.Collections.Generic.List<HidButtonElement>();
        System.Collections.Generic.List<HidHatElement> hats = new System.Collections.Generic.List<HidHatElement>();
        
        // Read the current key states
        ReadKeyStates(_keyStateBuffer);

        // The key snapshot taken just before this gives each button its initial state, so a button
        // held at connect starts pressed.
        try {
            // Get the supported key, absolute axis and relative axis bits
            if(_deviceFile.IoctlBuffer(HidNativeInterop.GetBitsRequest(1, keySize), keyBits) >= 0 &&
               _deviceFile.IoctlBuffer(HidNativeInterop.GetBitsRequest(3, absSize), absBits) >= 0 &&
               _deviceFile.IoctlBuffer(HidNativeInterop.GetBitsRequest(2, relSize), relBits) >= 0) {

                // Buttons are stored in scan order: codes 288 to 767 first, then 256 to 287, then
                // 0 to 255. The lowest button indices therefore belong to codes from 288 up.
                for(int code = 288; code <= maxKeyCode; code++) {
                    if(NativeBitSet.IsBitSet(code, keyBits)) {
                        buttons.Add(new HidButtonElement(code, GetBit(code, _keyStateBuffer)));
                    }
                }
                for(int code = 256; code < 288; code++) {
                    if(NativeBitSet.IsBitSet(code, keyBits)) {
                        buttons.Add(new HidButtonElement(code, GetBit(code, _keyStateBuffer)));
                    }
                }
                for(int code = 0; code < 256; code++) {
                    if(NativeBitSet.IsBitSet(code, keyBits)) {
                        buttons.Add(new HidButtonElement(code, GetBit(code, _keyStateBuffer)));
                    }
                }
                // Reaching code 16 jumps to 23, and the loop increment then moves to 24, so codes
                // 16 to 23 never become axes. An axis is kept only if its bit is set and its info
                // query succeeds.
                for(int code = 0; code <= LastAbsoluteAxisCode; code++) {
                    if(code == 16) {
                        code = 23; // skip the hat axes, they are handled below
                    } else if(NativeBitSet.IsBitSet(code, absBits) && ReadAbsInfo(code, _absInfo)) {
                        axes.Add(HidAxisElement.FromAbsInfo(code, AbsInfoReader.GetPointer(_absInfo)));
                    }
                }
                // Relative axes follow all absolute ones in the axis array, so an axis index
                // depends on both scans.
                for(int code = 0; code <= 15; code++) {
                    if(NativeBitSet.IsBitSet(code, relBits)) {
                        axes.Add(CreateRelativeAxisElement(code));
                    }
                }
                // Codes pair as 16/17, 18/19, 20/21 and 22/23. A hat is added when either bit of
                // the pair is set and both info queries succeed. It is keyed by the pair's first
                // code.
                for(int code = 16; code <= 23; code += 2) {
                    if(NativeBitSet.IsBitSet(code, absBits) || NativeBitSet.IsBitSet(code + 1, absBits)) {
                        if(ReadAbsInfo(code, _absInfo)) {
                            // The first axis's info is copied out here because the next
                            // ReadAbsInfo overwrites the shared reader.
                            AxisData firstInfo = new AxisData(AbsInfoReader.GetPointer(_absInfo));
                            if(ReadAbsInfo(code + 1, _absInfo)) {
                                hats.Add(new HidHatElement(code, code + 1, firstInfo, AbsInfoReader.GetPointer(_absInfo)));
                            }
                        }
                    }
                }
                // A touchpad state is created whenever relative code 0 or 1 is reported,
                // independently of the relative axes added above.
                if(NativeBitSet.IsBitSet(0, relBits) || NativeBitSet.IsBitSet(1, relBits)) {
                    _touchpad = new HidTouchpadState();
                }
                
                // Set only when all three bitmap queries succeed. Otherwise the lists stay empty
                // and every count ends at zero.
                _isParsed = true;
            }
        } finally {
            // Free the buffers
            if(keyBits != System.IntPtr.Zero) System.Runtime.InteropServices.Marshal.FreeHGlobal(keyBits);
            if(absBits != System.IntPtr.Zero) System.Runtime.InteropServices.Marshal.FreeHGlobal(absBits);
            if(relBits != System.IntPtr.Zero) System.Runtime.InteropServices.Marshal.FreeHGlobal(relBits);
        }

        // Convert lists to arrays
        _buttons = buttons.ToArray();
        _axes = axes.ToArray();
        _hats = hats.ToArray();

        _buttonCount = _buttons.Length;
        _axisCount = _axes.Length;
        _hatCount = _hats.Length;
        _touchpadCount = _touchpad != null ? 1 : 0;
    }

    /// <summary>
    /// Rebuilds the whole state after events were dropped. Axes with absolute calibration and both
    /// axes of each hat are re-read, other axes are skipped, and every button is set from a fresh
    /// key snapshot.
    /// </summary>
    private void PollAllStates() {
        // One timestamp is shared by every update from this pass.
        double time = Rewired.ReInput.realTime;
        for(int i = 0; i < _axisCount; i++) {
            if(_axes[i].Calibration.IsAbsolute) {
                if(ReadAbsInfo(_axes[i].Code, _absInfo)) {
                    _absInfo.Refresh();
                    _axes[i].SetState(_absInfo.Value, time);
                }
            }
        }
        for(int i = 0; i < _hatCount; i++) {
            if(ReadAbsInfo(_hats[i].Code, _absInfo)) {
                _absInfo.Refresh();
                _hats[i].SetAxisValue(_absInfo.Value, 0, time);
            }
            if(ReadAbsInfo(_hats[i].SecondCode, _absInfo)) {
                _hats[i].SetAxisValue(_absInfo.Value, 1, time);
            }
        }
        ReadKeyStates(_keyStateBuffer);
        for(int i = 0; i < _buttonCount; i++) {
            _buttons[i].SetValue(GetBit(_buttons[i].Code, _keyStateBuffer), time);
        }
    }

    /// <summary>
    /// Drains the device queue in batches of up to MaxReportItems. Each item is dispatched by type
    /// to the element found by its code, and codes without an element are ignored.
    /// </summary>
    private unsafe void ReadEvents() {
        double time = Rewired.ReInput.realTime;
        fixed(HidNativeInterop.HidReportItem* items = _reportItems) {
            int bytesRead;
            do {
                bytesRead = _deviceFile.ReadBytes((System.IntPtr)items, _reportItemsSize);
                // A negative result yields no items and ends the loop. ENODEV also closes the
                // file, so IsDeviceActive then reports false.
                if(bytesRead < 0 && System.Runtime.InteropServices.Marshal.GetLastWin32Error() == ErrnoCodes.ENODEV) _deviceFile.Close(); // the device was removed
                // The item count is bytes read divided by item size; three items' worth of bytes
                // gives 3, and any trailing partial item is ignored.
                for(int i = 0; i < bytesRead / _reportItemSize; i++) {
                    int code = items[i].Code;
                    int value = items[i].Value;
                    switch(items[i].Type) {
                        case 0: // EV_SYN
                            if(code == 3) PollAllStates(); // SYN_DROPPED: events were lost, read the whole state again
                            break;
                        case 1: // EV_KEY
                            if(_buttonsByCode != null && _buttonsByCode.ContainsKey(code)) _buttonsByCode[code].SetValue(value, time);
                            break;
                        case 2: // EV_REL
                            if(_axesByCode != null && _axesByCode.ContainsKey(code)) {
                                // Axes flagged UsesConfig take the value as a position. Others
                                // accumulate each value as a delta.
                                if(_axesByCode[code].UsesConfig) _axesByCode[code].SetState(value, time);
                                else _axesByCode[code].AddValue(value, time);
                            }
                            break;
                        case 3: // EV_ABS
                            if(code >= 16 && code <= 23) { // hat axes: the hat is keyed by its X code
                                // (code - 16) & 1 picks the axis within the pair, and subtracting
                                // it gives the hat's key. For example, code 19 sets axis 1 of the
                                // hat keyed 18.
                                if(_hatsByCode != null && _hatsByCode.ContainsKey(code - ((code - 16) & 1))) _hatsByCode[code - ((code - 16) & 1)].SetAxisValue(value, (code - 16) & 1, time);
                            } else if(_axesByCode != null && _axesByCode.ContainsKey(code)) {
                                _axesByCode[code].SetState(value, time);
                            }
                            break;
                    }
                }
            } while(bytesRead >= _reportItemSize);
        }
    }

    private bool ReadAbsInfo(int code, AbsInfoReader reader) {
        // The reader is refreshed even when the query fails, so callers must check the returned
        // flag before using its fields.
        int result = _deviceFile.IoctlBuffer(HidNativeInterop.GetAbsInfoRequest(code), AbsInfoReader.GetPointer(reader));
        reader.Refresh();
        return result >= 0;
    }

    private bool ReadKeyStates(MirroredBuffer buffer) {
        // Fills the buffer's whole length with the key bitmap and returns false on an error. The
        // callers shown ignore this result.
        if(_deviceFile.IoctlBuffer(HidNativeInterop.GetKeyStateRequest(buffer.Length), buffer.Pointer) < 0) return false; // io error
        return true;
    }

    private int GetBit(int code, MirroredBuffer buffer) {
        // Bit 0 of each byte holds the lowest code in that byte. For example, code 289 reads byte
        // 36, bit 1, and the method returns 1 if it is set, else 0.
        int byteIndex = code / 8;
        int bitIndex = code % 8;
        return ((buffer[byteIndex] & (1 << bitIndex)) > 0) ? 1 : 0;
    }

    private HidAxisElement CreateRelativeAxisElement(int code) {
        // Devices recognized by SpaceMouseDevices get explicit ranges, a zero point and a timeout.
        // Any other device gets an element built from the code alone.
        if(SpaceMouseDevices.IsSupported((ushort)VendorId, (ushort)ProductId, null) && code >= 0 && code <= 15) {
            float timeout = SpaceMouseDevices.GetTimeout((ushort)VendorId, (ushort)ProductId, null);
            int min, max, zero;
            SpaceMouseDevices.TryGetAxisRanges((ushort)VendorId, (ushort)ProductId, out min, out max, out zero);
            return HidAxisElement.FromValueCaps(code, new HidValueCaps(min, max, zero, timeout));
        }
        return HidAxisElement.FromCode(code);
    }

    // Dispose

    protected override void DisposeCore(bool disposing) {
        // Repeated calls do nothing. The device file is disposed only on the disposing path, while
        // the base call runs on both paths.
        if(_disposed) return;
        if(disposing) {
            if(_deviceFile != null) _deviceFile.Dispose();
        }
        this._disposed = true;
        base.DisposeCore(disposing);
    }
    private bool _disposed;

    public override void GetElementNames(int index, out string firstName, out string secondName) {
        firstName = null;
        secondName = null;
        // Only hats provide names; an index outside the hat range leaves both names null.
        if(index < 0 || index >= _hatCount) return;
        _hats[index].FormatValues(out firstName, out secondName);
    }

    public static bool IsSupportedDevice(ushort vendorId, ushort productId) {
        // Decided from vendor and product id alone, so it can be checked before any device is
        // opened.
        return SpaceMouseDevices.IsKnownDevice(vendorId, productId, null);
    }
}
