internal partial class JoystickInputManager : Rewired.PlatformInputManager {
    private class JoystickDevice : 
            Rewired.Interfaces.IInputManagerJoystick, 
            Rewired.Interfaces.IInputManagerJoystickPublic
    {
        //================================================
        // Variables
        //================================================

        //==============================
        //SECTION WITH INTERFACE PROPERTIES
        //==============================

        // IInputManagerJoystick
        private int rewiredIdValue;
        /// <summary>
        /// Holds -1 from the constructor until AssignJoystickIds sets it, either from
        /// newJoystickIdProvider or from a matched earlier device or registry record.
        /// </summary>
        [Rewired.CustomObfuscation(rename = false)]
        public int rewiredId {
            get { return rewiredIdValue; }
            set { rewiredIdValue = value; }
        }

        // IInputManagerJoystick
        private int inputManagerIdValue;
        /// <summary>
        /// Manager-local id; when freshly assigned it is the lowest free non-negative number among
        /// current devices. -1 means not yet assigned. UpdateControllerData finds a device by this
        /// value.
        /// </summary>
        [Rewired.CustomObfuscation(rename = false)]
        public int inputManagerId {
            get { return inputManagerIdValue; }
            set { inputManagerIdValue = value; }
        }

        public System.Guid controllerTypeGuid; // Rewired hardware-defined GUID
        public string controllerName; // Hardware-defined name
        public JoystickBase joystick;
        public DeviceKind deviceKind;
        public string instanceName;
        public string productName;

        // IInputManagerJoystick
        [Rewired.CustomObfuscation(rename = false)]
        public string name {
            // Falls back to productName only when the loaded map's name is exactly "Unknown
            // Controller"; any other name, including one replaced by the cleaned system name in
            // LoadHardwareMap, is returned as is.
            get { return controllerName == "Unknown Controller" ? productName : controllerName; }
        }

        // IInputManagerJoystick
        [Rewired.CustomObfuscation(rename = false)]
        public System.Nullable<System.Int64> systemId {
            get {
                // An unassigned id (-1) reports no system id instead of a negative one;
                // inputManagerId 3 yields 3.
                if (inputManagerIdValue < 0) return null;
                return inputManagerIdValue;
            }
        }

        // IInputManagerJoystick
        [Rewired.CustomObfuscation(rename = false)]
        public int unityId {
            // A constant, unrelated to the other ids kept here.
            get { return 0; }
        }

        // IInputManagerJoystick
        [Rewired.CustomObfuscation(rename = false)]
        public System.Guid instanceGuid {
            get { return deviceInstanceGuid; }
        }

        // IInputManagerJoystick
        [Rewired.CustomObfuscation(rename = false)]
        public System.Guid persistentGuid {
            // Same value as instanceGuid, so it follows deviceInstanceGuid.
            get { return instanceGuid; }
        }

        // IInputManagerJoystick
        private Rewired.Controller.Extension extensionValue;
        /// <summary>
        /// Set from the HID joystick in ScanJoysticks and passed on as controllerExtension when a
        /// BridgedController is built.
        /// </summary>
        [Rewired.CustomObfuscation(rename = false)]
        public Rewired.Controller.Extension @extension {
            get { return extensionValue; }
            set { extensionValue = value; }
        }

        /// <summary>
        /// The arguments reach the HID joystick in swapped order, motor index first. The cast
        /// throws if joystick holds anything other than a HidJoystick.
        /// </summary>
        [Rewired.CustomObfuscation(rename = false)]
        public void SetVibration(float amount, int motorIndex) {
            ((HidJoystick)joystick).SetVibration(motorIndex, amount, false);
        }

        [Rewired.CustomObfuscation(rename = false)]
        public void StopVibration() {
            ((HidJoystick)joystick).StopVibration();
        }

        public int productId;
        public int productVersion;
        public string systemDeviceName;

        public System.Guid deviceInstanceGuid; // Instance-Specific hardware GUID. Changes per instance.

        public Rewired.PidVid pidVid;

        /// <summary>
        /// Computed with SHA-1 in InitializeHardware and used for the weaker identity match in
        /// CompareIdentity and for the registry's ByHardwareHash lookups. Devices with the same
        /// system device name and product GUID share it.
        /// </summary>
        public System.Guid hardwareHashGuid; // Hash of the system device name and the product GUID

        /// <summary>
        /// Taken from the HID joystick; AssignJoystickIds sorts by it before matching, so it
        /// decides which device claims ids first.
        /// </summary>
        public int sortIndex;

        /// <summary>
        /// Starts as the hardware axis count in InitializeHardware and is then replaced by the
        /// hardware map's count; FillData and UpdateAxis check against it.
        /// </summary>
        public int axisCount; // Signature axis count

        public int buttonCount; // Signature button count

        public int hardwareAxisCount; // Hardware-defined signature axis count

        public int hardwareButtonCount; // Hardware-defined signature button count

        public int hardwareHatCount; // Hardware-defined signature hat count

        public bool isBluetooth;

        public bool supportsVibration;

        public int localVibrationMotorCount; // Hardware-defined builtin vibration motor count

        //------------- Variables for hardware interface

        private float[] axisValues;

        /// <summary>
        /// Both value arrays are sized from axisCount and buttonCount at the end of
        /// InitializeHardware, and FillData and CopyFrom read them.
        /// </summary>
        private bool[] buttonValues;

        /// <summary>
        /// Map returned by getHardwareJoystickMap for this device's hardware info; its
        /// isUnknownController flag turns on forced four-way hat handling.
        /// </summary>
        private Rewired.HardwareJoystickMap_InputManager hardwareMap;

        private System.Func<Rewired.BridgedControllerHWInfo, Rewired.HardwareJoystickMap_InputManager> getHardwareJoystickMap;

        /// <summary>
        /// True when the map's controller type GUID equals Guid.Empty; only then does
        /// GetUnknownControllerHats return hats.
        /// </summary>
        private bool isUnknownController;

        /// <summary>
        /// One-way latch: once Update sets it, it stays true. CopyFrom copies it, and FillData
        /// pushes it into the data updater.
        /// </summary>
        private bool hasReceivedInput;

        //================================================
        // Constructors
        //================================================

        public JoystickDevice(System.Func<Rewired.BridgedControllerHWInfo, Rewired.HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager) {
            // Ids start at -1 so AssignJoystickIds can tell unassigned devices from ones already
            // matched.
            getHardwareJoystickMap = getHardwareJoystickMap_InputManager;
            inputManagerId = -1;
            rewiredId = -1;
        }

        //================================================
        // Public Methods
        //================================================

        public void InitializeHardware() {
            // The hash uses systemDeviceName and pidVid, so both must be set before this call, as
            // ScanJoysticks does.
            hardwareHashGuid = Rewired.Utils.MiscTools.CreateGuidHashSHA1(systemDeviceName + pidVid.ToProductGuid());
            // Provisional counts with eight button slots per hat, so 12 buttons and 1 hat give 20.
            // LoadHardwareMap overwrites both with the map's counts when it finds a map.
            buttonCount = hardwareButtonCount + hardwareHatCount * 8;
            axisCount = hardwareAxisCount;
            LoadHardwareMap();
            // The type GUID and display name come from the map just loaded, not from the device.
            controllerTypeGuid = hardwareMap.hardwareMapIdentifier.guid;
            controllerName = hardwareMap.controllerName;
            isUnknownController = controllerTypeGuid == System.Guid.Empty;
            // The arrays are allocated only after the map has set the final counts, so they match
            // what FillData and UpdateAxis check against.
            axisValues = new float[axisCount];
            buttonValues = new bool[buttonCount];
            // Reads the joystick once so values are current before the device is handed out;
            // ScanJoysticks acquires the HID joystick before this call.
            Update();
        }

        /// <summary>
        /// Carries the ids, the input latch and the last element values over from an earlier
        /// device. Arrays are copied only as far as the shorter one reaches: 6 axes here and 4
        /// there copy 4. Hardware fields stay this device's own, and a null argument changes
        /// nothing.
        /// </summary>
        public void CopyFrom(JoystickInputManager.JoystickDevice other) {
            if (other == null) return;
            inputManagerIdValue = other.inputManagerIdValue;
            rewiredIdValue = other.rewiredIdValue;
            for (int i = 0; i < Rewired.Utils.MathTools.Min(axisValues.Length, other.axisValues.Length); i++) {
                axisValues[i] = other.axisValues[i];
            }
            for (int i = 0; i < Rewired.Utils.MathTools.Min(buttonValues.Length, other.buttonValues.Length); i++) {
                buttonValues[i] = other.buttonValues[i];
            }

            hasReceivedInput = other.hasReceivedInput;
        }

        /// <summary>
        /// The element-reading routines run first. hasReceivedInput then latches true the first
        /// time the joystick's cRkQHnAjIReSEUVemhkGxmKKdHuG is true, and nothing here clears it.
        /// </summary>
        [Rewired.CustomObfuscation(rename = false)]
        public void Update() {
            //Update axis values
            UpdateAxes();
            // Update button values
            UpdateButtons();

            if (!hasReceivedInput) {
                if (joystick.cRkQHnAjIReSEUVemhkGxmKKdHuG) {
                    hasReceivedInput = true;
                }
            }
        }

        [Rewired.CustomObfuscation(rename = false)]
        public void FillData(Rewired.ControllerDataUpdater dataUpdater) {
            // The updater must have the same element counts as this device's map; a mismatch
            // throws instead of copying a partial set.
            if (axisCount != dataUpdater.axisCount) throw new System.Exception("This controller signature does not match the data object!");
            if (buttonCount != dataUpdater.buttonCount) throw new System.Exception("This controller signature does not match the data object!");

            // Fill axis values
            for (int i = 0; i < axisCount; i++) {
                dataUpdater.axisValues[i] = axisValues[i];
            }

            // Fill button values
            for (int i = 0; i < buttonCount; i++) {
                dataUpdater.buttonValues[i] = buttonValues[i];
            }

            // Only raises the updater's flag and never clears it, so a flag set elsewhere
            // survives.
            if (hasReceivedInput && dataUpdater.hasReceivedInput == false) dataUpdater.hasReceivedInput = true;
        }

        /// <summary>
        /// Scores how surely another device is this one. It returns 2 for the same rewiredId, or
        /// for equal axis, button and hat counts plus the same instance GUID. It returns 1 for
        /// equal counts and the same hardware hash, and 0 otherwise.
        /// </summary>
        public int CompareIdentity(JoystickInputManager.JoystickDevice other) {
            // Checked before the counts, so an id match wins even when the element counts differ.
            if (other.rewiredIdValue == rewiredIdValue) return 2;
            if (hardwareAxisCount != other.hardwareAxisCount) return 0;
            if (hardwareButtonCount != other.hardwareButtonCount) return 0;
            if (hardwareHatCount != other.hardwareHatCount) return 0;
            if (other.deviceInstanceGuid == deviceInstanceGuid) return 2;
            if (other.hardwareHashGuid == hardwareHashGuid) return 1;
            return 0;
        }

        //================================================
        // Private Methods
        //================================================

        private Rewired.BridgedControllerHWInfo ToHardwareInfo() {
            // The static type BridgedControllerHWInfo selects the FillHardwareInfo overload that
            // fills only the shared hardware fields.
            Rewired.BridgedControllerHWInfo info = new Rewired.BridgedControllerHWInfo();
            FillHardwareInfo(info);
            return info;
        }

        /// <summary>
        /// Builds the payload for the connected event; the BridgedController overload of
        /// FillHardwareInfo also adds the map, map-based counts and source joystick.
        /// </summary>
        [Rewired.CustomObfuscation(rename = false)]
        public Rewired.BridgedController ToBridgedController() {
            Rewired.BridgedController controller = new Rewired.BridgedController();
            FillHardwareInfo(controller);
            return controller;
        }

        [Rewired.CustomObfuscation(rename = false)]
        public Rewired.ControllerDisconnectedEventArgs ToControllerDisconnectedEventArgs() {
            return new Rewired.ControllerDisconnectedEventArgs(rewiredIdValue);
        }

        private void UpdateAxis(Rewired.Data.Mapping.HardwareJoystickMap.Platform_Linux_Base.Axis element, int index) {
            // A map element index at or past axisCount throws instead of writing outside
            // axisValues.
            if (index >= axisCount) throw new System.Exception("Number of axes in hardware map does not match number of axes found in controller!");

            axisValues[index] = ReadAxis(element);
        }

        private void UpdateButton(Rewired.Data.Mapping.HardwareJoystickMap.Platform_Linux_Base.Button element, int index) {
            // Same guard for buttons, against buttonCount.
            if (index >= buttonCount) throw new System.Exception("Number of buttons in hardware map does not match number of buttons found in controller!");

            buttonValues[index] = ReadButton(element);
        }

        //------------- 

        private float ReadAxis(Rewired.Data.Mapping.HardwareJoystickMap.Platform_Linux_Base.Axis element) {

            // Maps one element to an axis value. Sources outside the device's counts, or at or
            // beyond the fixed limits of 56 axes, 256 buttons and 4 hats, read as 0.
            if (element.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Axis) {

                int axisIndex = element.sourceAxis;
                if (axisIndex < 0 || axisIndex >= hardwareAxisCount) return 0.0f;
                if (axisIndex < 56) return joystick.GetAxisValue(axisIndex);

            } else if (element.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Button) {

                int buttonIndex = element.sourceButton;
                if (buttonIndex < 0 || buttonIndex >= hardwareButtonCount) return 0.0f;
                // A pressed button reads as full deflection: -1 when buttonAxisContribution is
                // Negative, 1 otherwise, and 0 when released.
                if (buttonIndex < 256) return joystick.GetButtonValue(buttonIndex) ? (element.buttonAxisContribution == Rewired.Pole.Negative ? -1.0f : 1.0f) : 0.0f;

            } else if (element.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Hat) {

                int hatIndex = element.sourceHat;

                if (hatIndex < 0 || hatIndex >= hardwareHatCount) return 0.0f;
                if (hatIndex < 4) {

                    int hatValue = joystick.GetHatValue(hatIndex);
                    // A negative hat reading gives 0, as in GetHatAxisValue.
                    if (hatValue < 0) return 0.0f;

                    float value;

                    if (element.sourceHatDirection == Rewired.Data.Mapping.AxisDirection.Positive) {
                        value = GetHatAxisValue(hatValue, Rewired.Data.Mapping.AxisDirection.Positive);
                    } else {
                        value = GetHatAxisValue(hatValue, Rewired.Data.Mapping.AxisDirection.Negative);
                    }

                    // A Positive range drops negative readings, and any range other than Full or
                    // Positive drops positive ones. Inversion applies after this clipping, so -1
                    // with range Positive returns 0 even when invert is set.
                    if (element.sourceHatRange == Rewired.AxisRange.Positive) {
                        if (value < 0f) return 0f;
                    } else if (element.sourceHatRange != Rewired.AxisRange.Full) {
                        if (value > 0f) return 0f;
                    }

                    if (element.invert) value *= -1f;
                    return value;
                }
            }

            return 0.0f;
        }

        /// <summary>
        /// For button sources, the ignore list and the multi-button rule are checked before the
        /// single source button is read.
        /// </summary>
        private bool ReadButton(Rewired.Data.Mapping.HardwareJoystickMap.Platform_Linux_Base.Button element) {

            if (element.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Button) {
                // Holding any listed button suppresses this element, whatever the source button
                // shows.
                if (element.ignoreIfButtonsActive) {
                    for (int i = 0; i < element.ignoreIfButtonsActiveButtons.Length; i++) {
                        if (joystick.GetButtonValue(element.ignoreIfButtonsActiveButtons[i])) return false;
                    }
                }

                // Every listed button must be held, and sourceButton is not read in this case. An
                // empty list gives false, because anyRequired stays false.
                if (element.requireMultipleButtons) {
                    bool anyRequired = false;
                    for (int i = 0; i < element.requiredButtons.Length; i++) {
                        if (!joystick.GetButtonValue(element.requiredButtons[i])) return false;
                        anyRequired = true;
                    }
                    return anyRequired;
                }

                {
                    int buttonIndex = element.sourceButton;
                    if (buttonIndex < 0 || buttonIndex >= hardwareButtonCount) return false;
                    if (buttonIndex < 256) return joystick.GetButtonValue(buttonIndex);
                }
            } else if (element.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Axis) {

                int axisIndex = element.sourceAxis;
                if (axisIndex < 0 || axisIndex >= hardwareAxisCount) return false;
                if (axisIndex < 56) {

                    float axisValue = joystick.GetAxisValue(axisIndex);
                    // An axis counts as pressed only past its dead zone on the configured side.
                    // With dead zone 0.2 and pole Positive, 0.5 is pressed, but 0.1 and -0.5 are
                    // not.
                    if (Rewired.Utils.MathTools.Abs(axisValue) <= element.axisDeadZone) return false;
                    if (element.sourceAxisPole == Rewired.Pole.Positive) {
                        if (axisValue < 0f) return false;
                    } else {
                        if (axisValue > 0f) return false;
                    }

                    return true;
                }
            } else if (element.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Hat) {

                int hatIndex = element.sourceHat;
                if (hatIndex < 0 || hatIndex >= hardwareHatCount) return false;
                if (hatIndex < 4) {

                    int hatValue = joystick.GetHatValue(hatIndex);

                    // Directions are numbered clockwise from Up as 0 to 7, and
                    // IsHatDirectionPressed multiplies that number by 4500 to get the target
                    // angle. HatDirection values not listed fall through to false.
                    switch (element.sourceHatDirection) {
                        case Rewired.Data.Mapping.HatDirection.Up: return IsHatDirectionPressed(hatValue, 0, element.sourceHatType);
                        case Rewired.Data.Mapping.HatDirection.UpRight: return IsHatDirectionPressed(hatValue, 1, element.sourceHatType);
                        case Rewired.Data.Mapping.HatDirection.Right: return IsHatDirectionPressed(hatValue, 2, element.sourceHatType);
                        case Rewired.Data.Mapping.HatDirection.DownRight: return IsHatDirectionPressed(hatValue, 3, element.sourceHatType);
                        case Rewired.Data.Mapping.HatDirection.Down: return IsHatDirectionPressed(hatValue, 4, element.sourceHatType);
                        case Rewired.Data.Mapping.HatDirection.DownLeft: return IsHatDirectionPressed(hatValue, 5, element.sourceHatType);
                        case Rewired.Data.Mapping.HatDirection.Left: return IsHatDirectionPressed(hatValue, 6, element.sourceHatType);
                        case Rewired.Data.Mapping.HatDirection.UpLeft: return IsHatDirectionPressed(hatValue, 7, element.sourceHatType);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Negative hat readings never count as pressed. For unknown maps,
        /// HandleForced4WayHatsOnUnknownControllers may change hatType or reject the direction
        /// first.
        /// </summary>
        private bool IsHatDirectionPressed(int hatValue, int direction, Rewired.Data.Mapping.HatType hatType) {

            if (hatValue < 0) return false;

            // Unknown controllers may need their hats treated as four-way hats
            if (hardwareMap.isUnknownController) {
                if (!Rewired.Utils.InputTools.HandleForced4WayHatsOnUnknownControllers(direction, ref hatType)) return false;
            }

            int degreesPerDirection = 4500;
            int directionAngle = degreesPerDirection * direction;

            // An eight-way hat counts as pressed only at the exact angle, so direction 1 needs
            // exactly 4500.
            if (hatType == Rewired.Data.Mapping.HatType.EightWay) {
                if (hatValue != directionAngle) return false;
                return true;
            }

            // Other hat types accept any angle strictly within 9000 of the target, so each
            // direction also covers its two diagonal neighbours. Right (9000) accepts 4500, 9000
            // and 13500, but not 0 or 18000.
            int maxOffset = degreesPerDirection * 2; // maximum degrees off-angle
            // For Up only, readings above 27000 are shifted down by 36000, so UpLeft at 31500
            // becomes -4500 and falls inside Up's window.
            if (direction == 0 && hatValue > 27000) hatValue -= 36000; // wrap around the up position
            if (hatValue >= directionAngle + maxOffset) return false;
            if (hatValue <= directionAngle - maxOffset) return false;
            return true;
        }

        /// <summary>
        /// Turns a hat angle into -1, 0 or 1 on one axis; a negative reading gives 0.
        /// </summary>
        private float GetHatAxisValue(int hatValue, Rewired.Data.Mapping.AxisDirection direction) {
            if (hatValue < 0) return 0.0f;

            // The Negative direction gives 1 for angles below 9000 or above 27000, -1 strictly
            // between them, and 0 at exactly 9000 or 27000. So 4500 gives 1 and 18000 gives -1.
            if (direction == Rewired.Data.Mapping.AxisDirection.Negative) {
                if (hatValue > 27000) return 1f;
                if (hatValue < 9000) return 1f;
                if (hatValue > 9000 && hatValue < 27000) return -1f;
                return 0f;
            } else {
                // The Positive direction gives 1 strictly between 0 and 18000, -1 above 18000, and
                // 0 at exactly 0 or 18000. So 13500 gives 1 and 27000 gives -1.
                if (hatValue > 0 && hatValue < 18000) return 1f;
                if (hatValue > 18000) return -1f;
            }

            return 0f;
        }

        private Rewired.ControlDeviceType ToControlDeviceType(DeviceKind kind) {
            // The default DeviceKind value maps to Joystick, and kinds not listed map to Custom.
            if (kind == DeviceKind.yCgsQItntMamvCqWvHlVITifCakI) return Rewired.ControlDeviceType.Standard;
            else if (kind == default(DeviceKind)) return Rewired.ControlDeviceType.Joystick;
            else if (kind == DeviceKind.cCqlxCAfBkCCkizDRAQyIlRsLbKt) return Rewired.ControlDeviceType.Drum;
            else if (kind == DeviceKind.TQxFcuTDOcVKdzjxSDcJDsLenumR) return Rewired.ControlDeviceType.Gamepad;
            else return Rewired.ControlDeviceType.Custom;
        }

        /// <summary>
        /// Asks the manager's delegate for a map built from this device's hardware info. With no
        /// map, it logs an error and leaves the provisional counts in place.
        /// </summary>
        private void LoadHardwareMap() {
            hardwareMap = getHardwareJoystickMap(ToHardwareInfo());
            if (hardwareMap == null) {
                Rewired.Logger.LogError("Default hardware map not found!");
                return;
            }
            // When the map asks for the system name, runs of whitespace collapse to one space and
            // the ends are trimmed, so "  Pad \t  One " becomes "Pad One". A name that ends up
            // empty leaves the map's name unchanged. The new name is written into the map object
            // itself.
            if (hardwareMap.useSystemName && !string.IsNullOrEmpty(systemDeviceName)) {
                string cleanedName = System.Text.RegularExpressions.Regex.Replace(systemDeviceName, "\\s+", " ");
                cleanedName = cleanedName.Trim();
                if (!string.IsNullOrEmpty(cleanedName)) hardwareMap.controllerName = cleanedName;
            }

            // From here on, axisCount and buttonCount follow the map, not the raw hardware counts.
            axisCount = hardwareMap.axisCount;
            buttonCount = hardwareMap.buttonCount;
        }

        /// <summary>
        /// Joins platform, input source, product name, product id and product GUID with no
        /// separators, then passes the result through FormatHardwareIdentifierString.
        /// </summary>
        private string GetHardwareIdentifier() {
            return
                Rewired.Utils.InputTools.FormatHardwareIdentifierString(
                    string.Format("{0}{1}{2}{3}{4}",
                        Rewired.ReInput.currentPlatform.ToString(),
                        joystick.pMljYJCGeQSOaIIpbEPBnEcZidV.ToString(),
                        productName,
                        productId,
                        pidVid.ToProductGuid()
                    )
                );
        }

        /// <summary>
        /// Fills the fields shared by both payloads from this device's hardware description;
        /// hw_bluetoothDeviceName also takes systemDeviceName.
        /// </summary>
        private void FillHardwareInfo(Rewired.BridgedControllerHWInfo info) {
            info.inputManagerSource = Rewired.InputSource.HID;
            info.inputSource = joystick.pMljYJCGeQSOaIIpbEPBnEcZidV;

            info.deviceType = ToControlDeviceType(deviceKind);
            info.hardwareIdentifier = GetHardwareIdentifier();
            info.hardwareAxisCount = hardwareAxisCount;
            info.hardwareButtonCount = hardwareButtonCount;
            info.hardwareHatCount = hardwareHatCount;

            info.hw_systemDeviceName = systemDeviceName;
            info.hw_productName = productName;
            info.hw_deviceGuid = deviceInstanceGuid;
            info.hw_productId = productId;
            info.hw_pidVid = pidVid;
            info.hw_isBluetoothDevice = isBluetooth;
            info.hw_bluetoothDeviceName = systemDeviceName;
            info.hw_supportsVibration = supportsVibration;
            info.hw_localVibrationMotorCount = localVibrationMotorCount;
        }

        private void FillHardwareInfo(Rewired.BridgedController controller) {
            // The cast selects the other overload; without it, this call would resolve to this
            // same method and recurse.
            FillHardwareInfo((Rewired.BridgedControllerHWInfo)controller);

            // Additional Inputmanager-specific properties
            controller.sourceJoystick = (Rewired.Interfaces.IInputManagerJoystick)this;

            controller.productName = productName;
            // These are the map-based counts, unlike the hardware counts set in the shared fields.
            controller.axisCount = axisCount;
            controller.buttonCount = buttonCount;
            controller.gameHardwareMap = hardwareMap.ToGameHardwareControllerMap();
            controller.instanceName = this.instanceName;
            controller.controllerExtension = @extension;

            // Null for devices with a known map, so only unknown controllers carry hat
            // definitions.
            controller.unknownControllerHats = GetUnknownControllerHats();
            controller.controllerTypeGuid = this.controllerTypeGuid;
        }

        private Rewired.UnknownControllerHat[] GetUnknownControllerHats() {
            if (!isUnknownController) return null;

            Rewired.UnknownControllerHat[] hats = new Rewired.UnknownControllerHat[2];
            for (int i = 0; i < 2; i++) {
                // Each hat takes eight consecutive buttons starting at 128, so hat 0 uses 128 to
                // 135 and hat 1 uses 136 to 143.
                int firstButton = 128 + i * 8;
                hats[i] = new Rewired.UnknownControllerHat(
                    new Rewired.UnknownControllerHat.HatButtons(
                        new int[8] {
                            firstButton, firstButton + 1, firstButton + 2, firstButton + 3, firstButton + 4, firstButton + 5, firstButton + 6, firstButton + 7
                        }
                    )
                );
            }

            return hats;
        }

        /// <summary>
        /// Orders ascending by inputManagerId; AssignJoystickIds uses it for its final sort, so the
        /// joysticks list ends in inputManagerId order.
        /// </summary>
        public static int CompareByRewiredId(JoystickInputManager.JoystickDevice first, JoystickInputManager.JoystickDevice second) {
            if (first.inputManagerIdValue < second.inputManagerIdValue) return -1;
            if (first.inputManagerIdValue > second.inputManagerIdValue) return 1;
            return 0;
        }

        /// <summary>
        /// Orders ascending by sortIndex. List.Sort is not stable, so devices with equal indexes
        /// may end up in any order.
        /// </summary>
        public static int CompareBySortIndex(JoystickInputManager.JoystickDevice first, JoystickInputManager.JoystickDevice second) {
            if (first.sortIndex < second.sortIndex) return -1;
            if (first.sortIndex > second.sortIndex) return 1;
            return 0;
        }
    }
}
