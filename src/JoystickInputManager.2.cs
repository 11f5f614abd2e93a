/*
 * Runs the HID joystick side of the input manager. It creates a RewiredInputSource, wraps each
 * joystick the source reports in a JoystickDevice, and keeps that list in joysticks with
 * joystickCount entries. Initialize must run before Update, because it creates the registry and
 * makes the first scan. Device-change notifications only set refreshRequired; the next Update
 * rescans if the set of instance GUIDs differs, then reads every device. Each scan rebuilds the
 * list, passes earlier ids to matching devices through the previous list and the registry, and
 * raises disconnect events before connect events.
 */
using System.Collections.Generic; //required

internal partial class JoystickInputManager : Rewired.PlatformInputManager {
    /// <summary>
    /// Created in the constructor; every call on it is null-checked.
    /// </summary>
    private Rewired.Interfaces.IInputSource source; // InputSource

    /// <summary>
    /// Rebuilt from scratch on every scan and left sorted by inputManagerId; null until Initialize
    /// scans.
    /// </summary>
    private System.Collections.Generic.List<JoystickInputManager.JoystickDevice> joysticks;

    /// <summary>
    /// Number of devices added by the last scan; UpdateJoysticks and UpdateControllerData loop only
    /// this far.
    /// </summary>
    private int joystickCount;

    //----

    private JoystickRegistry registry;

    /// <summary>
    /// Set by device-change notifications and cleared by RefreshJoysticks, so several changes
    /// before one Update cause at most one rescan.
    /// </summary>
    private bool refreshRequired;

    /// <summary>
    /// Created once so GetInputDataUpdateDelegate returns the same delegate instance on every call.
    /// </summary>
    private System.Action<int, Rewired.ControllerDataUpdater> inputDataUpdateDelegate;

    //----

    private Rewired.PlatformInputManager primaryManager;

    //----

    private readonly bool handlesJoysticks;
    private readonly bool handlesUnifiedMouse;
    private readonly bool handlesUnifiedKeyboard;
    private readonly System.Func<Rewired.BridgedControllerHWInfo, Rewired.HardwareJoystickMap_InputManager> getHardwareJoystickMap;
    /// <summary>
    /// Supplies a fresh rewiredId for each device that no earlier device or registry record claims.
    /// </summary>
    private readonly System.Func<int> newJoystickIdProvider;

    //================================================
    // Constructors
    //================================================

    public JoystickInputManager(
        Rewired.Data.ConfigVars configVars,
        System.Func<Rewired.BridgedControllerHWInfo, Rewired.HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager,
        System.Func<int> getNewJoystickId,
        bool handleJoysticks,
        bool handleUnifiedMouse,
        bool handleUnifiedKeyboard,
        bool useCustomDrivers
    ) {
        // If setup fails, OnDestroy releases what was already created before the exception is
        // thrown again.
        try {

            getHardwareJoystickMap = getHardwareJoystickMap_InputManager;
            newJoystickIdProvider = getNewJoystickId;
            handlesJoysticks = handleJoysticks;
            handlesUnifiedMouse = handleUnifiedMouse;
            handlesUnifiedKeyboard = handleUnifiedKeyboard;
            // This manager reports itself as the primary manager.
            primaryManager = this;

            source = new RewiredInputSource(configVars.updateLoop, handleJoysticks, handleUnifiedMouse, handleUnifiedKeyboard, useCustomDrivers);

            inputDataUpdateDelegate = UpdateControllerData;

            // Subscribed last, so OnDeviceChanged can rely on the fields above being set.
            if (source != null) source.DeviceChangedEvent += OnDeviceChanged;

        } catch (System.Exception e) {
            OnDestroy();
            throw e;
        }
    }

    //================================================
    // Public Methods
    //================================================

    // PlatformInputManager

