/*
 * Bridges SDL2 joysticks on Linux into Rewired's PlatformInputManager model. The constructor
 * creates the SDL2 input source and subscribes to its device-change event. Initialize builds the
 * joystick registry and enumerates devices. Each Update pumps the source, rebuilds the controller
 * list if a change was flagged, then caches mapped axis and button values for every controller. A
 * rebuild wraps each joystick in an Sdl2Joystick, loads its hardware map, and reuses earlier input
 * manager and Rewired ids by matching against the previous list and then the registry. It then
 * raises info, disconnect and connect events. The host reads values back through the
 * UpdateControllerData delegate.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Interfaces;
using Rewired.Data.Mapping;

/// <summary>
/// This class is internal and should not be called from your code.
/// Handles joysticks provided by the SDL2 input source on Linux. All updates are done on the main thread.
/// </summary>
internal class Sdl2PlatformInputManager : PlatformInputManager {

    /// <summary>
    /// Created in the constructor, pumped at the start of every Update and disposed in OnDestroy;
    /// every use is guarded by a null check.
    /// </summary>
    private IInputSource _inputSource;
    /// <summary>
    /// Replaced with a new list on every rebuild rather than cleared, so the old list stays intact
    /// for matching. It holds no nulls and ends sorted by inputManagerId. It stays null until
    /// Initialize runs with loadHardwareMap set.
    /// </summary>
    private List<Sdl2Joystick> controllers;
    /// <summary>
    /// Count of non-null devices added in the last rebuild, so it equals controllers.Count. While
    /// it is 0 the per-controller loops in Update and UpdateControllerData do not run, which also
    /// covers the case where controllers is still null.
    /// </summary>
    private int _deviceCount;

    /// <summary>
    /// Remembers id assignments across rebuilds, so a controller that disconnects and later returns
    /// can reclaim its slot and Rewired id. It is created only in Initialize, and only when
    /// loadHardwareMap is true.
    /// </summary>
    private JoystickRegistry joystickRegistry;
    /// <summary>
    /// Set by the device-change callbacks and consumed at the start of the next Update. This defers
    /// the device rebuild to the update path instead of running it inside the event handler.
    /// </summary>
    private bool hasDeviceChangedSinceLastCheck;

    /// <summary>
    /// Bound once in the constructor, so GetInputDataUpdateDelegate returns the same delegate
    /// instance on every call.
    /// </summary>
    private System.Action<int, ControllerDataUpdater> controllerDataUpdateDelegate;
    /// <summary>
    /// Always this instance; the property exposes it to the base-class API.
    /// </summary>
    private PlatformInputManager _primaryInputManager;

    /// <summary>
    /// Gates all device work: enumeration, id assignment, per-controller updates and data delivery.
    /// When it is false, Update only pumps the input source.
    /// </summary>
    private readonly bool loadHardwareMap;
    private readonly bool isSDL2;
    private readonly bool isManualUpdate;

    /// <summary>
    /// Supplied by the host. It turns a device description into a hardware map, and each
    /// Sdl2Joystick calls it once in CreateHardwareMap.
    /// </summary>
    private readonly System.Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getDefaultHardwareMapDelegate;
    /// <summary>
    /// Called once for each controller that matched no previous controller and no registry entry.
    /// </summary>
    private readonly System.Func<int> getNewRewiredIdDelegate;

    /// <summary>
    /// Stores settings, creates the SDL2 source and subscribes to its device-change event. If any
    /// step throws, OnDestroy releases whatever was created and the exception is rethrown
    /// unchanged.
    /// </summary>
    public Sdl2PlatformInputManager(Rewired.Data.ConfigVars configVars, System.Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getDefaultHardwareMapDelegate, System.Func<int> getNewRewiredIdDelegate, bool loadHardwareMap, bool isSDL2, bool isManualUpdate) {
        try {
            this.getDefaultHardwareMapDelegate = getDefaultHardwareMapDelegate;
            this.getNewRewiredIdDelegate = getNewRewiredIdDelegate;
            this.loadHardwareMap = loadHardwareMap;
            this.isSDL2 = isSDL2;
            this.isManualUpdate = isManualUpdate;
            _primaryInputManager = this;
            this._inputSource = new Rewired.InputSources.SDL2.SDL2InputSource(configVars.updateLoop, loadHardwareMap, loadHardwareMap, isSDL2, isManualUpdate);
            // Bound to the instance method here so the host can call back into this manager
            // without holding a reference to it.
            this.controllerDataUpdateDelegate = UpdateControllerData;

            // Set device changed delegate
            _inputSource.DeviceChangedEvent += SDL2InputSource_DeviceChangedEvent;
        } catch(Exception) {
            // OnDestroy accepts this half-built state: controllers is still null, so its loop is
            // skipped, and the source is disposed only if it was created.
            OnDestroy();
            throw;
        }
    }

    /// <summary>
    /// Reflects the count from the last rebuild and does not change between rebuilds.
    /// </summary>
    [CustomObfuscation(rename = false)]
    public override int deviceCount { get { return _deviceCount; } }
    [CustomObfuscation(rename = false)]
    public override PlatformInputManager primaryInputManager { get { return _primaryInputManager; } }
    [CustomObfuscation(rename = false)]
    public override IInputSource inputSource { get { return _inputSource; } }
    [CustomObfuscation(rename = false)]
    public override InputSource inputSourceType { get { return InputSource.SDL2_Linux; } }

    #region Standard PlatformInputManager Methods

    /// <summary>
    /// Must run before Update for device handling to work, since it creates the registry that id
    /// assignment writes into.
    /// </summary>
    [CustomObfuscation(rename = false)]
    public override void Initialize() {

        // Don't initialize anything if device data isn't being loaded
        if(!loadHardwareMap) return;

        // Created before the first enumeration because AssignInputManagerIds adds every matched or
        // new controller to it.
        joystickRegistry = new JoystickRegistry();

        // Get initial devices
        RefreshAvailableDevices();
    }

    /// <summary>
    /// Order within one call: pump the source, rebuild the device list if flagged, run
    /// ProcessUpdate on each joystick, UpdateDevices, cache mapped values in UpdateState,
    /// UpdateFinished, and finally ResetState on each joystick. Reset comes only after values are
    /// cached, so the cached arrays hold this frame's input when the host later reads them through
    /// UpdateControllerData.
    /// </summary>
    [CustomObfuscation(rename = false)]
    public override void Update(UpdateLoopType updateLoop) {

        if(_inputSource != null) _inputSource.Update();

        if(loadHardwareMap) {
            // Refresh available devices if required
            if(hasDeviceChangedSinceLastCheck) {
                // The rebuild runs before the per-controller processing, so a newly connected
                // device is already processed in the same frame.
                CheckForConnectedDevices();
            }

            if(_inputSource != null) {
                // Process the update for every controller
                for(int i = 0; i < _deviceCount; i++) {
                    var controller = this.controllers[i];
                    // The list holds no nulls after a rebuild; the check is a guard only.
                    if(controller != null) controller.sdlJoystick.ProcessUpdate(updateLoop);
                }

                // Get the latest input from platform source
                _inputSource.UpdateDevices(updateLoop);
            }

            // Update input state
            UpdateState();

            // The end-of-update signal and the joystick resets come after UpdateState has copied
            // values into the cached arrays.
            if(_inputSource != null) {
                // Signal update end to input source
                _inputSource.UpdateFinished();

                // Reset state of every controller
                for(int i = 0; i < _deviceCount; i++) {
                    var controller = this.controllers[i];
                    if(controller != null) controller.sdlJoystick.ResetState();
                }
            }
        }
    }

    /// <summary>
    /// Deactivates the state of every wrapped joystick, then disposes the source. It handles a null
    /// controllers list and a null source, which both occur when the constructor fails early.
    /// </summary>
    [CustomObfuscation(rename = false)]
    public override void OnDestroy() {
        if(controllers != null) {
            // i holds the count and j is the index.
            for(int i = controllers.Count, j = 0; j < i; j++) {
                if(controllers[j] != null) {
                    IJoystickInput joystick = controllers[j].sdlJoystick;
                    if(joystick != null) joystick.DeactivateState();
                }
            }
        }

        // Disposal goes through an explicit IDisposable cast, which throws if the source object
        // does not implement that interface.
        if(_inputSource != null) ((IDisposable)_inputSource).Dispose();
    }

    [CustomObfuscation(rename = false)]
    public override System.Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate() {
        return controllerDataUpdateDelegate;
    }

    /// <summary>
    /// Does a linear search for the first controller with the requested inputManagerId and copies
    /// its cached values into data. If no controller matches, data is left untouched. When
    /// loadHardwareMap is false it returns at once, because controllers was never built.
    /// </summary>
    [CustomObfuscation(rename = false)]
    public override void UpdateControllerData(int inputManagerId, ControllerDataUpdater data) {
        if(!loadHardwareMap) return;

        for(int i = 0; i < _deviceCount; i++) {
            // The first match wins and the search stops there.
            if(controllers[i].inputManagerId == inputManagerId) {
                controllers[i].FillData(data);
                return;
            }
        }
    }

    [CustomObfuscation(rename = false)]
    public override void SystemDeviceConnected() {
        // Only flags a rebuild for the next Update, then forwards the notification to the
        // base-class subscribers.
        if(loadHardwareMap) hasDeviceChangedSinceLastCheck = true;
        if(_SystemDeviceConnectedEvent != null) _SystemDeviceConnectedEvent();
    }

    [CustomObfuscation(rename = false)]
    public override void SystemDeviceDisconnected() {
        // Removal is handled the same way as connection: the next Update re-enumerates the whole
        // device list.
        if(loadHardwareMap) hasDeviceChangedSinceLastCheck = true;
        if(_SystemDeviceDisconnectedEvent != null) _SystemDeviceDisconnectedEvent();
    }

    /// <summary>
    /// Does nothing. Sdl2Joystick.unityId always reports 0.
    /// </summary>
    [CustomObfuscation(rename = false)]
    public override void SetUnityJoystickId(int joystickId, int unityJoystickId) {
    }

    /// <summary>
    /// This manager supplies no unified mouse source, and no keyboard source in the method below.
    /// </summary>
    [CustomObfuscation(rename = false)]
    public override IUnifiedMouseSource GetUnifiedMouseSource() {
        return null;
    }

    [CustomObfuscation(rename = false)]
    public override IUnifiedKeyboardSource GetUnifiedKeyboardSource() {
        return null;
    }

    #endregion

    /// <summary>
    /// Performs the same rebuild as CheckForConnectedDevices but leaves the change flag alone;
    /// Initialize uses it for the first enumeration.
    /// </summary>
    private void RefreshAvailableDevices() {
        CreateDevicesFromDeviceInfo(GetAvailableDevices());
    }

    /// <summary>
    /// Rebuilds the controller list from the source's joysticks. Each non-null joystick is wrapped,
    /// its hardware description copied, its state initialized and its map loaded, which also
    /// prefetches values. Ids are then assigned against the old list and the registry, info events
    /// are raised in id order, and the old and new lists are compared by instance guid to raise
    /// disconnects and connects.
    /// </summary>
    private void CreateDevicesFromDeviceInfo(IList<IJoystickInput> availableDevices) {
        int newDeviceCount = 0;
        // The old list and count are kept so ids and prefetched values can carry over to matching
        // devices, and so the connect and disconnect sets can be worked out by difference.
        var oldControllers = this.controllers;
        int oldControllersCount = this._deviceCount;

        controllers = new List<Sdl2Joystick>();

        for(int length = availableDevices.Count, i = 0; i < length; i++) {
            // Placeholders are skipped, which keeps the new list free of nulls.
            if(availableDevices[i] == null) continue; // skip placeholders
            IJoystickInput joystick = availableDevices[i];

            // Create a new Controller
            Sdl2Joystick controllerInfo = new Sdl2Joystick(getDefaultHardwareMapDelegate);
            // All descriptive fields must be set before LoadHardwareInfo, because the hardware map
            // lookup and the persistent guid are built from them.
            controllerInfo.sdlJoystick = joystick;
            controllerInfo._instanceGuid = joystick.instanceGuid;
            controllerInfo.productName = joystick.productName;
            controllerInfo.systemName = joystick.systemName;
            controllerInfo.pidVid = joystick.pidVid;
            controllerInfo.productId = joystick.productId;
            controllerInfo.deviceId = joystick.deviceId;
            controllerInfo.deviceKind = joystick.deviceKind;
            controllerInfo.sortIndex = joystick.sortIndex;
            controllerInfo.hardwareAxisCount = joystick.axisCount;
            controllerInfo.hardwareButtonCount = joystick.buttonCount;
            controllerInfo.hardwareHatCount = joystick.hatCount;
            controllerInfo.isBluetoothDevice = joystick.isBluetoothDevice;
            controllerInfo.supportsVibration = joystick.supportsVibration;
            controllerInfo.localVibrationMotorCount = joystick.localVibrationMotorCount;
            controllerInfo.extension = joystick.extension;

            // State is initialized before LoadHardwareInfo, because that method ends with an
            // Update that reads axis and button values from the joystick.
            joystick.InitializeState();
            controllerInfo.LoadHardwareInfo();

            controllers.Add(controllerInfo);
            newDeviceCount++;
        }

        // Set before id assignment, since UpdateState and UpdateControllerData bound their loops
        // with this count.
        this._deviceCount = newDeviceCount;

        // Assign Controller input manager ids by exact and approximate matching
        AssignInputManagerIds(oldControllersCount, newDeviceCount, oldControllers, controllers);

        // Send updated controller info for each controller
        for(int i = 0; i < newDeviceCount; i++) {
            // By this point AssignInputManagerIds has sorted the list, so these events are raised
            // in ascending inputManagerId order.
            if(_UpdateControllerInfoEvent != null) _UpdateControllerInfoEvent(new UpdateControllerInfoEventArgs(controllers[i]));
        }

        // Fire disconnect and connect events
        FireConnectDisconnectEvents(oldControllers, controllers, false);
        // The previous call reports old controllers missing from the new list as disconnected;
        // this one reports new controllers missing from the old list as connected, so disconnects
        // go first. On the first rebuild oldControllers is null: the disconnect pass returns at
        // once, and every device is reported as connected.
        FireConnectDisconnectEvents(controllers, oldControllers, true);
    }

    /// <summary>
    /// Recomputes the cached values of every controller from its hardware map.
    /// </summary>
    private void UpdateState() {
        // All state updates must be done in the main thread, which is where this is called from
        for(int i = 0; i < _deviceCount; i++) {
            var controller = controllers[i];
            if(controller == null) continue;
            controller.Update();
        }
    }

    /// <summary>
    /// Reports whether the joystick's state is active; any exception from the query counts as not
    /// connected.
    /// </summary>
    private bool IsDeviceConnected(IJoystickBase joystick) {
        try {
            return joystick.IsStateActive();
        } catch {
            return false;
        }
    }

    /// <summary>
    /// The returned list may contain null placeholders, and every caller skips them.
    /// </summary>
    private IList<IJoystickInput> GetAvailableDevices() {
        return _inputSource.GetJoysticks<IJoystickInput>();
    }

    /// <summary>
    /// Passes run in priority order: sort by sortIndex so earlier devices claim first, match the
    /// previous list exactly and then approximately, match registry entries exactly and then
    /// approximately, give any controller still at -1 the lowest free slot and a new Rewired id,
    /// and finally sort by inputManagerId. Each pass skips controllers that already have an id.
    /// </summary>
    private void AssignInputManagerIds(int oldCount, int newCount, List<Sdl2Joystick> oldControllers, List<Sdl2Joystick> controllers) {
        // Sort the current controllers
        if(newCount > 0) {
            // Ties in sortIndex have no fixed order, because List.Sort is not stable.
            controllers.Sort(Sdl2Joystick.CompareBySortIndex);
        }

        // Assign input manager ids from the previous controllers by exact, then approximate matches
        if(oldCount > 0 && newCount > 0) {
            // The exact pass runs first, so a device whose own instance reappears reclaims its
            // slot before a look-alike with the same persistent guid can take it in the
            // approximate pass.
            AssignInputManagerIdsByMatch(newCount, controllers, oldCount, oldControllers, JoystickRegistry.MatchType.Exact);
            AssignInputManagerIdsByMatch(newCount, controllers, oldCount, oldControllers, JoystickRegistry.MatchType.Approximate);
        }

        // Assign input manager ids from previously registered controllers
        AssignInputManagerIdsFromRegistry(newCount, controllers, JoystickRegistry.MatchType.Exact);
        // The registry covers devices absent from the previous list, for example one that was
        // unplugged during an earlier rebuild and has now returned.
        AssignInputManagerIdsFromRegistry(newCount, controllers, JoystickRegistry.MatchType.Approximate);

        // Any remaining controllers will be assigned a free id
        for(int i = 0; i < newCount; i++) {
            var controllerInfo = controllers[i];
            if(controllerInfo == null) continue;

            // Still -1 after every matching pass, so this is treated as a new device.
            if(controllerInfo.inputManagerId < 0) {
                // Example: if slots 0 and 2 are in use, this controller gets slot 1.
                controllerInfo.inputManagerId = GetNewInputManagerId(controllers);
                controllerInfo.rewiredId = getNewRewiredIdDelegate();
                // Registered so that a later rebuild can give it back the same slot and Rewired
                // id.
                joystickRegistry.AddOrUpdate(controllerInfo);
            }
        }

        // Sort the current controllers
        controllers.Sort(Sdl2Joystick.CompareByInputManagerId);
    }

    /// <summary>
    /// Resets inputManagerId to -1 on every entry except the one at skipIndex that holds the given
    /// id.
    /// </summary>
    private void ClearMatchingDevices(List<Sdl2Joystick> oldControllers, int skipIndex, int inputManagerId) {
        for(int length = oldControllers.Count, i = 0; i < length; i++) {
            if(i == skipIndex) continue;
            if(oldControllers[i] == null) continue;
            if(oldControllers[i].inputManagerId == inputManagerId) {
                oldControllers[i].inputManagerId = -1;
            }
        }
    }

    /// <summary>
    /// Returns false as soon as any non-null controller holds the id.
    /// </summary>
    private bool IsInputManagerIdFree(List<Sdl2Joystick> controllers, int inputManagerId) {
        for(int length = controllers.Count, i = 0; i < length; i++) {
            if(controllers[i] == null) continue;
            if(controllers[i].inputManagerId == inputManagerId) return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the lowest non-negative id not held by any controller, checking 0, 1, 2 and so on.
    /// With n controllers at most n ids are taken, so the loop ends by id n at the latest.
    /// </summary>
    private int GetNewInputManagerId(List<Sdl2Joystick> controllers) {
        int id = 0;
        while(true) {
            bool exists = false;
            for(int length = controllers.Count, i = 0; i < length; i++) {
                if(controllers[i] == null) continue;
                if(controllers[i].inputManagerId == id) {
                    exists = true;
                    break;
                }
            }
            if(!exists) return id;
            id++;
        }
    }

    /// <summary>
    /// Returns true when some controller in the list already carries this Rewired id. The matching
    /// passes use it so two new controllers never claim the same previous Rewired id.
    /// </summary>
    private bool HaveRewiredIdsPreviouslyAssigned(List<Sdl2Joystick> controllers, int rewiredId) {
        if(controllers == null) return false;
        for(int i = 0; i < controllers.Count; i++) {
            if(controllers[i].rewiredId == rewiredId) return true;
        }
        return false;
    }

    /// <summary>
    /// For each unassigned new controller, takes the first old controller whose Rewired id is
    /// unclaimed and whose match score reaches the threshold. It copies that controller's ids and
    /// prefetched values and records the result in the registry.
    /// </summary>
    private void AssignInputManagerIdsByMatch(int newCount, List<Sdl2Joystick> controllers, int oldCount, List<Sdl2Joystick> oldControllers, JoystickRegistry.MatchType matchType) {
        // GetMatchScore returns 2 for the same Rewired id, or for the same instance guid with
        // equal hardware counts, and 1 for the same persistent guid with equal counts. So Exact
        // needs 2 and Approximate accepts 1.
        int minMatchScore = matchType == JoystickRegistry.MatchType.Exact ? 2 : 1;
        for(int i = 0; i < newCount; i++) {
            var controllerInfo = controllers[i];
            if(controllerInfo == null) continue;
            if(controllerInfo.inputManagerId >= 0) continue;

            for(int j = 0; j < oldCount; j++) {
                var oldController = oldControllers[j];

                if(oldController == null) continue;
                // Already taken by an earlier new controller in this rebuild, so this old
                // controller cannot be matched again.
                if(HaveRewiredIdsPreviouslyAssigned(controllers, oldController.rewiredId)) continue;
                if(controllerInfo.GetMatchScore(oldController) >= minMatchScore) {
                    // This gives the controller a non-negative inputManagerId, so every later pass
                    // skips it.
                    controllerInfo.CopyStateFrom(oldController);
                    joystickRegistry.AddOrUpdate(controllerInfo);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// For each unassigned controller, takes the first registry entry that matches, whose Rewired
    /// id is unclaimed and whose slot is non-negative. If another current controller already holds
    /// that slot, the lowest free slot is used instead and written back to the entry. The
    /// controller then takes the slot and the Rewired id.
    /// </summary>
    private void AssignInputManagerIdsFromRegistry(int newCount, List<Sdl2Joystick> controllers, JoystickRegistry.MatchType matchType) {
        for(int i = 0; i < newCount; i++) {
            var controllerInfo = controllers[i];
            if(controllerInfo == null) continue;
            if(controllerInfo.inputManagerId >= 0) continue;

            // Find a match
            JoystickRegistry.RegistryEntry match = null;
            // FindMatches is a lazy iterator over the registry's list. AddOrUpdate, which can add
            // and remove entries, runs only after the loop has broken out, so the list is never
            // changed while it is being enumerated.
            foreach(var entry in joystickRegistry.FindMatches(controllerInfo, matchType)) {
                if(HaveRewiredIdsPreviouslyAssigned(controllers, entry.rewiredId)) continue;
                // Entries without a valid slot are passed over.
                if(entry.inputManagerId < 0) {
                    continue;
                } else {
                    // Record this match
                    match = entry;
                    break;
                }
            }
            if(match != null) {
                int matchSlot = match.inputManagerId;

                // Ensure slot is available
                if(!IsInputManagerIdFree(controllers, matchSlot)) {
                    matchSlot = GetNewInputManagerId(controllers); // generate a new index
                    // Written back so the entry records the slot actually used.
                    match.inputManagerId = matchSlot;
                }

                // Assign data
                controllerInfo.inputManagerId = matchSlot;
                controllerInfo.rewiredId = match.rewiredId;
                joystickRegistry.AddOrUpdate(controllerInfo);
            }
        }
    }

    /// <summary>
    /// Rebuilds the device list, then clears the flag that Update checks.
    /// </summary>
    private void CheckForConnectedDevices() {
        CreateDevicesFromDeviceInfo(GetAvailableDevices());
        this.hasDeviceChangedSinceLastCheck = false;
    }

    /// <summary>
    /// Compares the current controllers with a fresh device list by instance guid only. It returns
    /// true if any non-null device has no matching controller, or any controller has no matching
    /// device.
    /// </summary>
    private bool HaveControllersChanged(IList<IJoystickInput> availableDevices) {
        // Have any devices been added?
        int availableDevicesCount = availableDevices.Count;
        for(int i = 0; i < availableDevicesCount; i++) {
            if(availableDevices[i] == null) continue;
            if(ContainsControllerWithGuid(availableDevices[i].instanceGuid)) continue;
            return true;
        }

        // Have any devices been removed?
        int currentDeviceCount = controllers.Count;
        for(int i = 0; i < currentDeviceCount; i++) {
            var controller = controllers[i];
            if(controller == null) continue;
            if(ContainsDeviceWithGuid(availableDevices, controller._instanceGuid)) continue;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Linear scan of the current controllers, skipping nulls.
    /// </summary>
    private bool ContainsControllerWithGuid(Guid instanceGuid) {
        for(int count = controllers.Count, i = 0; i < count; i++) {
            if(controllers[i] != null && controllers[i]._instanceGuid == instanceGuid) return true;
        }
        return false;
    }

    /// <summary>
    /// Linear scan of the given device list, skipping null placeholders.
    /// </summary>
    private bool ContainsDeviceWithGuid(IList<IJoystickInput> devices, Guid instanceGuid) {
        for(int count = devices.Count, i = 0; i < count; i++) {
            if(devices[i] != null && devices[i].instanceGuid == instanceGuid) return true;
        }
        return false;
    }

    /// <summary>
    /// Raises one event for each non-null entry of devicesMaster whose instance guid does not
    /// appear in devicesTest. If devicesTest is null, every entry is reported. doConnected chooses
    /// between connect and disconnect.
    /// </summary>
    private void FireConnectDisconnectEvents(List<Sdl2Joystick> devicesMaster, List<Sdl2Joystick> devicesTest, bool doConnected) {
        if(devicesMaster == null) return;
        int count1 = devicesMaster != null ? devicesMaster.Count : 0;
        int count2 = devicesTest != null ? devicesTest.Count : 0;

        for(int i = 0; i < count1; i++) {
            var controller = devicesMaster[i];
            if(controller == null) continue;

            bool didFind = false;
            if(devicesTest != null) {
                for(int j = 0; j < count2; j++) {
                    var controller2 = devicesTest[j];
                    if(controller2 == null) continue;
                    if(controller._instanceGuid == controller2._instanceGuid) {
                        didFind = true;
                        break;
                    }
                }
            }
            if(didFind) continue;

            this.FireConnectDisconnectEvent(devicesMaster[i], doConnected);
        }
    }

    /// <summary>
    /// A connect sends a full BridgedController built from this wrapper; a disconnect sends only
    /// the Rewired id.
    /// </summary>
    private void FireConnectDisconnectEvent(Sdl2Joystick controller, bool connect) {
        if(connect) {
            if(_DeviceConnectedEvent != null) _DeviceConnectedEvent(controller.ToBridgedController());
        } else {
            if(_DeviceDisconnectedEvent != null) _DeviceDisconnectedEvent(controller.ToControllerDisconnectedEventArgs());
        }
    }

    /// <summary>
    /// Handles the source's device-change event. Any change, addition or removal, flags a rebuild
    /// and is reported to subscribers through SystemDeviceConnected.
    /// </summary>
    private void SDL2InputSource_DeviceChangedEvent() {
        if(loadHardwareMap) hasDeviceChangedSinceLastCheck = true;
        SystemDeviceConnected();
    }

    // inner classes

    private class Sdl2Joystick : IInputManagerJoystick, IInputManagerJoystickPublic {

        /// <summary>
        /// Fixed upper bounds on source indices, checked alongside the device's own hardware
        /// counts.
        /// </summary>
        private const int maxAxes = 56;
        private const int maxButtons = 256;
        private const int maxHats = 4;

        /// <summary>
        /// -1 until AssignInputManagerIds gives this controller a Rewired id.
        /// </summary>
        private int _rewiredId;
        /// <summary>
        /// -1 means unassigned. It also serves as systemId and is the key that UpdateControllerData
        /// searches on.
        /// </summary>
        private int _inputManagerId;
        /// <summary>
        /// Taken from the hardware map identifier; Guid.Empty marks an unknown controller.
        /// </summary>
        public Guid controllerTypeGuid;
        public string controllerName;
        public IJoystickInput sdlJoystick;
        public ControllerKind deviceKind;
        public string productName;
        public string systemName;
        public int productId;
        public int deviceId;
        public Guid _instanceGuid;
        public PidVid pidVid;
        /// <summary>
        /// A hash of the product name and pidVid. Two units of the same product share it, so it
        /// drives the approximate matching.
        /// </summary>
        public Guid _persistentGuid;
        public int sortIndex;
        /// <summary>
        /// Logical element counts. LoadHardwareInfo sets provisional values, then CreateHardwareMap
        /// replaces them with the map's counts when a map is found.
        /// </summary>
        public int axisCount;
        public int buttonCount;
        /// <summary>
        /// Raw counts reported by the SDL joystick; they bound every source index read in the value
        /// getters.
        /// </summary>
        public int hardwareAxisCount;
        public int hardwareButtonCount;
        public int hardwareHatCount;
        public bool isBluetoothDevice;
        public bool supportsVibration;
        public int localVibrationMotorCount;
        /// <summary>
        /// Cached values written by Update and read by FillData, indexed by the map's element
        /// order.
        /// </summary>
        private float[] axisValues;
        private bool[] buttonValues;
        private HardwareJoystickMap_InputManager hardwareMap;
        private System.Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getDefaultHardwareMapDelegate; // required for unknown controllers or non-standard controllers
        private bool isUnknownController;
        /// <summary>
        /// Latches to true the first time the joystick reports input and never resets.
        /// </summary>
        private bool hasReceivedInput;
        private Controller.Extension _extension;

        public int rewiredId { get { return _rewiredId; } set { _rewiredId = value; } }
        public int inputManagerId { get { return _inputManagerId; } set { _inputManagerId = value; } }
        public string name { get { return controllerName; } }

        /// <summary>
        /// No system id is available, so the input manager id stands in for it, or null while
        /// unassigned.
        /// </summary>
        public long? systemId {
            get {
                // No system id is available, so the input manager id is used instead
                if(_inputManagerId < 0) return null;
                return _inputManagerId;
            }
        }

        public int unityId { get { return 0; } }
        public Guid instanceGuid { get { return _instanceGuid; } }
        public Guid persistentGuid { get { return instanceGuid; } }
        public Controller.Extension extension { get { return _extension; } set { _extension = value; } }

        /// <summary>
        /// Forwards to the joystick with the motor index as the first argument.
        /// </summary>
        [CustomObfuscation(rename = false)]
        public void SetVibration(float amount, int motorIndex) {
            sdlJoystick.SetVibration(motorIndex, amount, false);
        }

        [CustomObfuscation(rename = false)]
        public void StopVibration() {
            sdlJoystick.StopVibration();
        }

        // This class is created when we initialize the inputs
        public Sdl2Joystick(System.Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getDefaultHardwareMapDelegate) {
            // Both ids start at -1, the value every assignment pass tests for.
            this.getDefaultHardwareMapDelegate = getDefaultHardwareMapDelegate;
            this._inputManagerId = -1;
            this._rewiredId = -1;
        }

        /// <summary>
        /// Requires sdlJoystick and the descriptive fields to be set first. It derives the
        /// persistent guid and provisional counts, loads the map, which sets the final counts,
        /// sizes the cache arrays and prefetches values.
        /// </summary>
        public void LoadHardwareInfo() {
            _persistentGuid = Rewired.Utils.MiscTools.CreateGuidHashSHA1(productName + pidVid.ToProductGuid().ToString()); // create from name and pidVid
            axisCount = hardwareAxisCount;
            // Each hat adds 8 buttons. For example, 12 buttons and 1 hat give 20.
            buttonCount = hardwareButtonCount + hardwareHatCount * 8;

            CreateHardwareMap();

            // Check for unknown controller
            controllerTypeGuid = hardwareMap.hardwareMapIdentifier.guid;
            controllerName = hardwareMap.controllerName;
            // An empty identifier guid marks the controller as unknown, and
            // CreateUnknownControllerHats then supplies default hats.
            isUnknownController = controllerTypeGuid == Guid.Empty;

            // Sized only after CreateHardwareMap has settled axisCount and buttonCount.
            axisValues = new float[axisCount];
            buttonValues = new bool[buttonCount];

            // Prefetch data
            Update();
        }

        /// <summary>
        /// Takes the ids, the overlapping prefix of the cached values and the input flag from the
        /// matched old controller. For example, with 20 old buttons and 16 new ones, the first 16
        /// are copied.
        /// </summary>
        public void CopyStateFrom(Sdl2Joystick oldController) {
            if(oldController == null) return;
            this._inputManagerId = oldController._inputManagerId;
            this._rewiredId = oldController._rewiredId;

            // copy prefetched values
            for(int i = 0; i < Rewired.Utils.MathTools.Min(buttonValues.Length, oldController.buttonValues.Length); i++) {
                buttonValues[i] = oldController.buttonValues[i];
            }
            for(int i = 0; i < Rewired.Utils.MathTools.Min(axisValues.Length, oldController.axisValues.Length); i++) {
                axisValues[i] = oldController.axisValues[i];
            }
            this.hasReceivedInput = oldController.hasReceivedInput;
        }

        /// <summary>
        /// Recomputes every cached axis and button from the joystick through the hardware map.
        /// </summary>
        [CustomObfuscation(rename = false)]
        public void Update() {
            UpdateAxisData();
            UpdateButtonData();

            // Update received input flag
            if(!hasReceivedInput && sdlJoystick.hasReceivedInput) {
                // Latched, so a controller that once received input keeps reporting it.
                hasReceivedInput = true;
            }
        }

        /// <summary>
        /// The updater must have exactly this controller's axis and button counts, otherwise it
        /// throws before copying. The updater's input flag is only ever raised, never cleared.
        /// </summary>
        [CustomObfuscation(rename = false)]
        public void FillData(ControllerDataUpdater dataUpdater) {
            if(axisCount != dataUpdater.axisCount || buttonCount != dataUpdater.buttonCount) throw new Exception("This controller signature does not match the data object!");

            for(int i = 0; i < axisCount; i++) {
                dataUpdater.axisValues[i] = axisValues[i];
            }
            for(int i = 0; i < buttonCount; i++) {
                dataUpdater.buttonValues[i] = buttonValues[i];
            }
            if(hasReceivedInput && !dataUpdater.hasReceivedInput) dataUpdater.hasReceivedInput = true;
        }

        /// <summary>
        /// Scores the likelihood that other is the same physical device. A shared Rewired id
        /// returns 2 before any count check. Otherwise any difference in axis, button or hat count
        /// returns 0, the same instance guid returns 2, the same persistent guid returns 1, and
        /// anything else returns 0.
        /// </summary>
        public int GetMatchScore(Sdl2Joystick other) {

            if(other._rewiredId == _rewiredId) return 2;

            if(hardwareAxisCount != other.hardwareAxisCount) return 0;
            if(hardwareButtonCount != other.hardwareButtonCount) return 0;
            if(hardwareHatCount != other.hardwareHatCount) return 0;

            if(other._instanceGuid == _instanceGuid) return 2;
            if(other._persistentGuid == _persistentGuid) return 1;

            return 0;
        }

        /// <summary>
        /// Builds the device description that the host's default-map delegate receives.
        /// </summary>
        private BridgedControllerHWInfo GetControllerHWInfo() {
            var hwInfo = new BridgedControllerHWInfo();
            InsertControllerDeviceInfo(hwInfo);
            return hwInfo;
        }

        [CustomObfuscation(rename = false)]
        public BridgedController ToBridgedController() {
            var bridgedController = new BridgedController();
            InsertBridgedControllerInfo(bridgedController);
            return bridgedController;
        }

        [CustomObfuscation(rename = false)]
        public ControllerDisconnectedEventArgs ToControllerDisconnectedEventArgs() {
            return new ControllerDisconnectedEventArgs(_rewiredId);
        }

        #region Get Input

        /// <summary>
        /// Only maps for the SDL2_Linux platform are read. Map axis i is written to axisValues[i].
        /// </summary>
        private void UpdateAxisData() {
            if(axisCount <= 0) return;
            if(hardwareMap.map.platform == InputPlatform.SDL2_Linux) {
                // A null axis set leaves the cached axes unchanged.
                var hardwareSet_orig = ((Rewired.Data.Mapping.HardwareJoystickMap.Platform_SDL2_Base)hardwareMap.map).Axes_orig;
                if(hardwareSet_orig == null) return;

                for(int i = 0; i < hardwareSet_orig.Length; i++) {
                    HandleElement(hardwareSet_orig[i], i);
                }
            }
        }

        /// <summary>
        /// Map button i is written to buttonValues[i]; a null button set leaves the cache
        /// unchanged.
        /// </summary>
        private void UpdateButtonData() {
            if(buttonCount <= 0) return;
            var hardwareSet_orig = ((Rewired.Data.Mapping.HardwareJoystickMap.Platform_SDL2_Base)hardwareMap.map).Buttons_orig;
            if(hardwareSet_orig == null) return;

            for(int i = 0; i < hardwareSet_orig.Length; i++) {
                HandleElement(hardwareSet_orig[i], i);
            }
        }

        private void HandleElement(Rewired.Data.Mapping.HardwareJoystickMap.Platform_SDL2_Base.Axis axis, int id) {
            // Throws if the map lists more axes than the controller's axis count.
            if(id >= axisCount) throw new Exception("Number of axes in hardware map does not match number of axes found in controller!");
            axisValues[id] = GetValue_Axis(axis);
        }

        private void HandleElement(Rewired.Data.Mapping.HardwareJoystickMap.Platform_SDL2_Base.Button button, int id) {
            // Throws if the map lists more buttons than the controller's button count.
            if(id >= buttonCount) throw new Exception("Number of buttons in hardware map does not match number of buttons found in controller!");
            buttonValues[id] = GetValue_Button(button);
        }

        /// <summary>
        /// Reads an axis from one of three sources: a raw axis value, a button mapped to +1 or -1,
        /// or a hat direction converted to -1, 0 or 1. Out-of-range source indices and unhandled
        /// source types return 0.
        /// </summary>
        private float GetValue_Axis(Rewired.Data.Mapping.HardwareJoystickMap.Platform_SDL2_Base.Axis axis) {
            if(axis.sourceType == HardwareElementSourceTypeWithHat.Axis) { // Axis
                int sourceAxis = axis.sourceAxis;
                if(sourceAxis < 0 || sourceAxis >= hardwareAxisCount || sourceAxis >= maxAxes) return 0.0f;
                return sdlJoystick.GetAxisValue(sourceAxis);
            } else if(axis.sourceType == HardwareElementSourceTypeWithHat.Button) { // Button
                int sourceButton = axis.sourceButton;
                if(sourceButton < 0 || sourceButton >= hardwareButtonCount || sourceButton >= maxButtons) return 0.0f;
                bool value = sdlJoystick.IsButtonPressed(sourceButton);
                if(!value) return 0.0f;
                // Example: a pressed button whose contribution is Negative yields -1.
                return axis.buttonAxisContribution == Pole.Positive ? 1.0f : -1.0f;
            } else if(axis.sourceType == HardwareElementSourceTypeWithHat.Hat) { // Hat
                int sourceHat = axis.sourceHat;
                if(sourceHat < 0 || sourceHat >= hardwareHatCount || sourceHat >= maxHats) return 0.0f;
                int hatValue = sdlJoystick.GetHatValue(sourceHat);
                // A negative hat value means centred.
                if(hatValue < 0) return 0.0f; // neutral position
                float value;
                if(axis.sourceHatDirection == AxisDirection.Vertical) value = ConvertSDL2HatDirectionToValue(hatValue, AxisDirection.Vertical);
                else value = ConvertSDL2HatDirectionToValue(hatValue, AxisDirection.Horizontal);
                // Example: with range Positive, a hat pointing down on the vertical axis gives -1,
                // which is out of range, so 0 is returned.
                if(axis.sourceHatRange != AxisRange.Full) {
                    if(axis.sourceHatRange == AxisRange.Positive) { if(value < 0.0f) return 0.0f; } // not in desired range; return neutral
                    else { if(value > 0.0f) return 0.0f; } // not in desired range; return neutral
                }
                // Inversion applies to hat sources only.
                if(axis.invert) value *= -1.0f;
                return value;
            }
            return 0.0f;
        }

        /// <summary>
        /// Reads a button from one of three sources: a button or set of buttons, an axis past a
        /// dead zone in one direction, or a hat direction. Invalid indices return false.
        /// </summary>
        private bool GetValue_Button(Rewired.Data.Mapping.HardwareJoystickMap.Platform_SDL2_Base.Button button) {
            if(button.sourceType == HardwareElementSourceTypeWithHat.Button) { // Button/Button set
                // Any pressed button in the ignore list suppresses this button entirely.
                if(button.ignoreIfButtonsActive) { // skip if ignoreButtonsActive buttons are pressed
                    for(int j = 0; j < button.ignoreIfButtonsActiveButtons.Length; j++) {
                        if(sdlJoystick.IsButtonPressed(button.ignoreIfButtonsActiveButtons[j])) return false;
                    }
                }
                // Every listed button must be pressed. An empty list leaves any false, so the
                // button reads as released.
                if(button.requireMultipleButtons) { // and set
                    bool any = false;
                    for(int j = 0; j < button.requiredButtons.Length; j++) {
                        if(!sdlJoystick.IsButtonPressed(button.requiredButtons[j])) return false;
                        any = true;
                    }
                    return any;
                } else {
                    int sourceButton = button.sourceButton;
                    if(sourceButton < 0 || sourceButton >= hardwareButtonCount || sourceButton >= maxButtons) return false;
                    return sdlJoystick.IsButtonPressed(sourceButton);
                }
            } else if(button.sourceType == HardwareElementSourceTypeWithHat.Axis) { // Axis
                int sourceAxis = button.sourceAxis;
                if(sourceAxis < 0 || sourceAxis >= hardwareAxisCount || sourceAxis >= maxAxes) return false;
                float value = sdlJoystick.GetAxisValue(sourceAxis);
                // Example: with a dead zone of 0.5, a value of 0.3 returns false, and a value of
                // -0.7 with pole Positive also returns false.
                if(Rewired.Utils.MathTools.Abs(value) <= button.axisDeadZone) return false;
                if(button.sourceAxisPole == Pole.Positive) { if(value < 0.0f) return false; }
                else { if(value > 0.0f) return false; }
                return true;
            } else if(button.sourceType == HardwareElementSourceTypeWithHat.Hat) { // Hat
                int sourceHat = button.sourceHat;
                if(sourceHat < 0 || sourceHat >= hardwareHatCount || sourceHat >= maxHats) return false;
                // Direction index n is n times 45 degrees clockwise from up, so Right is 2 and
                // Left is 6.
                switch(button.sourceHatDirection) {
                    case HatDirection.Up: return IsSDL2HatNearDirection(sdlJoystick.GetHatValue(sourceHat), 0, button.sourceHatType);
                    case HatDirection.UpRight: return IsSDL2HatNearDirection(sdlJoystick.GetHatValue(sourceHat), 1, button.sourceHatType);
                    case HatDirection.Right: return IsSDL2HatNearDirection(sdlJoystick.GetHatValue(sourceHat), 2, button.sourceHatType);
                    case HatDirection.DownRight: return IsSDL2HatNearDirection(sdlJoystick.GetHatValue(sourceHat), 3, button.sourceHatType);
                    case HatDirection.Down: return IsSDL2HatNearDirection(sdlJoystick.GetHatValue(sourceHat), 4, button.sourceHatType);
                    case HatDirection.DownLeft: return IsSDL2HatNearDirection(sdlJoystick.GetHatValue(sourceHat), 5, button.sourceHatType);
                    case HatDirection.Left: return IsSDL2HatNearDirection(sdlJoystick.GetHatValue(sourceHat), 6, button.sourceHatType);
                    case HatDirection.UpLeft: return IsSDL2HatNearDirection(sdlJoystick.GetHatValue(sourceHat), 7, button.sourceHatType);
                    default: break;
                }
            }
            return false;
        }

        /// <summary>
        /// The hat value is an angle in centidegrees, negative when centred. Eight-way hats need
        /// the exact angle. Four-way hats accept anything strictly within 9000 of the target, so
        /// Right (9000) also matches 4500 and 13500.
        /// </summary>
        private bool IsSDL2HatNearDirection(int hatValue, int directionIndex, HatType hatType) {
            // No hat position; no match
            if(hatValue < 0) return false;

            // Handle forced 4-way hats on unknown controllers
            if(hardwareMap.isUnknownController && !Rewired.Utils.InputTools.HandleForced4WayHatsOnUnknownControllers(directionIndex, ref hatType)) return false;

            // Angle in centidegrees of the target direction
            int targetDirection = 4500 * directionIndex;
            if(hatType == HatType.EightWay && hatValue != targetDirection) return false;

            // hatMax is the highest angle not treated as part of the wrap around up; dirTol is the
            // half-width of the accepted window.
            int hatMax;
            int dirTol;
            if(hatType == HatType.EightWay) {
                hatMax = 31500;
                dirTol = 4500;
            } else {
                hatMax = 27000;
                dirTol = 9000;
            }

            // Handle angles near the 0/360 degree origin point.
            if(directionIndex == 0 && hatValue > hatMax) hatValue -= 36000; // subtract 360 degrees, remapping this value to the negative start of the range so we can check it
            // Example: a four-way Up check with a hat at 31500 is first shifted to -4500, which
            // lies within the window from -9000 to 9000 and so matches.
            if(hatValue < targetDirection + dirTol && hatValue > targetDirection - dirTol) {
                return true;
            }
            return false;
        }

        // Converts the angle in centidegrees to a -1 to 1 scalar for the given axis direction
        private float ConvertSDL2HatDirectionToValue(int hatDirection, AxisDirection axis) {
            // Vertical: angles below 9000 or above 27000 give 1, angles between them give -1, and
            // exactly 9000 or 27000 give 0. Horizontal: angles from 0 to 18000 exclusive give 1,
            // angles above 18000 give -1, and exactly 0 or 18000 give 0.
            if(hatDirection < 0) return 0.0f;
            if(axis == AxisDirection.Vertical) {
                if(hatDirection > 27000 || hatDirection < 9000) return 1.0f;
                if(hatDirection < 27000 && hatDirection > 9000) return -1.0f;
                return 0.0f;
            } else {
                if(hatDirection > 0 && hatDirection < 18000) return 1.0f;
                if(hatDirection > 18000) return -1.0f;
                return 0.0f;
            }
        }

        /// <summary>
        /// Translates the SDL device kind; any kind not listed maps to Unknown.
        /// </summary>
        private ControlDeviceType GetControlDeviceType(ControllerKind sdl2ControllerType) {
            switch(sdl2ControllerType) {
                case ControllerKind.Joystick: return ControlDeviceType.Joystick;
                case ControllerKind.Gamepad: return ControlDeviceType.GamePad;
                case ControllerKind.Keyboard: return ControlDeviceType.Keyboard;
                case ControllerKind.Mouse: return ControlDeviceType.Mouse;
                default: return ControlDeviceType.Unknown;
            }
        }

        #endregion
        #region Tools

        /// <summary>
        /// Asks the host for a map from this device's description. Maps flagged useSystemName take
        /// a normalized system name and gain localization keys built from pidVid and the product
        /// name. The map's counts then replace the provisional ones.
        /// </summary>
        private void CreateHardwareMap() {
            hardwareMap = getDefaultHardwareMapDelegate(GetControllerHWInfo());
            if(hardwareMap == null) { Logger.LogError("Default hardware map not found!"); return; }

            // Handle hardware maps that use the system name
            if(hardwareMap.useSystemName) {
                if(!string.IsNullOrEmpty(systemName)) {
                    // Example: "Pad  \t Two " becomes "Pad Two " here and "Pad Two" after Trim.
                    string mapName = System.Text.RegularExpressions.Regex.Replace(systemName, @"\s+", " "); // replace consecutive white space chars with a single space
                    mapName = mapName.Trim();
                    if(!string.IsNullOrEmpty(mapName)) hardwareMap.controllerName = mapName;
                }
                // Include a key referencing the PID/VID
                if(hardwareMap.deviceLocalizationInfo.parentKeys.Count > 0 && !string.IsNullOrEmpty(hardwareMap.deviceLocalizationInfo.parentKeys[0])) {
                    string parentKey0 = hardwareMap.deviceLocalizationInfo.parentKeys[0];
                    // Lowercase hex, four digits each. For example, vendor 0x1 and product 0xAB
                    // give "0001:00ab".
                    string pidVidKey = string.Format("{0}:{1}", sdlJoystick.pidVid.vendorId.ToString("x4"), sdlJoystick.pidVid.productId.ToString("x4"));
                    // Inserted at index 0 and the product-name key at index 1, so the list becomes
                    // pidVid key, product key, then the original keys.
                    hardwareMap.deviceLocalizationInfo.InsertParentKey(0, Rewired.Internal.Localization.LocalizationManager.AppendToKeyAsPath(parentKey0, pidVidKey));
                    if(!string.IsNullOrEmpty(sdlJoystick.productName)) {
                        hardwareMap.deviceLocalizationInfo.InsertParentKey(1, Rewired.Internal.Localization.LocalizationManager.AppendToKeyAsPath(parentKey0, sdlJoystick.productName));
                    }

                    // Additional identifying information: joystick name and PID/VID
                    if(!string.IsNullOrEmpty(sdlJoystick.productName)) {
                        // Without a product name, only the bracketed pidVid key is used.
                        hardwareMap.deviceLocalizationInfo.additionalIdentifyingInformation = string.Format("{0} [{1}]", sdlJoystick.productName, pidVidKey);
                    } else {
                        hardwareMap.deviceLocalizationInfo.additionalIdentifyingInformation = string.Format("[{0}]", pidVidKey);
                    }
                }
            }
            // These counts govern the cache array sizes and the checks in HandleElement.
            axisCount = hardwareMap.axisCount;
            buttonCount = hardwareMap.buttonCount;
        }

        /// <summary>
        /// Concatenates platform, input source, product name, product id and product guid, then
        /// formats the result as the hardware identifier.
        /// </summary>
        private string CreateHardwareIdentifierString() {
            return Rewired.Utils.InputTools.FormatHardwareIdentifierString(
                string.Format("{0}{1}{2}{3}{4}",
                    ReInput.currentPlatform.ToString(),
                    sdlJoystick.inputSource,
                    productName,
                    productId,
                    pidVid.ToProductGuid()
                ));
        }

        /// <summary>
        /// Copies this wrapper's hardware description into hwInfo; the product name also fills the
        /// Bluetooth device name.
        /// </summary>
        private void InsertControllerDeviceInfo(BridgedControllerHWInfo hwInfo) {
            hwInfo.inputManagerSource = InputSource.SDL2_Linux;
            hwInfo.inputSource = sdlJoystick.inputSource;
            hwInfo.deviceType = GetControlDeviceType(deviceKind);
            hwInfo.hardwareIdentifier = CreateHardwareIdentifierString();
            hwInfo.hardwareAxisCount = hardwareAxisCount;
            hwInfo.hardwareButtonCount = hardwareButtonCount;
            hwInfo.hardwareHatCount = hardwareHatCount;
            hwInfo.hw_productName = productName;
            hwInfo.hw_deviceGuid = _instanceGuid;
            hwInfo.hw_productId = productId;
            hwInfo.hw_pidVid = pidVid;
            hwInfo.hw_isBluetoothDevice = isBluetoothDevice;
            hwInfo.hw_bluetoothDeviceName = productName;
            hwInfo.hw_systemDeviceName = systemName;
            hwInfo.hw_supportsVibration = supportsVibration;
            hwInfo.hw_isSDL2Gamepad = sdlJoystick.deviceKind == ControllerKind.Gamepad;
            hwInfo.hw_localVibrationMotorCount = localVibrationMotorCount;
        }

        /// <summary>
        /// Fills the shared device fields first, then the bridged-only fields, including a back
        /// reference to this wrapper.
        /// </summary>
        private void InsertBridgedControllerInfo(BridgedController bridgedController) {
            InsertControllerDeviceInfo(bridgedController);
            bridgedController.sourceJoystick = this;
            bridgedController.gameHardwareMap = hardwareMap.ToGameHardwareControllerMap();
            bridgedController.instanceName = productName;
            bridgedController.productName = productName;
            bridgedController.axisCount = axisCount;
            bridgedController.buttonCount = buttonCount;
            bridgedController.unknownControllerHats = CreateUnknownControllerHats();
            bridgedController.controllerTypeGuid = controllerTypeGuid;
            bridgedController.controllerExtension = extension;
        }

        /// <summary>
        /// Clears every cached button and axis value.
        /// </summary>
        private void ZeroSyncData() {
            for(int i = 0; i < buttonCount; i++) {
                buttonValues[i] = false;
            }
            for(int i = 0; i < axisCount; i++) {
                axisValues[i] = 0.0f;
            }
        }

        // Unknown controllers get default hats
        private UnknownControllerHat[] CreateUnknownControllerHats() {
            // Only unknown controllers get default hats; mapped controllers return null.
            if(!isUnknownController) return null;
            var hats = new UnknownControllerHat[2];
            for(int i = 0; i < 2; i++) {
                // Hat 0 uses buttons 128 to 135 and hat 1 uses buttons 136 to 143, eight buttons
                // for each.
                int startIndex = 128 + i * 8;
                var directions = new UnknownControllerHat.HatButtons(new int[] { startIndex, startIndex + 1, startIndex + 2, startIndex + 3, startIndex + 4, startIndex + 5, startIndex + 6, startIndex + 7 });
                hats[i] = new UnknownControllerHat(directions);
            }
            return hats;
        }

        #endregion

        /// <summary>
        /// Ascending comparers used by List.Sort; equal keys compare as 0.
        /// </summary>
        public static int CompareByInputManagerId(Sdl2Joystick a, Sdl2Joystick b) {
            if(a._inputManagerId < b._inputManagerId) return -1;
            else if(a._inputManagerId > b._inputManagerId) return 1;
            return 0;
        }

        public static int CompareBySortIndex(Sdl2Joystick a, Sdl2Joystick b) {
            if(a.sortIndex < b.sortIndex) return -1;
            else if(a.sortIndex > b.sortIndex) return 1;
            return 0;
        }
    }

    /// <summary>
    /// Remembers controllers seen across rebuilds, with their ids, guids and hardware counts.
    /// Entries are removed only when another entry takes the same Rewired id or instance guid.
    /// </summary>
    private class JoystickRegistry {
        private List<RegistryEntry> entries;

        public JoystickRegistry() {
            entries = new List<RegistryEntry>();
        }

        /// <summary>
        /// Updates the first entry that matches exactly, or appends a new one. Any other entry with
        /// the same Rewired id or instance guid is then removed, so after the call that id and guid
        /// appear in only this entry.
        /// </summary>
        public void AddOrUpdate(Sdl2Joystick controllerInfo) {
            if(controllerInfo == null) return;

            // Update an existing entry if one matches exactly
            for(int count = entries.Count, i = 0; i < count; i++) {
                if(entries[i].Matches(controllerInfo, MatchType.Exact)) {
                    entries[i].rewiredId = controllerInfo.rewiredId;
                    entries[i].instanceGuid = controllerInfo._instanceGuid;
                    entries[i].persistentGuid = controllerInfo._persistentGuid;
                    entries[i].inputManagerId = controllerInfo.inputManagerId;
                    entries[i].axisCount = controllerInfo.hardwareAxisCount;
                    entries[i].buttonCount = controllerInfo.hardwareButtonCount;
                    entries[i].hatCount = controllerInfo.hardwareHatCount;
                    // Example: if an entry for Rewired id 3 now matches a controller that took id
                    // 5, another entry still holding id 5 is removed.
                    ClearOldValues(controllerInfo.rewiredId, controllerInfo._instanceGuid, i);
                    return;
                }
            }

            // Create a new entry
            entries.Add(new RegistryEntry() {
                rewiredId = controllerInfo.rewiredId,
                instanceGuid = controllerInfo._instanceGuid,
                persistentGuid = controllerInfo._persistentGuid,
                inputManagerId = controllerInfo.inputManagerId,
                axisCount = controllerInfo.hardwareAxisCount,
                buttonCount = controllerInfo.hardwareButtonCount,
                hatCount = controllerInfo.hardwareHatCount
            });
            // The new entry is last, so its index is Count - 1.
            ClearOldValues(controllerInfo.rewiredId, controllerInfo._instanceGuid, entries.Count - 1);
        }

        /// <summary>
        /// Returns true if any entry matches at the given level.
        /// </summary>
        public bool ContainsMatch(Sdl2Joystick controllerInfo, MatchType matchType) {
            for(int count = entries.Count, i = 0; i < count; i++) {
                if(entries[i].Matches(controllerInfo, matchType)) return true;
            }
            return false;
        }

        /// <summary>
        /// Lazy: entries are tested as the caller enumerates, so the list must not change until
        /// enumeration ends.
        /// </summary>
        public IEnumerable<RegistryEntry> FindMatches(Sdl2Joystick controllerInfo, MatchType matchType) {
            for(int count = entries.Count, i = 0; i < count; i++) {
                if(entries[i].Matches(controllerInfo, matchType)) yield return entries[i];
            }
        }

        /// <summary>
        /// Removes other entries with the same Rewired id or instance guid
        /// </summary>
        private void ClearOldValues(int rewiredId, Guid instanceGuid, int skipIndex) {
            // Go in reverse to remove values
            for(int i = entries.Count - 1; i >= 0; i--) {
                // Walking backwards means removals happen at or after the current position.
                // skipIndex can therefore still be compared by plain index until the walk passes
                // it.
                if(i != skipIndex && (entries[i].rewiredId == rewiredId || entries[i].instanceGuid == instanceGuid)) {
                    entries.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// A snapshot of one controller as last recorded, holding its ids, guids and raw hardware
        /// counts.
        /// </summary>
        public class RegistryEntry {
            public int rewiredId;
            public Guid instanceGuid;
            public Guid persistentGuid;
            public int inputManagerId;
            public int axisCount;
            public int buttonCount;
            public int hatCount;

            // Test for match
            public bool Matches(Sdl2Joystick controllerInfo, MatchType matchType) {
                // A shared Rewired id matches at either level, before any count check.
                if(controllerInfo.rewiredId == rewiredId) return true; // always match previously assigned controllers
                if(axisCount != controllerInfo.hardwareAxisCount) return false;
                if(buttonCount != controllerInfo.hardwareButtonCount) return false;
                if(hatCount != controllerInfo.hardwareHatCount) return false;
                // Both levels need equal axis, button and hat counts. Exact then compares instance
                // guids; Approximate compares persistent guids.
                if(matchType == MatchType.Exact) return instanceGuid == controllerInfo._instanceGuid;
                if(matchType == MatchType.Approximate) return persistentGuid == controllerInfo._persistentGuid;
                return false;
            }
        }

        /// <summary>
        /// Exact compares instance guids and Approximate compares persistent guids.
        /// </summary>
        public enum MatchType {
            Exact = 0,
            Approximate = 1
        }
    }
}
