/*
 * Wraps SDL2 as an input source. The constructor starts SDL, registers stored game controller
 * mappings if controller support is on, opens the attached devices and allocates a native event
 * buffer; any failure there disposes the object and rethrows. Afterwards each UpdateDevices call
 * drains SDL's event queue, sending element changes to the matching SDL2Joystick or
 * SDL2GameController and adding or dropping devices on connect and disconnect events. Devices live
 * in two dictionaries keyed by SDL instance ID, so a device index from an add event is turned into
 * an instance ID by opening the device first. Public entry points check the initialized flag,
 * which turns true only after SDL_Init succeeds and false again on Dispose.
 */
using Rewired.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;

using Rewired.Utils;
using Rewired.Config;
using Rewired.Utils.Classes.Data;
using Rewired.Platforms;

namespace Rewired.InputSources.SDL2 {

    /// <summary>
    /// An input source for SDL2.
    /// </summary>
    [CustomObfuscation(rename=false)]
    [CustomClassObfuscation(renamePrivateMembers = true, renamePubIntMembers = false)]
    internal class SDL2InputSource : IInputSource, IDisposable {

        #region Consts

        // Arbitrary limit but we shouldn't see more than this many controllers
        private const int MAX_JOYSTICKS = 32;
        // A mapping line starts with the 32 hex digits of its GUID
        private const int GUID_STRING_LENGTH = 32;

        #endregion

        // Flags to enable device enumeration/polling
        private bool supportsJoystick;
        private bool supportsController;
        private bool autoProcessControllerData;
        private bool useXInputForXboxControllersOnWindows;

        /// <summary>
        /// Set only after SDL_Init succeeds and cleared by Dispose; public methods and most helpers
        /// return early, or return null or 0, while it is false.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Both dictionaries are keyed by SDL instance ID, not device index; element-change events
        /// carry the instance ID, which is how SetJoystickElementValue and
        /// SetGameControllerElementValue find their target.
        /// </summary>
        private ADictionary<int, SDL2Joystick> _joysticks = null;
        private ADictionary<int, SDL2GameController> _controllers = null;

        /// <summary>
        /// Reused for every polled event; as a field its sub-structs can be passed by ref to the
        /// handlers.
        /// </summary>
        private SDL.SDL_Event _event;
        /// <summary>
        /// Native memory that SDL_PollEvent writes into; it is created last in the constructor, so
        /// it can still be null when Dispose runs after a failed start.
        /// </summary>
        private NativeBuffer eventBuffer;

        /// <summary>
        /// Guards Dispose so SDL_Quit and device disposal run at most once.
        /// </summary>
        private bool _disposed;

        #region Constructors