    [Rewired.CustomObfuscation(rename = false)]
    public override int deviceCount {
        get { return joystickCount; }
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override Rewired.PlatformInputManager primaryInputManager {
        get { return primaryManager; }
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override Rewired.Interfaces.IInputSource inputSource {
        get { return source; }
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override Rewired.InputSource inputSourceType {
        get { return Rewired.InputSource.HID; }
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override void Initialize() {
        // The registry and the first scan exist only when joysticks are handled; Update returns
        // early otherwise, so they are never touched.
        if (handlesJoysticks) {
            registry = new JoystickRegistry();
            ScanJoysticks();
        }
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override void Update(Rewired.UpdateLoopType updateLoop) {
        // source.Update runs even when joysticks are not handled. After that the order matters:
        // refresh before UpdateDevices so a rescan's devices are updated in the same call, then
        // each wrapper reads its joystick, then UpdateFinished.
        if (source != null) source.Update();

        if (!handlesJoysticks) return;

        if (refreshRequired) RefreshJoysticks();

        if (source != null) source.UpdateDevices(updateLoop);

        UpdateJoysticks();

        if (source != null) source.UpdateFinished();
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override void OnDestroy() {

        // Releases each wrapped HID joystick before disposing the source; the null checks allow a
        // call from the constructor's failure path, when joysticks is still null.
        if (joysticks != null) {

            int counter = joysticks.Count;
            for (int i = 0; i < counter; i++) {
                if (joysticks[i] == null) continue;

                JoystickBase joystick = joysticks[i].joystick;
                if (joystick != null) ((HidJoystick)joystick).Unacquire();
            }
        }

        if (source != null) source.Dispose();
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override System.Action<int, Rewired.ControllerDataUpdater> GetInputDataUpdateDelegate() {
        return inputDataUpdateDelegate;
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override void UpdateControllerData(int inputManagerId, Rewired.ControllerDataUpdater data) {
        // Finds the device by inputManagerId with a linear search. An unknown id leaves data
        // untouched, and FillData throws if the element counts differ.
        if (!handlesJoysticks) return;
        for (int i = 0; i < joystickCount; i++) {
            if (joysticks[i].inputManagerId != inputManagerId) continue;
            joysticks[i].FillData(data);
            break;
        }
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override void SystemDeviceConnected() {
        // Only flags a rescan; the work happens in the next Update.
        if (handlesJoysticks) refreshRequired = true;
        if (_SystemDeviceConnectedEvent != null) _SystemDeviceConnectedEvent();
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override void SystemDeviceDisconnected() {
        if (handlesJoysticks) refreshRequired = true;
        if (_SystemDeviceDisconnectedEvent != null) _SystemDeviceDisconnectedEvent();
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override void SetUnityJoystickId(int joystickId, int unityJoystickId) {
        // Does nothing in either case.
        if (!handlesJoysticks) return;
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override Rewired.Interfaces.IUnifiedMouseSource GetUnifiedMouseSource() {
        // Returns null whatever handlesUnifiedMouse was set to.
        return null;
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override Rewired.Interfaces.IUnifiedKeyboardSource GetUnifiedKeyboardSource() {
        return null;
    }

    //================================================
    // Private Methods
    //================================================

    private void ScanJoysticks() {
        ScanJoysticks(GetDevices());
    }

    /// <summary>
    /// Builds a fresh wrapper for every non-null device, including ones already known, and lets
    /// AssignJoystickIds carry earlier ids over; the old list is kept only for matching and change
    /// events.
    /// </summary>
    private void ScanJoysticks(System.Collections.Generic.IList<JoystickBase> devices) {

        int addedCount = 0;
        System.Collections.Generic.List<JoystickInputManager.JoystickDevice> previousJoysticks = joysticks;
        int previousCount = joystickCount;
        joysticks = new System.Collections.Generic.List<JoystickInputManager.JoystickDevice>();
        int foundCount = devices.Count;

        for (int i = 0; i < foundCount; i++) {

            if (devices[i] == null) continue;

            // The cast throws if the source returns a joystick that is not a HidJoystick.
            HidJoystick hidJoystick = (HidJoystick)devices[i];

            // Add new joystick

            JoystickInputManager.JoystickDevice device = new JoystickInputManager.JoystickDevice(getHardwareJoystickMap);

            device.joystick = hidJoystick;
            device.deviceInstanceGuid = hidJoystick.vBQQhYiQSpONpdjgbAUjiyLwolO;
            // instanceName and productName are read from the same property.
            device.instanceName = hidJoystick.BOjNKWeuDGAgBEGoMFtgHDGThmdI;

            // Joystick info

            device.productName = hidJoystick.BOjNKWeuDGAgBEGoMFtgHDGThmdI;
            device.systemDeviceName = hidJoystick.RNhvvIxnISnMrQqgzBFRhoKhpwMX;
            device.pidVid = hidJoystick.qCsipQPgcUghbxaoJbvXGsSxaVPS;
            device.productId = hidJoystick.GQoFsVdcbtSHisxsXneySDVgtSl;
            device.productVersion = hidJoystick.SKYauSbHqYCxtwwozOLsFBvHQKl;
            device.deviceKind = hidJoystick.hSZoQchaGRMADJZasElUrNwggIKC;
            device.sortIndex = hidJoystick.sWsDchmknpiXveuCsNfraDxIQSx;

            device.hardwareAxisCount = hidJoystick.hXSejGHYAuFOkjPeeVajbueuSDSm;
            device.hardwareButtonCount = hidJoystick.kNZvQHLHdmSxknhnfeJLVgpxjwr;
            device.hardwareHatCount = hidJoystick.IdXBgcBugcMWfvsnlOaUdOWkQkmf;
            device.isBluetooth = hidJoystick.bPcdzBXtOdLyYlhjVsSJBcNuhEAj;
            device.supportsVibration = hidJoystick.lJXNKigQrRReFlidJiYGDYfnrHba;

            device.localVibrationMotorCount = hidJoystick.LNSVidbdLIidTvOxjfLbHUGEcQo;
            device.@extension = hidJoystick.nPNotRdwUOiqstqaNzpqqLwZyDv;

            // Acquired before InitializeHardware, whose final Update reads the joystick.
            hidJoystick.Acquire();

            device.InitializeHardware();

            joysticks.Add(device);

            addedCount++;
        }

        joystickCount = addedCount;

        // Must run before the info and change events so every device carries its final ids.
        AssignJoystickIds(previousCount, addedCount, previousJoysticks, joysticks);

        if(_UpdateControllerInfoEvent != null) {
            // Indexes the list after AssignJoystickIds has sorted it, so these events follow
            // inputManagerId order.
            for(int i=0;i<addedCount;i++) _UpdateControllerInfoEvent(new Rewired.UpdateControllerInfoEventArgs(joysticks[i]));
        }

        // Disconnect events come first, for old devices whose instance GUID is absent from the new
        // list; connect events follow for new devices absent from the old list. On the first scan
        // the old list is null, so only connect events fire.
        RaiseChangeEvents(previousJoysticks, joysticks, false);
        RaiseChangeEvents(joysticks, previousJoysticks, true);
    }

    private void UpdateJoysticks() {
        for (int i = 0; i < joystickCount; i++) {
            JoystickInputManager.JoystickDevice device = joysticks[i];
            if (device == null) continue;
            device.Update();
        }
    }

    //------------- 

    private System.Collections.Generic.IList<JoystickBase> GetDevices() {
        return source.GetJoysticks<JoystickBase>();
    }

    private void AssignJoystickIds(int previousCount, int currentCount, List<JoystickInputManager.JoystickDevice> previous, List<JoystickInputManager.JoystickDevice> current) {

        // Sorting by sortIndex first lets lower-index devices claim matches and the lowest free
        // ids first.
        if (currentCount > 0) current.Sort(JoystickInputManager.JoystickDevice.CompareBySortIndex);

        bool hasPrevious = (previousCount > 0) && (currentCount > 0);

        if (hasPrevious) {

            // Exact instance GUID matches run over all devices before hash matches, so a weaker
            // hash match cannot take an earlier device that another device matches exactly.
            MatchPreviousJoysticks(currentCount, current, previousCount, previous, JoystickInputManager.JoystickRegistry.JoystickMatchKind.ByInstanceGuid);
            MatchPreviousJoysticks(currentCount, current, previousCount, previous, JoystickInputManager.JoystickRegistry.JoystickMatchKind.ByHardwareHash);
        }

        // Devices still unassigned are then looked up in the registry, again instance GUID before
        // hash.
        MatchRegisteredJoysticks(currentCount, current, JoystickRegistry.JoystickMatchKind.ByInstanceGuid);
        MatchRegisteredJoysticks(currentCount, current, JoystickRegistry.JoystickMatchKind.ByHardwareHash);

        // Any device still unassigned gets the lowest free inputManagerId, a new rewiredId and a
        // registry record; for example, with ids 0 and 2 taken, the next device gets 1.
        for (int i = 0; i < currentCount; i++) {
            JoystickInputManager.JoystickDevice device = current[i];
            if (device != null) {
                if (device.inputManagerId < 0) {
                    device.inputManagerId = GetFreeInputManagerId(current);
                    device.rewiredId = newJoystickIdProvider();
                    registry.AddOrUpdate(device);
                }
            }
        }

        // The final order is by inputManagerId, which UpdateControllerData and the event loops
        // then follow.
        current.Sort(JoystickInputManager.JoystickDevice.CompareByRewiredId);
    }

    private bool IsInputManagerIdFree(List<JoystickInputManager.JoystickDevice> devices, int id) {
        int count = devices.Count;
        for (int i = 0; i < count; i++) {
            if (devices[i] != null) {
                if (devices[i].inputManagerId == id) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the smallest non-negative id that no non-null device uses; ids {0, 1, 3} yield 2.
    /// Each candidate rescans the list, so the cost grows with the square of the device count.
    /// </summary>
    private int GetFreeInputManagerId(List<JoystickInputManager.JoystickDevice> devices) {
        int id = 0;
        for(;;) {
            bool inUse = false;
            int count = devices.Count;
            for (int i = 0; i < count; i++) {
                if (devices[i] != null) {
                    if (devices[i].inputManagerId == id) {
                        inUse = true;
                        break;
                    }
                }
            }

            if (!inUse) {
                break;
            }

            id++;
        }
        return id;
    }

    private bool ContainsRewiredId(List<JoystickInputManager.JoystickDevice> devices, int rewiredId) {
        // A null list holds nothing.
        if (devices == null) return false;

        int count = devices.Count;
        for (int i = 0; i < count; i++) {
            if (devices[i].rewiredId == rewiredId) return true;
        }
        return false;
    }

    private void MatchPreviousJoysticks(int currentCount, List<JoystickInputManager.JoystickDevice> current, int previousCount, List<JoystickInputManager.JoystickDevice> previous, JoystickInputManager.JoystickRegistry.JoystickMatchKind matchKind) {

        // Instance matching needs score 2 from CompareIdentity; hash matching accepts 1 or better.
        int requiredScore = matchKind == JoystickInputManager.JoystickRegistry.JoystickMatchKind.ByInstanceGuid ? 2 : 1; // an instance guid match must be exact

        for (int i = 0; i < currentCount; i++) {

            JoystickInputManager.JoystickDevice device = current[i];
            if (device == null) continue;
            if (device.inputManagerId >= 0) continue;

            for (int j = 0; j < previousCount; j++) {

                JoystickInputManager.JoystickDevice previousDevice = previous[j];
                if (previousDevice == null) continue;

                // An earlier device whose rewiredId a current device already holds is skipped, so
                // no id is handed out twice.
                if (ContainsRewiredId(current, previousDevice.rewiredId)) continue;

                if (device.CompareIdentity(previousDevice) >= requiredScore) {
                    // The first earlier device that scores high enough wins; its ids and last
                    // values move over, and the registry is updated.
                    device.CopyFrom(previousDevice);
                    registry.AddOrUpdate(device);
                    break;
                }
            }
        }
    }

    private void MatchRegisteredJoysticks(int count, List<JoystickInputManager.JoystickDevice> devices, JoystickInputManager.JoystickRegistry.JoystickMatchKind matchKind) {
        for (int i = 0; i < count; i++) {

            JoystickInputManager.JoystickDevice device = devices[i];
            if (device == null) continue;
            if (device.inputManagerId >= 0) continue;

            JoystickInputManager.JoystickRegistry.JoystickRecord match = null;
            // Takes the first registry match that has a non-negative inputManagerId2 and whose
            // rewiredId2 no current device holds.
            foreach (JoystickInputManager.JoystickRegistry.JoystickRecord record in registry.FindMatches(device, matchKind)) {
                if (record.inputManagerId2 < 0) continue;

                if (!ContainsRewiredId(devices, record.rewiredId2)) {
                    match = record;
                    break;
                }
            }

            if (match == null) continue;

            int id = match.inputManagerId2;
            // If another device already holds the recorded inputManagerId, a free one is chosen
            // and written back into the record; for example, a recorded 0 that is taken becomes 1
            // when 1 is free.
            if (!IsInputManagerIdFree(devices, id)) {
                id = GetFreeInputManagerId(devices);
                match.inputManagerId2 = id;
            }

            device.inputManagerId = id;
            device.rewiredId = match.rewiredId2;

            registry.AddOrUpdate(device);
        }
    }

    /// <summary>
    /// Rescans only when the set of instance GUIDs has changed; the flag clears either way.
    /// </summary>
    private void RefreshJoysticks() {

        System.Collections.Generic.IList<JoystickBase> devices = GetDevices();

        if (HasDeviceListChanged(devices)) {
            ScanJoysticks(devices);
        }

        refreshRequired = false;
    }

    /// <summary>
    /// Compares both directions by instance GUID: a reported device not in the list means an
    /// addition, and a listed joystick absent from the devices means a removal. The same GUIDs in a
    /// different order count as no change.
    /// </summary>
    private bool HasDeviceListChanged(System.Collections.Generic.IList<JoystickBase> devices) {

        int count;

        count = devices.Count;
        for (int i = 0; i < count; i++) {
            if (devices[i] != null && !ContainsJoystick(((HidJoystick)devices[i]).vBQQhYiQSpONpdjgbAUjiyLwolO)) return true; // added
        }

        count = joysticks.Count;
        for (int i = 0; i < count; i++) {
            if (joysticks[i] != null && !ContainsDevice(devices, joysticks[i].deviceInstanceGuid)) return true; // removed
        }

        return false;
    }

    private bool ContainsJoystick(System.Guid instanceGuid) {

        int count = joysticks.Count;
        for (int i = 0; i < count; i++) {
            if (joysticks[i]==null) continue;

            if (joysticks[i].deviceInstanceGuid == instanceGuid) return true;
        }

        return false;
    }

    private bool ContainsDevice(IList<JoystickBase> devices, System.Guid instanceGuid) {

        for (int i = 0; i < devices.Count; i++) {
            if (devices[i] == null) continue;

            if (((HidJoystick)devices[i]).vBQQhYiQSpONpdjgbAUjiyLwolO == instanceGuid) return true;
        }

        return false;
    }

    /// <summary>
    /// Raises one event for each non-null device in source whose instance GUID is not in other; a
    /// null other raises one for every device.
    /// </summary>
    private void RaiseChangeEvents(System.Collections.Generic.List<JoystickInputManager.JoystickDevice> source, System.Collections.Generic.List<JoystickInputManager.JoystickDevice> other, bool connected) {

        if (source == null) return;

        int count1 = 0;
        int count2 = 0;
        count1 = source.Count;

        if (other != null) count2 = other.Count;

        JoystickInputManager.JoystickDevice otherDevice;

        for (int i = 0; i < count1; i++) {

            JoystickInputManager.JoystickDevice device = source[i];
            if (device == null) continue;

            bool found = false;

            for (int j = 0; j < count2; j++) {

                otherDevice = other[j];
                if (otherDevice == null) continue;

                if (device.deviceInstanceGuid == otherDevice.deviceInstanceGuid) {
                    found = true;
                    break;
                }
            }

            if (!found) {
                RaiseDeviceEvent(device, connected);
            }
        }
    }

    /// <summary>
    /// Connected events carry a full BridgedController; disconnected ones carry only the rewiredId.
    /// </summary>
    private void RaiseDeviceEvent(JoystickInputManager.JoystickDevice device, bool connected) {
        if (connected) {
            if (_DeviceConnectedEvent != null) _DeviceConnectedEvent(device.ToBridgedController());
        } else {
            if (_DeviceDisconnectedEvent != null) _DeviceDisconnectedEvent(device.ToControllerDisconnectedEventArgs());
        }
    }

    /// <summary>
    /// Every change from the source goes through SystemDeviceConnected, so it also raises the
    /// system-connected event.
    /// </summary>
    private void OnDeviceChanged() {
        if (handlesJoysticks) refreshRequired = true;
        SystemDeviceConnected();
    }
}
