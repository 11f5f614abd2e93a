using System;

using Rewired.Utils;

namespace Rewired.InputSources.SDL2 {

    /// <summary>
    /// A joystick opened through SDL2. Its values are set from the events the SDL2 input source reads.
    /// </summary>
    internal class SDL2Joystick : IJoystickInput {

        private const int motorCount = 2; // SDL rumble: low frequency motor 0, high frequency motor 1
        private const uint rumbleDurationMs = 0xFFFF; // SDL ends a rumble after at most this long; ProcessUpdate renews it
        private const int busBluetooth = 0x05; // SDL_HARDWARE_BUS_BLUETOOTH

        private readonly IntPtrWrapper native;
        private readonly SDLDeviceInfo info;
        private readonly JoystickState state;
        private readonly ControllerKind _deviceKind;
        private readonly Guid _instanceGuid;
        private readonly bool _supportsVibration;
        private readonly ushort[] motors = new ushort[motorCount];
        private bool _isOpen;
        private bool _isConnected;
        private bool _isActive;
        private bool _hasReceivedInput;

        public SDL2Joystick(SDLJoystick joystick, SDLDeviceInfo info)
            : this(joystick, info, ControllerKind.Joystick, info.axisCount, info.buttonCount, info.hatCount,
                SDL.SDL_JoystickHasRumble((IntPtr)joystick)) {
        }

        protected SDL2Joystick(IntPtrWrapper native, SDLDeviceInfo info, ControllerKind deviceKind, int axisCount, int buttonCount, int hatCount, bool supportsVibration) {
            this.native = native;
            this.info = info;
            _deviceKind = deviceKind;
            _supportsVibration = supportsVibration;
            state = new JoystickState(axisCount, buttonCount, hatCount);
            // SDL keeps the instance id while the device stays connected, so every open of it gets the same guid
            _instanceGuid = MiscTools.CreateGuidHashSHA1(info.guid.ToString() + ":" + info.instanceId.ToString());
            _isOpen = true;
        }

        public int instanceId { get { return info.instanceId; } }
        public bool isConnected { get { return _isConnected; } }

        public Guid instanceGuid { get { return _instanceGuid; } }
        public string productName { get { return info.gameControllerName ?? info.name; } }
        public string systemName { get { return info.name; } }
        public PidVid pidVid { get { return new PidVid((ushort)productId, info.vendorId); } }
        public int productId { get { return GetGuidWord(3) == 0 && GetGuidWord(5) == 0 ? GetGuidWord(4) : 0; } }
        public int deviceId { get { return info.instanceId; } }
        public ControllerKind deviceKind { get { return _deviceKind; } }
        public int sortIndex { get { return info.deviceIndex; } }
        public int axisCount { get { return state.axes.Length; } }
        public int buttonCount { get { return state.buttons.Length; } }
        public int hatCount { get { return state.hats.Length; } }
        public bool isBluetoothDevice { get { return GetGuidWord(0) == busBluetooth; } }
        public bool supportsVibration { get { return _supportsVibration; } }
        public int localVibrationMotorCount { get { return _supportsVibration ? motorCount : 0; } }
        public Controller.Extension extension { get { return null; } } // SDL devices carry no platform extension
        public bool hasReceivedInput { get { return _hasReceivedInput; } }
        public InputSource inputSource { get { return InputSource.SDL2_Linux; } }
        public JoystickState StateSource { get { return state; } }

        // SDL's GUID as little-endian 16-bit words: bus type in word 0; vendor and product ids in words 2 and 4
        // when words 3 and 5 are zero
        private int GetGuidWord(int index) {
            byte[] bytes = info.guid.ToByteArray();
            return bytes[index * 2] | (bytes[index * 2 + 1] << 8);
        }

        #region SDL2InputSource

        public void AddDeviceConnectedListener() {
            _isConnected = true;
        }

        // The device is gone or replaced: release this open of it
        public void RemoveDeviceConnectedListener() {
            _isConnected = false;
            Close();
        }

        public void SetElementValue(JoystickElementType type, byte index, short value, double time) {
            switch (type) {
                case JoystickElementType.Axis:
                    if (index >= state.axes.Length) return;
                    state.axes[index] = Math.Max(value / 32767f, -1f);
                    break;
                case JoystickElementType.Button:
                    if (index >= state.buttons.Length) return;
                    state.buttons[index] = value != 0;
                    if (value != 0) state.buttonsPressedThisFrame[index] = true;
                    break;
                case JoystickElementType.Hat:
                    if (index >= state.hats.Length) return;
                    state.hats[index] = (byte)value;
                    break;
                default:
                    return;
            }
            _hasReceivedInput = true;
        }