        public SDL2InputSource(
            Rewired.Config.UpdateLoopSetting updateLoop, 
            bool enableJoystickSupport, 
            bool enableControllerSupport, 
            bool autoProcessControllerData, 
            bool useXInputForXboxControllersOnWindows
        ) {
            supportsJoystick = enableJoystickSupport;
            supportsController = enableControllerSupport;
            this.autoProcessControllerData = autoProcessControllerData;
            this.useXInputForXboxControllersOnWindows = useXInputForXboxControllersOnWindows;

            // The dictionaries are created before any SDL call, so Dispose, reached from the catch
            // below, can walk them without a null reference even if SDL_Init fails.
            _joysticks = new ADictionary<int, SDL2Joystick>();
            _controllers = new ADictionary<int, SDL2GameController>();

            // Init SDL2 subsystems
            uint flags;
            // The subsystem set is fixed once here; only the editor running on Windows gets the
            // smaller set.
            if (UnityTools.isEditor && UnityTools.editorPlatform == EditorPlatform.Windows) {
                flags = 0x6200; // joystick | game controller | events
            } else {
                flags = 0x7200; // joystick | haptic | game controller | events
            }

            try {
                SDL.SetPlatform(UnityTools.effectivePlatform);
                // SDL_Init returns a negative value on failure; that is turned into an exception
                // so the catch below tears down whatever was set up.
                if (SDL.SDL_Init(flags) < 0) {
                    throw new Exception("Failed initialize SDL2!");
                }
                _initialized = true;

                // Init sources
                if (enableControllerSupport) {
                    // Mappings are registered before RefreshDevices, so gamepads attached at start
                    // can already be recognized by SDL_IsGameController when the devices are
                    // enumerated.
                    LoadControllerMappings();
                }
                RefreshDevices();

                eventBuffer = new NativeBuffer(56); // size of SDL_Event
            } catch {
                // On any failure the flag is cleared before Dispose, which calls SDL_Quit and
                // disposes any devices already opened; the original exception is then rethrown to
                // the caller.
                _initialized = false;
                Dispose();
                throw;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// The public event forwards to a private backing event; handlers are raised after every
        /// device add or remove event, even when the add found nothing to open.
        /// </summary>
        public event System.Action DeviceChangedEvent {
            add {
                _DeviceChangedEvent += value;
            }
            remove {
                _DeviceChangedEvent -= value;
            }
        }
        private event System.Action _DeviceChangedEvent;

        #endregion

        public bool initialized {
            get {
                return _initialized;
            }
        }
        /// <summary>
        /// Both throw NotSupportedException on every call; in this class devices are discovered
        /// through SDL's add and remove events in ProcessEvents instead.
        /// </summary>
        public void SystemDeviceConnected() { throw new NotSupportedException(); }
        public void SystemDeviceDisconnected() { throw new NotSupportedException(); }

        /// <summary>
        /// Per-frame hooks that do nothing beyond the initialized check; the real work happens in
        /// UpdateDevices.
        /// </summary>
        public void Update() {
            if (!_initialized) return;
            // empty
        }
        /// <summary>
        /// Drains SDL's event queue once per call, whatever update loop is passed in.
        /// </summary>
        public void UpdateDevices(UpdateLoopType updateLoop) {
            if (!_initialized) return;
            ProcessEvents();
        }
        public void UpdateFinished() {
            if (!_initialized) return;
            // empty
        }

        /// <summary>
        /// Builds a fresh list of connected devices, joysticks first and then game controllers,
        /// each group only when its support flag is set. Because the list is a
        /// List&lt;IJoystickInput&gt;, the as-cast gives null for any T other than IJoystickInput;
        /// it also returns null before initialization.
        /// </summary>
        public IList<T> GetJoysticks<T>() where T : class {
            if (!_initialized) return null;
            var result = new List<IJoystickInput>();
            if (supportsJoystick) {
                foreach (var kvp in _joysticks) {
                    if (kvp.Value.isConnected) result.Add(kvp.Value);
                }
            }
            if (supportsController) {
                foreach (var kvp in _controllers) {
                    var c = kvp.Value;
                    if (c.isConnected) result.Add(c);
                }
            }
            return result as IList<T>;
        }

        /// <summary>
        /// Gets the number of joysticks attached. Always returns 0 if the input source has not been initialized.
        /// </summary>
        /// <returns></returns>
        private int GetJoystickCount() {
            if (!_initialized) return 0;
            // Example: if SDL reports 40 devices, only indices 0 to 31 are used, matching the
            // range checks in AddJoystick, AddGameController and CreateDeviceInfo.
            return Math.Min(SDL.SDL_NumJoysticks(), MAX_JOYSTICKS);
        }

        private int GetNonGameControllerJoystickCount() {
            if (!_initialized) return 0;
            int joystickCount = GetJoystickCount();
            int count = 0;
            for (int i = 0; i < joystickCount; i++) {
                if (SDL.SDL_IsGameController(i)) continue; //    continue since it also reports gamepads as joysticks
                count++;
            }
            return count;
        }

        /// <summary>
        /// Opens the device by index and wraps the handle; if the device info can't be built, the
        /// handle is closed before null is returned.
        /// </summary>
        private SDL2Joystick CreateJoystick(int deviceIndex) {
            var jsPtr = SDL.SDL_JoystickOpen(deviceIndex);
            if (jsPtr == IntPtr.Zero) return null;
            var jsNative = new SDLJoystick(jsPtr);

            var result = CreateDeviceInfo(deviceIndex, jsNative);
            if (result == null) {
                SDL.SDL_JoystickClose(jsPtr); // failed to create device; clean up
                return null;
            }
            return new SDL2Joystick(jsNative, result);
        }

        /// <summary>
        /// Opens the device as an SDL game controller and builds its info through the controller's
        /// underlying joystick. The handle is closed again when SDL does not report the index as a
        /// game controller, and the mapping name is filled in last.
        /// </summary>
        private SDL2GameController CreateGameController(int deviceIndex) {
            var gamepadPtr = SDL.SDL_GameControllerOpen(deviceIndex);
            if (gamepadPtr == IntPtr.Zero) return null;
            var gamepadNative = new SDLGameController(gamepadPtr);
            var result = CreateGameControllerInfo(deviceIndex, gamepadNative);
            if (result == null) return null;
            if (!result.isGameController) {
                SDL.SDL_GameControllerClose(gamepadPtr);
                return null;
            }
            result.gameControllerName = SDL.SDL_GameControllerName((IntPtr)gamepadNative);
            return new SDL2GameController(gamepadNative, result);
        }

        /// <summary>
        /// Returns null when uninitialized, when the index is outside 0 to 31, or when the handle
        /// is invalid. Instance ID, name, vendor and element counts are read from the open handle,
        /// while the game-controller flag and GUID are read by device index.
        /// </summary>
        private SDLDeviceInfo CreateDeviceInfo(int deviceIndex, SDLJoystick joystickNative) {
            if (!_initialized) return null;
            if ((deviceIndex < 0) || (deviceIndex >= MAX_JOYSTICKS)) return null;
            if (joystickNative == null || !joystickNative.IsValid) return null;
            IntPtr ptr = (IntPtr)joystickNative;
            return new SDLDeviceInfo {
                deviceIndex = deviceIndex,
                instanceId = SDL.SDL_JoystickInstanceID(ptr),
                isGameController = SDL.SDL_IsGameController(deviceIndex),
                name = SDL.SDL_JoystickName(ptr),
                vendorId = SDL.SDL_JoystickGetVendor(ptr),
                guid = SDL.SDL_JoystickGetDeviceGUID(deviceIndex),
                axisCount = SDL.SDL_JoystickNumAxes(ptr),
                buttonCount = SDL.SDL_JoystickNumButtons(ptr),
                hatCount = SDL.SDL_JoystickNumHats(ptr),
                ballCount = SDL.SDL_JoystickNumBalls(ptr),
            };
        }

        private SDLDeviceInfo CreateGameControllerInfo(int deviceIndex, SDLGameController gamepadNative) {
            if (gamepadNative == null || !gamepadNative.IsValid) return null;
            // The joystick handle is taken from the open controller rather than from a second
            // SDL_JoystickOpen, so the info describes that same device.
            var jsNative = new SDLJoystick(SDL.SDL_GameControllerGetJoystick((IntPtr)gamepadNative));
            if (!jsNative.IsValid) return null;
            return CreateDeviceInfo(deviceIndex, jsNative);
        }

        /// <summary>
        /// Offers every device index to both adders. With controller support on, AddJoystick
        /// refuses indices SDL treats as game controllers and AddGameController refuses the rest,
        /// so each device lands in at most one dictionary. The count is re-read on each loop test.
        /// </summary>
        private void RefreshDevices() {
            for (int i = 0; i < GetJoystickCount(); i++) {
                if (supportsJoystick) AddJoystick(i);
                if (supportsController) AddGameController(i);
            }
        }
        /// <summary>
        /// For each kind whose support flag is set, every device stops listening and is disposed,
        /// and then the dictionary is emptied.
        /// </summary>
        private void DisposeDevices() {
            if (supportsController) { // controllers only
                foreach (var kvp in _controllers) {
                    var device = kvp.Value;
                    device.RemoveDeviceConnectedListener();
                    device.Dispose();
                }
                _controllers.Clear();
            }
            if (supportsJoystick) {
                foreach (var kvp in _joysticks) {
                    var device = kvp.Value;
                    device.RemoveDeviceConnectedListener();
                    device.Dispose();
                }
                _joysticks.Clear();
            }
        }

        private bool AddJoystick(int deviceIndex) {
            if (deviceIndex < 0 || deviceIndex >= MAX_JOYSTICKS) return false; // Out of range
            // With controller support on, gamepads are left to AddGameController; with it off,
            // they are accepted here as plain joysticks.
            if (supportsController && SDL.SDL_IsGameController(deviceIndex)) return false; //  continue since it also reports gamepads as joysticks
            var source = CreateJoystick(deviceIndex);
            if (source == null) {
                return false;
            }
            // The key is SDL's instance ID, not the device index passed in; removal and element
            // events carry this same ID.
            int joystickId = source.instanceId;
            // Check if the id has already appeared once before to prevent duplicate keys exception.
            // SDL joystick ids will not change for joysticks until they are disconnected a second time.
            if (_joysticks.ContainsKey(joystickId)) {
                // The old entry's listener is removed before its slot is overwritten, so only the
                // newest device object stays subscribed.
                _joysticks[joystickId].RemoveDeviceConnectedListener();
                _joysticks[joystickId] = source;
            } else {
                _joysticks.Add(joystickId, source);
            }
            // The listener is attached only after the device is stored, on both the new-key and
            // the replaced-key path.
            source.AddDeviceConnectedListener();
            return true;
        }

        /// <summary>
        /// Takes an instance ID; an unknown ID is ignored. The entry's listener is removed before
        /// the entry leaves the dictionary.
        /// </summary>
        private void RemoveJoystick(int deviceId) {
            if (!_joysticks.ContainsKey(deviceId)) return;
            _joysticks[deviceId].RemoveDeviceConnectedListener();
            _joysticks.Remove(deviceId);
        }

        private bool AddGameController(int deviceIndex) {
            if (deviceIndex < 0 || deviceIndex >= MAX_JOYSTICKS) return false; // Out of range
            // Only indices that SDL reports as game controllers pass; everything else is left to
            // AddJoystick.
            if (!SDL.SDL_IsGameController(deviceIndex)) return false; // continue since only controllers are wanted
            var source = CreateGameController(deviceIndex);
            if (source == null) {
                return false;
            }
            int controllerId = source.instanceId;
            // Check if the id has already appeared once before to prevent duplicate keys exception.
            // SDL joystick ids will not change for joysticks until they are disconnected a second time.
            if (_controllers.ContainsKey(controllerId)) {
                _controllers[controllerId].RemoveDeviceConnectedListener();
                _controllers[controllerId] = source;
            } else {
                _controllers.Add(controllerId, source);
            }
            source.AddDeviceConnectedListener();
            return true;
        }

        /// <summary>
        /// Works like RemoveJoystick on the controller dictionary; unknown IDs do nothing.
        /// </summary>
        private void RemoveGameController(int deviceId) {
            if (!_controllers.ContainsKey(deviceId)) return;
            _controllers[deviceId].RemoveDeviceConnectedListener();
            _controllers.Remove(deviceId);
        }

        /// <summary>
        /// Both lookups return null for unknown instance IDs, and the element setters then drop the
        /// event.
        /// </summary>
        private SDL2Joystick GetJoystick(int id) {
            SDL2Joystick device;
            if (!_joysticks.TryGetValue(id, out device)) return null;
            return device;
        }
        private SDL2GameController GetGameController(int id) {
            SDL2GameController device;
            if (!_controllers.TryGetValue(id, out device)) return null;
            return device;
        }

        private void ProcessEvents() { // called every UpdateDevices to process input
            // Loops until SDL reports an empty queue, so every event queued since the last call is
            // handled in one pass. Each event is written into the native buffer and copied into
            // _event before dispatch.
            while (SDL.SDL_PollEvent((IntPtr)eventBuffer) != 0) {
                _event.ReadFrom((IntPtr)eventBuffer);
                SDL.SDL_EventType type = _event.type;
                // Each event gets the realtime clock value read while it is processed, not SDL's
                // own event timestamp.
                var time = ReInput.realTime;
                // Event types without a case are skipped.
                switch (type) {

                    // Controller events

                    case SDL.SDL_EventType.SDL_CONTROLLERAXISMOTION:
                        OnControllerAxisMotion(ref _event.caxis, time);
                        break;
                    case SDL.SDL_EventType.SDL_CONTROLLERBUTTONDOWN:
                    case SDL.SDL_EventType.SDL_CONTROLLERBUTTONUP:
                        OnControllerButton(ref _event.cbutton, time);
                        break;
                    case SDL.SDL_EventType.SDL_CONTROLLERDEVICEREMAPPED: // ignore remap events
                        OnControllerDeviceRemapped(ref _event.cdevice);
                        break;

                    // Joystick events
                    case SDL.SDL_EventType.SDL_JOYAXISMOTION:
                        OnJoyAxisMotion(ref _event.jaxis, time);
                        break;
                    case SDL.SDL_EventType.SDL_JOYBUTTONDOWN:
                    case SDL.SDL_EventType.SDL_JOYBUTTONUP:
                        OnJoyButton(ref _event.jbutton, time);
                        break;
                    case SDL.SDL_EventType.SDL_JOYHATMOTION:
                        OnJoyHatMotion(ref _event.jhat, time);
                        break;
                    case SDL.SDL_EventType.SDL_JOYBALLMOTION:
                        OnJoyBallMotion(ref _event.jball, time);
                        break;
                    // For device-added events SDL puts the device index in which, while
                    // device-removed events carry the instance ID. The add path turns the index
                    // into an ID by opening the device, and the remove path uses the value
                    // directly as a dictionary key.
                    case SDL.SDL_EventType.SDL_JOYDEVICEADDED:
                        OnJoyDeviceAdded(ref _event.jdevice);
                        break;
                    case SDL.SDL_EventType.SDL_JOYDEVICEREMOVED:
                        OnJoyDeviceRemoved(ref _event.jdevice);
                        break;

                    // Controller events
                    case SDL.SDL_EventType.SDL_CONTROLLERDEVICEADDED:
                        OnControllerDeviceAdded(ref _event.cdevice);
                        break;
                    case SDL.SDL_EventType.SDL_CONTROLLERDEVICEREMOVED:
                        OnControllerDeviceRemoved(ref _event.cdevice);
                        break;
                }
            }
        }

        /// <summary>
        /// Each joystick handler does nothing when joystick support is off; otherwise axis, button
        /// and hat values are forwarded by instance ID, together with the element index from the
        /// event.
        /// </summary>
        private void OnJoyAxisMotion(ref SDL.SDL_JoyAxisEvent evt, double time) {
            if (!supportsJoystick) return;
            SetJoystickElementValue(evt.which, JoystickElementType.Axis, evt.axis, evt.axisValue, time);
        }
        private void OnJoyButton(ref SDL.SDL_JoyButtonEvent evt, double time) {
            if (!supportsJoystick) return;
            SetJoystickElementValue(evt.which, JoystickElementType.Button, evt.button, evt.state, time);
        }
        private void OnJoyHatMotion(ref SDL.SDL_JoyHatEvent evt, double time) {
            if (!supportsJoystick) return;
            SetJoystickElementValue(evt.which, JoystickElementType.Hat, evt.hat, evt.hatValue, time);
        }
        private void OnJoyBallMotion(ref SDL.SDL_JoyBallEvent evt, double time) {
            if (!supportsJoystick) return;
        }
        /// <summary>
        /// The change event is raised whether or not AddJoystick succeeded.
        /// </summary>
        private void OnJoyDeviceAdded(ref SDL.SDL_JoyDeviceEvent evt) {
            if (!supportsJoystick) return;
            AddJoystick(evt.which); // add the added joystick
            if (_DeviceChangedEvent != null) _DeviceChangedEvent();
        }
        private void OnJoyDeviceRemoved(ref SDL.SDL_JoyDeviceEvent evt) {
            if (!supportsJoystick) return;
            RemoveJoystick(evt.which); // remove the removed joystick
            if (_DeviceChangedEvent != null) _DeviceChangedEvent();
        }

        private void OnControllerAxisMotion(ref SDL.SDL_ControllerAxisEvent evt, double time) {
            if (!supportsController) return;
            // SDL_CONTROLLER_AXIS_MAX is the number of axes rather than a real axis, so an event
            // carrying it is dropped; buttons are handled the same way below.
            if (evt.axis != (int)SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_MAX) {
                SetGameControllerElementValue(evt.which, JoystickElementType.Axis, evt.axis, evt.axisValue, time);
            }
        }
        private void OnControllerButton(ref SDL.SDL_ControllerButtonEvent evt, double time) {
            if (!supportsController) return;
            if (evt.button != (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_MAX) {
                SetGameControllerElementValue(evt.which, JoystickElementType.Button, evt.button, evt.state, time);
            }
        }
        private void OnControllerDeviceAdded(ref SDL.SDL_ControllerDeviceEvent evt) {
            if (!supportsController) return;
            AddGameController(evt.which); // add the added controller
            if (_DeviceChangedEvent != null) _DeviceChangedEvent();
        }
        private void OnControllerDeviceRemoved(ref SDL.SDL_ControllerDeviceEvent evt) {
            if (!supportsController) return;
            RemoveGameController(evt.which); // remove the removed controller
            if (_DeviceChangedEvent != null) _DeviceChangedEvent();
        }
        private void OnControllerDeviceRemapped(ref SDL.SDL_ControllerDeviceEvent evt) {
            if (!supportsController) return;
        }

        /// <summary>
        /// Events for instance IDs not in the dictionary, such as devices that failed to open, stop
        /// here.
        /// </summary>
        private void SetJoystickElementValue(int id, JoystickElementType rewiredType, byte index, short value, double time) {
            var device = GetJoystick(id);
            if (device == null) return;
            device.SetElementValue(rewiredType, index, value, time);
        }
        private void SetGameControllerElementValue(int id, JoystickElementType rewiredType, byte index, short value, double time) {
            var device = GetGameController(id);
            if (device == null) return;
            device.SetElementValue(rewiredType, index, value, time);
        }

        private void LoadControllerMappings() {
            // A null result skips the whole step; null or empty entries are skipped one by one.
            string[] mappings = EncryptedConfigLoader.LoadPlatformEntries();
            if (mappings == null) return;
            // Add stored mappings for GUIDs that SDL has no mapping for
            for (int i = 0; i < mappings.Length; i++) {
                if (String.IsNullOrEmpty(mappings[i])) continue;
                // A line must be longer than 32 characters: a 32-character line is skipped, while
                // a 33-character one goes on to the GUID check.
                if (mappings[i].Length <= GUID_STRING_LENGTH) continue;
                // The first 32 characters are parsed as a hex GUID, and the whole line is handed
                // to SDL only when SDL returns no mapping for that GUID. A prefix that is not
                // valid hex makes new Guid throw, which ends the constructor through its catch.
                if (SDL.SDL_GameControllerMappingForGUID(new Guid(mappings[i].Substring(0, GUID_STRING_LENGTH))) != string.Empty) continue; // GUID
                SDL.SDL_GameControllerAddMapping(mappings[i]);
            }
        }

        // IDisposable
        public void Dispose() {
            // Explicit disposal releases the buffer and devices, then stops the finalizer from
            // running for this instance.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~SDL2InputSource() { // destructor
            // The finalizer path only calls SDL_Quit; the buffer and device objects are not
            // touched from it.
            Dispose(false);
        }
        protected virtual void Dispose(bool disposing) {
            // Repeated calls return here, so SDL_Quit runs at most once per instance.
            if (_disposed) return;
            if (disposing) {
                if (eventBuffer != null) { eventBuffer.Dispose(); }
                DisposeDevices();
            }
            // Runs even when SDL_Init failed, as happens when the constructor's catch calls
            // Dispose.
            SDL.SDL_Quit();
            _initialized = false;
            _disposed = true;
        }

        #region Events.delegates

        public delegate void JoystickAddedHandler(int joystickIndex);
        public delegate void JoystickRemovedHandler(int joystickId);

        public delegate void JoystickElementValueChangedHandler(int joystickId, byte rewiredElementType, byte elementIndex, short value);
        public delegate void GameControllerElementValueChangedHandler(int gameControllerId, byte rewiredElementType, byte sdlElementType, short value);

        #endregion
    }
}