        protected virtual void CloseNative(IntPtr ptr) {
            SDL.SDL_JoystickClose(ptr);
        }

        protected virtual int Rumble(IntPtr ptr, ushort lowFrequency, ushort highFrequency, uint durationMs) {
            return SDL.SDL_JoystickRumble(ptr, lowFrequency, highFrequency, durationMs);
        }

        private void Close() {
            if (!_isOpen) return;
            _isOpen = false;
            CloseNative((IntPtr)native); // SDL stops a rumble when the last open is closed
        }

        private void SendRumble() {
            if (!_isOpen) return;
            Rumble((IntPtr)native, motors[0], motors[1], rumbleDurationMs);
        }

        #endregion

        #region IJoystickBase

        public void ProcessUpdate(UpdateLoopType updateLoop) {
            if (motors[0] != 0 || motors[1] != 0) SendRumble(); // renew the rumble before SDL ends it
        }

        // Clears only what is kept for one frame: SDL sends values when they change
        public void ResetState() {
            Array.Clear(state.buttonsPressedThisFrame, 0, state.buttonsPressedThisFrame.Length);
        }

        public void InitializeState() {
            _isActive = true;
        }

        public void DeactivateState() {
            StopVibration();
            _isActive = false;
        }

        public bool IsStateActive() {
            return _isActive && _isConnected;
        }

        // Takes over the values of another open of the same device
        public bool CopyStateFrom(IJoystickBase other) {
            SDL2Joystick source = other as SDL2Joystick;
            if (source == null || source == this || source.instanceId != instanceId) return false;
            Array.Copy(source.state.axes, state.axes, Math.Min(source.state.axes.Length, state.axes.Length));
            Array.Copy(source.state.buttons, state.buttons, Math.Min(source.state.buttons.Length, state.buttons.Length));
            Array.Copy(source.state.hats, state.hats, Math.Min(source.state.hats.Length, state.hats.Length));
            _hasReceivedInput |= source._hasReceivedInput;
            return true;
        }

        // Sets a vibration motor's level (0 to 1)
        public void SetVibration(int motorIndex, float value, bool force) {
            if (!_supportsVibration || motorIndex < 0 || motorIndex >= motorCount) return;
            ushort level = (ushort)(Math.Min(Math.Max(value, 0f), 1f) * ushort.MaxValue);
            if (level == motors[motorIndex] && !force) return;
            motors[motorIndex] = level;
            SendRumble();
        }

        // Stops the vibration motors
        public void StopVibration() {
            motors[0] = 0;
            motors[1] = 0;
            SendRumble();
        }

        #endregion

        #region IJoystickInput

        public float GetAxisValue(int axisIndex) {
            if (axisIndex < 0 || axisIndex >= state.axes.Length) return 0f;
            return state.axes[axisIndex];
        }

        // The SDL_HAT_* bits of the hat
        public int GetHatState(int hatIndex) {
            if (hatIndex < 0 || hatIndex >= state.hats.Length) return 0;
            return state.hats[hatIndex];
        }

        public bool IsButtonPressed(int buttonIndex) {
            if (buttonIndex < 0 || buttonIndex >= state.buttons.Length) return false;
            return state.buttons[buttonIndex] || state.buttonsPressedThisFrame[buttonIndex];
        }

        // The hat's direction in hundredths of a degree clockwise from up, -1 when centred
        public int GetHatValue(int hatIndex) {
            switch (GetHatState(hatIndex)) {
                case 0x01: return 0; // SDL_HAT_UP
                case 0x03: return 4500; // SDL_HAT_RIGHTUP
                case 0x02: return 9000; // SDL_HAT_RIGHT
                case 0x06: return 13500; // SDL_HAT_RIGHTDOWN
                case 0x04: return 18000; // SDL_HAT_DOWN
                case 0x0C: return 22500; // SDL_HAT_LEFTDOWN
                case 0x08: return 27000; // SDL_HAT_LEFT
                case 0x09: return 31500; // SDL_HAT_LEFTUP
                default: return -1; // SDL_HAT_CENTERED
            }
        }

        public UnityEngine.Vector2 GetStickPosition(int stickIndex) {
            return new UnityEngine.Vector2(GetAxisValue(stickIndex * 2), GetAxisValue(stickIndex * 2 + 1));
        }

        #endregion

        public void Dispose() {
            _isConnected = false;
            Close();
        }
    }
}
