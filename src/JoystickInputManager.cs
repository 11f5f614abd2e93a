/*
 * Tracks game controllers from a Rewired input source and wraps each non-null source gamepad in a
 * JoystickDevice. Each device maps raw axes, buttons and hats through a hardware map and copies
 * the results into Rewired's ControllerDataUpdater on request. A device change only sets a flag,
 * and the next Update rebuilds the list. AssignIds then gives each device an inputManagerId and
 * rewiredId, trying in turn the previous list, the ids kept in JoystickRegistry, and fresh ids.
 * Connect and disconnect events come from comparing instance guids of the old and new lists.
 * Initialize must run first when joysticks are processed, because it creates the registry and the
 * first list that rebuilds depend on.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Rewired;
using Rewired.Data;
using Rewired.Interfaces;
using Rewired.Data.Mapping;
using Rewired.Utils;
using Rewired.Internal.Localization;

internal partial class JoystickInputManager : PlatformInputManager {

    /// <summary>
    /// Source of raw device state. It also raises DeviceChangedEvent and is disposed in OnDestroy.
    /// Update and OnDestroy check it for null, so a half-built instance can still be torn down.
    /// </summary>
    private IInputSource _inputSource;
    /// <summary>
    /// Current wrapped devices. Each device-list change builds a new list so the old one can be
    /// compared against it. After AssignIds the list is ordered by inputManagerId.
    /// </summary>
    private List<JoystickDevice> _joysticks;
    /// <summary>
    /// Number of non-null devices added in the last rebuild. Loops over _joysticks use this value
    /// rather than the list's Count.
    /// </summary>
    private int _joystickCount;
    /// <summary>
    /// Remembers the ids of devices seen earlier, so a device that returns after missing a rebuild
    /// can get its old ids back. It is created only in Initialize, and only when joysticks are
    /// processed.
    /// </summary>
    private JoystickRegistry _registry;
    /// <summary>
    /// Set by device-change notifications and consumed by the next Update, so every rebuild happens
    /// inside the update loop.
    /// </summary>
    private bool _deviceListChanged;
    /// <summary>
    /// Bound once to UpdateControllerData, so GetInputDataUpdateDelegate returns the same delegate
    /// instance on every call.
    /// </summary>
    private Action<int, ControllerDataUpdater> _inputDataUpdateDelegate;

    /// <summary>
    /// Set to this instance in the constructor and not changed afterwards.
    /// </summary>
    private PlatformInputManager _primaryInputManager;
    private readonly bool _processJoysticks;
    private readonly bool _useNativeMouse;
    private readonly bool _useNativeKeyboard;
    private readonly Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> _hardwareMapLookup;
    private readonly Func<int> _getNewRewiredId;

    /// <summary>
    /// Stores the options, creates the input source and subscribes to its device-change event.
    /// Devices are not enumerated here; that waits for Initialize.
    /// </summary>
    public JoystickInputManager(ConfigVars configVars, Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> hardwareMapLookup, Func<int> getNewRewiredId, bool processJoysticks, bool useNativeMouse, bool useNativeKeyboard, bool useEnhancedDeviceSupport) {
		try {
			_hardwareMapLookup = hardwareMapLookup;
			_getNewRewiredId = getNewRewiredId;
			_processJoysticks = processJoysticks;
			_useNativeMouse = useNativeMouse;
			_useNativeKeyboard = useNativeKeyboard;
			_primaryInputManager = this;
			_inputSource = new JoystickInputSource(configVars, processJoysticks, useNativeMouse, useNativeKeyboard, useEnhancedDeviceSupport);
			_inputDataUpdateDelegate = UpdateControllerData;
			_inputSource.DeviceChangedEvent += OnDeviceChanged;
		} catch (System.Exception) {
			// On any failure, releases whatever was created so far and then rethrows. OnDestroy
			// checks each field for null so that this partial teardown works.
			OnDestroy();
			throw;
		}
	}

		/// <summary>
		/// Reports the count from the last rebuild, so a newly plugged device is not counted until
		/// an Update has processed the change.
		/// </summary>
		public override int deviceCount {
			get { return _joystickCount; }
		}

		public override PlatformInputManager primaryInputManager {
			get { return _primaryInputManager; }
		}

		public override IInputSource inputSource {
			get { return _inputSource; }
		}

		public override InputSource inputSourceType {
			get { return InputSource.Linux; }
		}

		/// <summary>
		/// Creates the id registry and enumerates the initial devices. Each device gets a connect
		/// event, because there is no previous list to compare with. With joystick processing off,
		/// nothing is set up.
		/// </summary>
		[CustomObfuscation(rename = false)]
		public override void Initialize() {
			if (_processJoysticks) {
				_registry = new JoystickRegistry();
				InitializeJoysticks();
			}
		}

		[CustomObfuscation(rename = false)]
		public override void Update(UpdateLoopType updateLoop) {
			// The source is updated every frame, even when joysticks are not processed.
			if (_inputSource != null) {
				_inputSource.Update();
			}
			if (_processJoysticks) {
				// A pending device change is applied first, so this frame's polling uses the
				// rebuilt list. The per-frame order is: rebuild if flagged, UpdateDevices, poll
				// each JoystickDevice, then UpdateFinished.
				if (_deviceListChanged) {
					RefreshDevices();
				}
				if (_inputSource != null) {
					_inputSource.UpdateDevices(updateLoop);
				}
				UpdateJoysticks();
				if (_inputSource != null) {
					_inputSource.UpdateFinished();
				}
			}
		}

		/// <summary>
		/// Releases each wrapped device's source, then disposes the input source. Both steps skip
		/// nulls, so this also works after a failed constructor.
		/// </summary>
		[CustomObfuscation(rename = false)]
		public override void OnDestroy() {
			if (_joysticks != null) {
				for (int i = 0, iCount = _joysticks.Count; i < iCount; i++) {
					if (_joysticks[i] != null) {
						if (_joysticks[i].SourceJoystick != null) {
							_joysticks[i].SourceJoystick.ReleaseDevice();
						}
					}
				}
			}
			if (_inputSource != null) {
				((IDisposable)_inputSource).Dispose();
			}
		}

		[CustomObfuscation(rename = false)]
		public override Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate() {
			return _inputDataUpdateDelegate;
		}

		/// <summary>
		/// Finds the device whose inputManagerId equals the requested one by a linear scan and
		/// copies its values into data. With no match, data is left unchanged. FillData throws if
		/// the data object's axis or button count differs from the device's.
		/// </summary>
		[CustomObfuscation(rename = false)]
		public override void UpdateControllerData(int inputManagerId, ControllerDataUpdater data) {
			if (_processJoysticks == false) return;
			for (int i = 0; i < _joystickCount; i++) {
				if (_joysticks[i].inputManagerId == inputManagerId) {
					_joysticks[i].FillData(data);
					return;
				}
			}
		}

		/// <summary>
		/// Only flags the list as changed; the rebuild happens in the next Update. The event is
		/// raised whether or not joysticks are processed.
		/// </summary>
		[CustomObfuscation(rename = false)]
		public override void SystemDeviceConnected() {
			if (_processJoysticks) {
				_deviceListChanged = true;
			}
			if (_SystemDeviceConnectedEvent != null) {
				_SystemDeviceConnectedEvent();
			}
		}

		/// <summary>
		/// Same handling as SystemDeviceConnected, but raises the disconnected event.
		/// </summary>
		[CustomObfuscation(rename = false)]
		public override void SystemDeviceDisconnected() {
			if (_processJoysticks) {
				_deviceListChanged = true;
			}
			if (_SystemDeviceDisconnectedEvent != null) {
				_SystemDeviceDisconnectedEvent();
			}
		}

		[CustomObfuscation(rename = false)]
		public override void SetUnityJoystickId(int joystickId, int unityJoystickId) {
		}

		[CustomObfuscation(rename = false)]
		public override Rewired.Interfaces.IUnifiedMouseSource GetUnifiedMouseSource() {
			return null;
		}

		[CustomObfuscation(rename = false)]
		public override Rewired.Interfaces.IUnifiedKeyboardSource GetUnifiedKeyboardSource() {
			return null;
		}

		/// <summary>
		/// Builds the first list from the gamepads the source currently reports.
		/// </summary>
		private void InitializeJoysticks() {
			RebuildJoystickList(GetSourceJoysticks());
		}

		/// <summary>
		/// Replaces _joysticks with a new list built from sources, skipping nulls. It then assigns
		/// ids, reports controller info for each device, and raises disconnect events before
		/// connect events. Old and new devices are paired by instance guid, so a device present in
		/// both lists gets neither event.
		/// </summary>
		private void RebuildJoystickList(IList<IGamepadSource> sources) {
			int count = 0;
			// The old list is kept only for id matching and event comparison; its devices are not
			// released here.
			List<JoystickDevice> previousJoysticks = _joysticks;
			int previousCount = _joystickCount;
			_joysticks = new List<JoystickDevice>();
			for (int i = 0, iCount = sources.Count; i < iCount; i++) {
				if (sources[i] != null) {
					IGamepadSource source = sources[i];
					JoystickDevice joystick = new JoystickDevice(_hardwareMapLookup);
					joystick.SourceJoystick = source;
					joystick.InstanceGuid = source.DeviceInstanceGuid;
					joystick.PersistentGuid = source.DevicePersistentGuid;
					joystick.InstanceName = source.DeviceName;
					joystick.ProductName = source.DeviceName;
					joystick.SystemDeviceName = source.SystemName;
					joystick.PidVidInfo = source.DevicePidVid;
					joystick.ProductId = source.ProductId;
					joystick.HardwareVersion = source.HardwareVersion;
					joystick.DeviceKind = source.DeviceType;
					joystick.SortKey = source.SortOrder;
					joystick.HardwareAxisCount = source.AxisCount;
					joystick.HardwareButtonCount = source.ButtonCount;
					joystick.HardwareHatCount = source.HatCount;
					joystick.IsBluetooth = source.IsBluetoothDevice;
					joystick.SupportsVibration = source.SupportsVibration;
					joystick.LocalVibrationMotorCount = source.VibrationMotorCount;
					joystick.extension = source.ControllerExtension;
					// The source is reset before InitializeDevice, which loads the hardware map
					// and takes a first poll of the source.
					source.ResetDevice();
					joystick.SourceJoystick = source;
					joystick.InitializeDevice();
					_joysticks.Add(joystick);
					count++;
				}
			}
			_joystickCount = count;
			// AssignIds sorts _joysticks in place, so the info events below see the devices in
			// inputManagerId order.
			AssignIds(previousCount, count, previousJoysticks, _joysticks);
			for (int i = 0; i < count; i++) {
				if (_UpdateControllerInfoEvent != null) {
					_UpdateControllerInfoEvent(new UpdateControllerInfoEventArgs((IInputManagerJoystickPublic)_joysticks[i]));
				}
			}
			// The first call raises disconnect events for old devices missing from the new list.
			// The second raises connect events for new devices missing from the old list. On the
			// first build the old list is null, so only the second call fires, once per device.
			SendConnectionEvents(previousJoysticks, _joysticks, false);
			SendConnectionEvents(_joysticks, previousJoysticks, true);
		}

		/// <summary>
		/// Polls each device so its cached axis and button arrays are current before
		/// UpdateControllerData copies them out.
		/// </summary>
		private void UpdateJoysticks() {
			for (int i = 0; i < _joystickCount; i++) {
				JoystickDevice joystick = _joysticks[i];
				if (joystick == null) continue;
				joystick.Update();
			}
		}

		/// <summary>
		/// Any exception from the source is treated as an inactive device rather than passed on.
		/// </summary>
		private bool IsSourceActive(IDeviceSource device) {
			try {
				return device.IsDeviceActive();
			} catch {
				return false;
			}
		}

		private IList<IGamepadSource> GetSourceJoysticks() {
			return _inputSource.GetJoysticks<IGamepadSource>();
		}

		/// <summary>
		/// Assigns ids in passes of falling confidence, and each pass skips devices that already
		/// hold an inputManagerId of 0 or more. The passes are: exact then approximate match
		/// against the previous list, exact then approximate match against the registry, then fresh
		/// ids. Devices are visited in SortKey order, so when two could claim the same old ids, the
		/// one earlier in that order gets them.
		/// </summary>
		private void AssignIds(int previousCount, int count, List<JoystickDevice> previousJoysticks, List<JoystickDevice> joysticks) {
			if (count > 0) {
				joysticks.Sort(JoystickDevice.CompareBySortKey);
			}
			// Matching against the previous list is skipped on the first build and when no devices
			// remain.
			if (previousCount > 0 && count > 0) {
				MatchPreviousJoysticks(count, joysticks, previousCount, previousJoysticks, JoystickRegistry.MatchMode.Exact);
				MatchPreviousJoysticks(count, joysticks, previousCount, previousJoysticks, JoystickRegistry.MatchMode.Approximate);
			}
			MatchRegisteredJoysticks(count, joysticks, JoystickRegistry.MatchMode.Exact);
			MatchRegisteredJoysticks(count, joysticks, JoystickRegistry.MatchMode.Approximate);
			// Devices still unmatched get new ids. Example: if matching gave ids 0 and 2 to two
			// devices, a third device receives inputManagerId 1 and a new rewiredId from the
			// callback, and is then recorded in the registry.
			for (int i = 0; i < count; i++) {
				JoystickDevice joystick = joysticks[i];
				if (joystick == null || joystick.inputManagerId >= 0) continue;
				joystick.inputManagerId = GetNextFreeInputManagerId(joysticks);
				joystick.rewiredId = _getNewRewiredId();
				_registry.AddOrUpdate(joystick);
			}
			// List.Sort is not stable, so devices with equal inputManagerIds have no fixed
			// relative order.
			joysticks.Sort(JoystickDevice.CompareByInputManagerId);
		}

		private void ClearDuplicateInputManagerId(List<JoystickDevice> joysticks, int keepIndex, int inputManagerId) {
			for (int i = 0, iCount = joysticks.Count; i < iCount; i++) {
				if (i != keepIndex && joysticks[i] != null && joysticks[i].inputManagerId == inputManagerId) {
					joysticks[i].inputManagerId = -1;
				}
			}
		}

		private bool IsInputManagerIdFree(List<JoystickDevice> joysticks, int inputManagerId) {
			for (int i = 0, iCount = joysticks.Count; i < iCount; i++) {
				if (joysticks[i] != null && joysticks[i].inputManagerId == inputManagerId) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the lowest non-negative id not held by any device in the list. Unassigned
		/// devices hold -1 and never block an id. Example: held ids {0, 1, 3} give 2, and an empty
		/// list gives 0.
		/// </summary>
		private int GetNextFreeInputManagerId(List<JoystickDevice> joysticks) {
			int id = 0;
			while (true) {
				bool found = false;
				for (int i = 0, iCount = joysticks.Count; i < iCount; i++) {
					if (joysticks[i] != null && joysticks[i].inputManagerId == id) {
						found = true;
						break;
					}
				}
				if (!found) {
					return id;
				}
				id++;
			}
		}

		/// <summary>
		/// Prevents one old rewiredId from being handed to two devices in the same rebuild.
		/// </summary>
		private bool ContainsRewiredId(List<JoystickDevice> joysticks, int rewiredId) {
			if (joysticks == null) return false;
			for (int i = 0; i < joysticks.Count; i++) {
				if (joysticks[i].rewiredId == rewiredId) return true;
			}
			return false;
		}

		/// <summary>
		/// For each device still without an id, takes the first old device whose rewiredId is not
		/// yet claimed in the new list and whose MatchScore reaches minScore. It copies that
		/// device's ids and last input values and updates the registry.
		/// </summary>
		private void MatchPreviousJoysticks(int count, List<JoystickDevice> joysticks, int previousCount, List<JoystickDevice> previousJoysticks, JoystickRegistry.MatchMode mode) {
			// Exact needs a score of 2: the same rewiredId, or the same element counts plus the
			// same instance guid. Approximate also accepts 1: the same counts plus the same
			// HashGuid. Example: a device re-enumerated with a new instance guid but the same
			// system name and PID/VID scores 1, so it matches only in the Approximate pass.
			int minScore = mode == JoystickRegistry.MatchMode.Exact ? 2 : 1;
			for (int i = 0; i < count; i++) {
				JoystickDevice joystick = joysticks[i];
				if (joystick == null || joystick.inputManagerId >= 0) continue;
				for (int j = 0; j < previousCount; j++) {
					JoystickDevice previous = previousJoysticks[j];
					if (previous == null) continue;
					if (ContainsRewiredId(joysticks, previous.rewiredId) == true) continue;
					int score = joystick.MatchScore(previous);
					if (score < minScore) continue;
					// CopyStateFrom brings over inputManagerId and rewiredId. Later iterations
					// therefore treat this device as assigned and its rewiredId as claimed.
					joystick.CopyStateFrom(previous);
					_registry.AddOrUpdate(joystick);
					break;
				}
			}
		}

		/// <summary>
		/// Works like MatchPreviousJoysticks but draws on the registry, which can hold devices
		/// absent from the previous list. An entry is used only if its rewiredId is unclaimed in
		/// the new list and its stored inputManagerId is not negative.
		/// </summary>
		private void MatchRegisteredJoysticks(int count, List<JoystickDevice> joysticks, JoystickRegistry.MatchMode mode) {
			for (int i = 0; i < count; i++) {
				JoystickDevice joystick = joysticks[i];
				if (joystick == null || joystick.inputManagerId >= 0) continue;
				JoystickRegistry.RegistryEntry match = null;
				// The registry is changed only after this loop ends. FindMatches walks the entry
				// list lazily, so updating it inside the loop would alter the list being walked.
				foreach (JoystickRegistry.RegistryEntry entry in _registry.FindMatches(joystick, mode)) {
					if (ContainsRewiredId(joysticks, entry.RewiredId) == true) continue;
					if (entry.InputManagerId < 0) continue;
					match = entry;
					break;
				}
				if (match != null) {
					int inputManagerId = match.InputManagerId;
					// If another device already holds the remembered inputManagerId, the lowest
					// free id is used instead and written back to the entry; the rewiredId is
					// kept. Example: the entry remembers 0, but ids 0 and 1 are held, so the
					// device gets 2.
					if (IsInputManagerIdFree(joysticks, inputManagerId) == false) {
						inputManagerId = GetNextFreeInputManagerId(joysticks);
						match.InputManagerId = inputManagerId;
					}
					joystick.inputManagerId = inputManagerId;
					joystick.rewiredId = match.RewiredId;
					_registry.AddOrUpdate(joystick);
				}
			}
		}

		/// <summary>
		/// Rebuilds only when the set of instance guids differs from the current list, so a
		/// notification with no real change raises no events. The flag is cleared either way.
		/// </summary>
		private void RefreshDevices() {
			IList<IGamepadSource> sources = GetSourceJoysticks();
			if (HasDeviceListChanged(sources)) {
				RebuildJoystickList(sources);
			}
			_deviceListChanged = false;
		}

		/// <summary>
		/// True if a source guid is missing from the list, or a listed guid is missing from the
		/// sources. A change in order or in other properties alone returns false.
		/// </summary>
		private bool HasDeviceListChanged(IList<IGamepadSource> sources) {
			for (int i = 0, iCount = sources.Count; i < iCount; i++) {
				if (sources[i] != null && !ContainsJoystick(sources[i].DeviceInstanceGuid)) return true;
			}
			for (int i = 0, iCount = _joysticks.Count; i < iCount; i++) {
				if (_joysticks[i] != null && !ContainsSource(sources, _joysticks[i].InstanceGuid)) return true;
			}
			return false;
		}

		private bool ContainsJoystick(Guid instanceGuid) {
			for (int i = 0, iCount = _joysticks.Count; i < iCount; i++) {
				if (_joysticks[i] != null && _joysticks[i].InstanceGuid == instanceGuid) return true;
			}
			return false;
		}

		private bool ContainsSource(IList<IGamepadSource> sources, Guid instanceGuid) {
			for (int i = 0, iCount = sources.Count; i < iCount; i++) {
				if (sources[i] != null && sources[i].DeviceInstanceGuid == instanceGuid) return true;
			}
			return false;
		}

		/// <summary>
		/// Raises an event of the given kind for each non-null device in joysticks whose instance
		/// guid is absent from compareJoysticks. A null compare list counts as empty, so every
		/// device gets the event.
		/// </summary>
		private void SendConnectionEvents(List<JoystickDevice> joysticks, List<JoystickDevice> compareJoysticks, bool connected) {
			if (joysticks == default) return;
			int count = joysticks != null ? joysticks.Count : 0;
			int compareCount = compareJoysticks != null ? compareJoysticks.Count : 0;
			for (int i = 0; i < count; i++) {
				JoystickDevice joystick = joysticks[i];
				if (joystick == null) continue;
				bool found = false;
				if (compareJoysticks != null) {
					for (int j = 0; j < compareCount; j++) {
						JoystickDevice other = compareJoysticks[j];
						if (other == null) continue;
						if (joystick.InstanceGuid == other.InstanceGuid) {
							found = true;
							break;
						}
					}
				}
				if (found == false) {
					SendConnectionEvent(joysticks[i], connected);
				}
			}
		}

		/// <summary>
		/// A connect event carries a full BridgedController built from the device; a disconnect
		/// event carries only its rewiredId.
		/// </summary>
		private void SendConnectionEvent(JoystickDevice joystick, bool connected) {
			if (connected) {
				if (_DeviceConnectedEvent != null) {
					_DeviceConnectedEvent(joystick.ToBridgedController());
				}
			} else {
				if (_DeviceDisconnectedEvent != null) {
					_DeviceDisconnectedEvent(joystick.ToControllerDisconnectedEventArgs());
				}
			}
		}

		/// <summary>
		/// Handler for the source's DeviceChangedEvent. Every change, including a removal, passes
		/// through SystemDeviceConnected, so the system-connected event is raised for both kinds.
		/// </summary>
		private void OnDeviceChanged() {
			if (_processJoysticks) {
				_deviceListChanged = true;
			}
			SystemDeviceConnected();
		}

		private partial class JoystickDevice : IInputManagerJoystick, IInputManagerJoystickPublic {

			/// <summary>
			/// Both ids start at -1 to mark a device with no assignment. The AssignIds passes test
			/// inputManagerId &gt;= 0 to skip devices that already have one.
			/// </summary>
			private int _rewiredId;
			private int _inputManagerId;

			public int rewiredId {
				get { return _rewiredId; }
				set { _rewiredId = value; }
			}
			public int inputManagerId {
				get { return _inputManagerId; }
				set { _inputManagerId = value; }
			}
			/// <summary>
			/// Uses the hardware map's controller name unless it is the literal "Unknown
			/// Controller"; in that case the product name from the source is shown.
			/// </summary>
			public string name {
				get { return ControllerName != "Unknown Controller" ? ControllerName : ProductName; }
			}
			/// <summary>
			/// Null until an inputManagerId is assigned; after that, the id widened to long.
			/// </summary>
			public long? systemId {
				get { return _inputManagerId < 0 ? (long?)null : _inputManagerId; }
			}
			public int unityId {
				get { return 0; }
			}
			public Guid instanceGuid {
				get { return InstanceGuid; }
			}
			public Guid persistentGuid {
				get { return PersistentGuid; }
			}

			public Rewired.Controller.Extension extension {
				get { return _extension; }
				set { _extension = value; }
			}

			public Guid ControllerTypeGuid;
			public string ControllerName;
			public IGamepadSource SourceJoystick;
			public InputDeviceType DeviceKind;
			public string InstanceName;
			public string ProductName;
			public string SystemDeviceName;
			public int ProductId;
			public int HardwareVersion;
			public Guid InstanceGuid;
			public Guid PersistentGuid;
			public PidVid PidVidInfo;
			/// <summary>
			/// Hash of the system device name and the PID/VID product guid, set in
			/// InitializeDevice. It lets approximate matching recognise a device whose instance
			/// guid has changed.
			/// </summary>
			public Guid HashGuid;
			public int SortKey;
			public int AxisCount;
			public int ButtonCount;
			public int HardwareAxisCount;
			public int HardwareButtonCount;
			public int HardwareHatCount;
			public bool IsBluetooth;
			public bool SupportsVibration;
			public int LocalVibrationMotorCount;

			/// <summary>
			/// Values from the last poll. The arrays are sized from AxisCount and ButtonCount after
			/// the hardware map has loaded, and FillData copies from them.
			/// </summary>
			private float[] _axisValues;
			private bool[] _buttonValues;

			private HardwareJoystickMap_InputManager _hardwareMap;
			private Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> _hardwareMapLookup;
			/// <summary>
			/// True when the loaded map's type guid equals Guid.Empty. It makes
			/// FillBridgedController add the synthetic hats.
			/// </summary>
			private bool _isUnknownController;
			/// <summary>
			/// Set to true on the first input seen and not reset afterwards; CopyStateFrom can also
			/// set it from another device.
			/// </summary>
			private bool _hasReceivedInput;

			private Rewired.Controller.Extension _extension;

			/// <summary>
			/// Only stores the map lookup. Nothing is read from the source until InitializeDevice
			/// runs, after the public fields are filled in.
			/// </summary>
			public JoystickDevice(Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> hardwareMapLookup) {
				_hardwareMapLookup = hardwareMapLookup;
				_inputManagerId = -1;
				_rewiredId = -1;
			}

			/// <summary>
			/// Must run after the public hardware fields are set, because the hash, the counts and
			/// the map lookup all read them. Steps in order: compute HashGuid, set provisional
			/// counts, load the map (which replaces the counts), size the value arrays, then poll
			/// once so values exist before the first FillData.
			/// </summary>
			public void InitializeDevice() {
				HashGuid = MiscTools.CreateGuidHashSHA1(SystemDeviceName + PidVidInfo.ToProductGuid().ToString());
				AxisCount = HardwareAxisCount;
				// Provisionally reserves eight button slots per hat. Example: 12 buttons and 1 hat
				// give 20.
				ButtonCount = HardwareButtonCount + HardwareHatCount * 8;
				LoadHardwareMap();
				ControllerTypeGuid = _hardwareMap.hardwareMapIdentifier.guid;
				ControllerName = _hardwareMap.controllerName;
				_isUnknownController = ControllerTypeGuid == Guid.Empty;
				_axisValues = new float[AxisCount];
				_buttonValues = new bool[ButtonCount];
				Update();
			}

			/// <summary>
			/// Takes over another device's ids, its input-received flag, and as many cached values
			/// as both arrays hold. A device matched to its earlier self therefore keeps its ids
			/// and does not restart from zeros. Example: 20 old button values copied into a 16-slot
			/// array fill all 16 slots. A null argument leaves this device unchanged.
			/// </summary>
			public void CopyStateFrom(JoystickDevice other) {
				if (other == null) return;
				_inputManagerId = other._inputManagerId;
				_rewiredId = other._rewiredId;
				int count = MathTools.Min(_buttonValues.Length, other._buttonValues.Length);
				for (int i = 0; i < count; i++) {
					_buttonValues[i] = other._buttonValues[i];
				}
				count = MathTools.Min(_axisValues.Length, other._axisValues.Length);
				for (int i = 0; i < count; i++) {
					_axisValues[i] = other._axisValues[i];
				}
				_hasReceivedInput = other._hasReceivedInput;
			}

			#region IInputManagerJoystick Members

			/// <summary>
			/// Forwards to the source with the motor index first and the amount second.
			/// </summary>
			[CustomObfuscation(rename = false)]
			public void SetVibration(float amount, int motorIndex) {
				SourceJoystick.SetVibration(motorIndex, amount, false);
			}

			[CustomObfuscation(rename = false)]
			public void StopVibration() {
				SourceJoystick.StopVibration();
			}

			#endregion

			/// <summary>
			/// Refreshes cached axes, then buttons, and sets _hasReceivedInput once the source
			/// reports input.
			/// </summary>
			[CustomObfuscation(rename = false)]
			public void Update() {
				UpdateAxes();
				UpdateButtons();
				if (!_hasReceivedInput) {
					if (SourceJoystick.HasReceivedInput) {
						_hasReceivedInput = true;
					}
				}
			}

			/// <summary>
			/// Copies cached values into Rewired's updater. The updater's counts must equal this
			/// device's AxisCount and ButtonCount, or an exception is thrown. hasReceivedInput on
			/// the updater is only ever raised here, never cleared.
			/// </summary>
			[CustomObfuscation(rename = false)]
			public void FillData(ControllerDataUpdater dataUpdater) {
				if (AxisCount != dataUpdater.axisCount || ButtonCount != dataUpdater.buttonCount) {
					throw new System.Exception("This controller signature does not match the data object!");
				}
				for (int i = 0; i < AxisCount; i++) {
					dataUpdater.axisValues[i] = _axisValues[i];
				}
				for (int i = 0; i < ButtonCount; i++) {
					dataUpdater.buttonValues[i] = _buttonValues[i];
				}
				if (_hasReceivedInput) {
					if (!dataUpdater.hasReceivedInput) {
						dataUpdater.hasReceivedInput = true;
					}
				}
			}

			/// <summary>
			/// Score used by MatchPreviousJoysticks. The same rewiredId gives 2 whatever the
			/// element counts. Otherwise the axis, button and hat counts must all agree; then the
			/// same instance guid gives 2, the same HashGuid gives 1, and anything else gives 0.
			/// </summary>
			public int MatchScore(JoystickDevice other) {
				if (other._rewiredId == _rewiredId) return 2;
				if (HardwareAxisCount != other.HardwareAxisCount) return 0;
				if (HardwareButtonCount != other.HardwareButtonCount) return 0;
				if (HardwareHatCount != other.HardwareHatCount) return 0;
				if (other.InstanceGuid == InstanceGuid) return 2;
				if (other.HashGuid == HashGuid) return 1;
				return 0;
			}

			private BridgedControllerHWInfo CreateHardwareInfo() {
				BridgedControllerHWInfo info = new BridgedControllerHWInfo();
				FillHardwareInfo(info);
				return info;
			}

			[CustomObfuscation(rename = false)]
			public BridgedController ToBridgedController() {
				BridgedController bridgedController = new BridgedController();
				FillBridgedController(bridgedController);
				return bridgedController;
			}

			[CustomObfuscation(rename = false)]
			public ControllerDisconnectedEventArgs ToControllerDisconnectedEventArgs() {
				return new ControllerDisconnectedEventArgs(_rewiredId);
			}

			/// <summary>
			/// An internal-driver map takes precedence. Otherwise a Linux platform map is used, and
			/// any other map kind leaves the values untouched. Each map element's position in its
			/// array is the output slot it fills.
			/// </summary>
			private void UpdateAxes() {
				if (AxisCount <= 0) return;

				HardwareJoystickMap.Platform_InternalDriver_Base driverMap = _hardwareMap.map as HardwareJoystickMap.Platform_InternalDriver_Base;
				if (driverMap != null) {
					if (driverMap.Axes_orig == null) return;
					for (int i = 0; i < driverMap.Axes_orig.Length; i++) {
						UpdateInternalDriverAxis(driverMap.Axes_orig[i], i);
					}
					return;
				}

				HardwareJoystickMap.Platform_Linux_Base platformMap = _hardwareMap.map as HardwareJoystickMap.Platform_Linux_Base;
				if (platformMap == null) return;

				HardwareJoystickMap.Platform_Linux_Base.Axis[] axes = platformMap.Axes_orig;
				if (axes == null) return;

				for (int i = 0; i < axes.Length; i++) {
					UpdateAxis(axes[i], i);
				}
			}

			private void UpdateButtons() {
				if (ButtonCount <= 0) return;

				HardwareJoystickMap.Platform_InternalDriver_Base driverMap = _hardwareMap.map as HardwareJoystickMap.Platform_InternalDriver_Base;
				if (driverMap != null) {
					if (driverMap.Buttons_orig == null) return;
					for (int i = 0; i < driverMap.Buttons_orig.Length; i++) {
						UpdateInternalDriverButton(driverMap.Buttons_orig[i], i);
					}
					return;
				}

				HardwareJoystickMap.Platform_Linux_Base platformMap = _hardwareMap.map as HardwareJoystickMap.Platform_Linux_Base;
				if (platformMap == null) return;

				HardwareJoystickMap.Platform_Linux_Base.Button[] buttons = platformMap.Buttons_orig;
				if (buttons == null) return;

				for (int i = 0; i < buttons.Length; i++) {
					UpdateButton(buttons[i], i);
				}
			}

			/// <summary>
			/// Throws when the map lists more axes than AxisCount, that is, more than the value
			/// array holds.
			/// </summary>
			private void UpdateAxis(HardwareJoystickMap.Platform_Linux_Base.Axis axis, int index) {
				if (index >= AxisCount) {
					throw new Exception("Number of axes in hardware map does not match number of axes found in controller!");
				}
				_axisValues[index] = GetAxisValue(axis);
			}

			private void UpdateButton(HardwareJoystickMap.Platform_Linux_Base.Button button, int index) {
				if (index >= ButtonCount) {
					throw new Exception("Number of buttons in hardware map does not match number of buttons found in controller!");
				}
				_buttonValues[index] = GetButtonValue(button);
			}

			/// <summary>
			/// Reads one mapped axis from the source. An axis source passes the raw state through,
			/// and a button source gives +1 or -1 while held, according to buttonAxisContribution.
			/// A hat source turns the hat angle into -1, 0 or +1. Indices beyond the device's
			/// counts or the fixed caps (56 axes, 256 buttons, 4 hats) give 0 without querying the
			/// source.
			/// </summary>
			private float GetAxisValue(HardwareJoystickMap.Platform_Linux_Base.Axis axis) {
				if (axis.sourceType == HardwareElementSourceTypeWithHat.Axis) {
					int axisIndex = axis.sourceAxis;
					if (axisIndex < 0 || axisIndex >= HardwareAxisCount || axisIndex >= 56) return 0;
					return SourceJoystick.GetAxisState(axisIndex);
				} else if (axis.sourceType == HardwareElementSourceTypeWithHat.Button) {
					int buttonIndex = axis.sourceButton;
					if (buttonIndex < 0 || buttonIndex >= HardwareButtonCount || buttonIndex >= 256) return 0;
					if (SourceJoystick.IsButtonDown(buttonIndex) == false) return 0;
					float value;
					if (axis.buttonAxisContribution == Pole.Positive) {
						value = 1.0f;
					} else {
						value = -1.0f;
					}
					return value;
				} else if (axis.sourceType == HardwareElementSourceTypeWithHat.Hat) {
					int hatIndex = axis.sourceHat;
					if (hatIndex < 0 || hatIndex >= HardwareHatCount || hatIndex >= 4) return 0;
					int hatValue = SourceJoystick.GetHatValue(hatIndex);
					if (hatValue < 0) return 0;
					float value;
					// The mapped hat direction selects the rule in GetHatAxisValue. A range other
					// than Full then drops the unwanted sign; for example, a Positive range
					// returns 0 for a -1 reading. Inversion is applied last, after the range
					// filter.
					if (axis.sourceHatDirection == AxisDirection.Negative) {
						value = GetHatAxisValue(hatValue, AxisDirection.Negative);
						if (axis.sourceHatRange != AxisRange.Full) {
							if (axis.sourceHatRange == AxisRange.Positive) {
								if (value < 0.0f) return 0;
							} else {
								if (value > 0.0f) return 0;
							}
						}
					} else {
						value = GetHatAxisValue(hatValue, AxisDirection.Positive);
						if (axis.sourceHatRange != AxisRange.Full) {
							if (axis.sourceHatRange == AxisRange.Positive) {
								if (value < 0.0f) return 0;
							} else {
								if (value > 0.0f) return 0;
							}
						}
					}
					if (axis.invert) value *= -1.0f;
					return value;
				}
				return 0.0f;
			}

			/// <summary>
			/// Reads one mapped button. For a button source, the ignore list is checked first, then
			/// a multi-button chord, then the single source button. An axis source counts as
			/// pressed beyond its dead zone on the mapped pole. A hat source is tested against one
			/// of eight directions.
			/// </summary>
			private bool GetButtonValue(HardwareJoystickMap.Platform_Linux_Base.Button button) {
				if (button.sourceType == HardwareElementSourceTypeWithHat.Button) {
					if (button.ignoreIfButtonsActive) {
						for (int i = 0; i < button.ignoreIfButtonsActiveButtons.Length; i++) {
							if (SourceJoystick.IsButtonDown(button.ignoreIfButtonsActiveButtons[i]) == true) return false;
						}
					}
					// A chord needs every listed button down, and an empty list returns false. The
					// single sourceButton is not consulted in this case.
					if (button.requireMultipleButtons) {
						bool anyRequired = false;
						for (int i = 0; i < button.requiredButtons.Length; i++) {
							if (SourceJoystick.IsButtonDown(button.requiredButtons[i]) == false) return false;
							anyRequired = true;
						}
						if (anyRequired) return true;
						return false;
					}
					int buttonIndex = button.sourceButton;
					if (buttonIndex < 0 || buttonIndex >= HardwareButtonCount || buttonIndex >= 256) return false;
					return SourceJoystick.IsButtonDown(buttonIndex);
				} else if (button.sourceType == HardwareElementSourceTypeWithHat.Axis) {
					int axisIndex = button.sourceAxis;
					if (axisIndex < 0 || axisIndex >= HardwareAxisCount || axisIndex >= 56) return false;
					float value = SourceJoystick.GetAxisState(axisIndex);
					// Example: with dead zone 0.2 and pole Negative, -0.5 is pressed. -0.1 falls
					// inside the dead zone, and 0.5 has the wrong sign.
					if (MathTools.Abs(value) <= button.axisDeadZone) return false;
					if (button.sourceAxisPole == Pole.Positive) {
						if (value < 0.0f) return false;
					} else {
						if (value > 0.0f) return false;
					}
					return true;
				} else if (button.sourceType == HardwareElementSourceTypeWithHat.Hat) {
					int hatIndex = button.sourceHat;
					if (hatIndex < 0 || hatIndex >= HardwareHatCount || hatIndex >= 4) return false;
					// The eight directions map to indices 0 (Up) through 7 (UpLeft), going
					// clockwise. IsHatDirectionActive turns each index into a target angle of 4500
					// per step.
					switch (button.sourceHatDirection) {
						case HatDirection.Up:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 0, button.sourceHatType);
						case HatDirection.UpRight:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 1, button.sourceHatType);
						case HatDirection.Right:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 2, button.sourceHatType);
						case HatDirection.DownRight:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 3, button.sourceHatType);
						case HatDirection.Down:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 4, button.sourceHatType);
						case HatDirection.DownLeft:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 5, button.sourceHatType);
						case HatDirection.Left:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 6, button.sourceHatType);
						case HatDirection.UpLeft:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 7, button.sourceHatType);
					}
				}
				return false;
			}

			/// <summary>
			/// Hat values are angles from 0 to below 36000, with 4500 per direction step; a
			/// negative value means no direction and returns false. Eight-way hats need exactly the
			/// target angle. Other hat types accept anything strictly within 9000 of the target, so
			/// a diagonal reading of 4500 counts as both Up and Right.
			/// </summary>
			private bool IsHatDirectionActive(int hatValue, int directionIndex, HatType hatType) {
				if (hatValue < 0) return false;
				// On controllers the map marks as unknown, InputTools may change hatType or reject
				// the direction before the angle test.
				if (_hardwareMap.isUnknownController && !InputTools.HandleForced4WayHatsOnUnknownControllers(directionIndex, ref hatType)) return false;
				int targetAngle = 4500 * directionIndex;
				if (hatType == HatType.EightWay && hatValue != targetAngle) return false;
				int wrapThreshold;
				int tolerance;
				if (hatType == HatType.EightWay) {
					wrapThreshold = 31500;
					tolerance = 4500;
				} else {
					wrapThreshold = 27000;
					tolerance = 9000;
				}
				// Up sits at 0, so for direction 0 any angle above the threshold is shifted down
				// by 36000. Example: a four-way reading of 31500 becomes -4500, which lies inside
				// (-9000, 9000), so Up is active.
				if (directionIndex == 0 && hatValue > wrapThreshold) {
					hatValue -= 36000;
				}
				if (hatValue < targetAngle + tolerance && hatValue > targetAngle - tolerance) {
					return true;
				}
				return false;
			}

			/// <summary>
			/// Turns a hat angle into an axis value. For the Positive direction, readings above
			/// 27000 or below 9000 give +1, readings between them give -1, and exactly 9000 or
			/// 27000 give 0. For the Negative direction, (0, 18000) gives +1, above 18000 gives -1,
			/// and 0 or 18000 give 0. Example: 4500 gives +1 in both cases.
			/// </summary>
			private float GetHatAxisValue(int hatValue, AxisDirection direction) {
				if (hatValue < 0) return 0.0f;
				if (direction == AxisDirection.Positive) {
					if (hatValue > 27000 || hatValue < 9000) {
						return 1.0f;
					} else if (hatValue < 27000 && hatValue > 9000) {
						return -1.0f;
					} else {
						return 0.0f;
					}
				} else {
					if (hatValue > 0 && hatValue < 18000) {
						return 1.0f;
					} else if (hatValue > 18000) {
						return -1.0f;
					} else {
						return 0.0f;
					}
				}
			}

			/// <summary>
			/// Maps the source's device kind onto Rewired's enum; any kind not listed becomes
			/// Unknown.
			/// </summary>
			private Rewired.ControlDeviceType ToControlDeviceType(InputDeviceType deviceType) {
				if (deviceType == InputDeviceType.Keyboard) return Rewired.ControlDeviceType.Keyboard;
				if (deviceType == InputDeviceType.Joystick) return Rewired.ControlDeviceType.Joystick;
				if (deviceType == InputDeviceType.Gamepad) return Rewired.ControlDeviceType.Gamepad;
				if (deviceType == InputDeviceType.Mouse) return Rewired.ControlDeviceType.Mouse;
				return Rewired.ControlDeviceType.Unknown;
			}

			/// <summary>
			/// Besides storing the value, sets _hasReceivedInput on the first non-zero reading. The
			/// platform-map path instead relies on the source's own flag.
			/// </summary>
			private void UpdateInternalDriverAxis(HardwareJoystickMap.Platform_InternalDriver_Base.Axis axis, int index) {
				if (index >= AxisCount) {
					throw new System.Exception("Number of axes in hardware map does not match number of axes found in controller!");
				}
				_axisValues[index] = GetInternalDriverAxisValue(axis);
				if (!_hasReceivedInput) {
					if (_axisValues[index] != 0.0f) {
						_hasReceivedInput = true;
					}
				}
			}

			private void UpdateInternalDriverButton(HardwareJoystickMap.Platform_InternalDriver_Base.Button button, int index) {
				if (index >= ButtonCount) {
					throw new System.Exception("Number of buttons in hardware map does not match number of buttons found in controller!");
				}
				_buttonValues[index] = GetInternalDriverButtonValue(button);
				if (!_hasReceivedInput) {
					if (_buttonValues[index] == true) {
						_hasReceivedInput = true;
					}
				}
			}

			/// <summary>
			/// Follows the same rules as GetAxisValue but for internal-driver elements, whose
			/// sourceType is a number: 0 reads a button, 1 an axis and 2 a hat. The element is cast
			/// to the Platform_Custom types to read buttonAxisContribution and invert.
			/// </summary>
			private float GetInternalDriverAxisValue(HardwareJoystickMap.Platform_InternalDriver_Base.Axis axis) {
				HardwareJoystickMap.Platform_Custom.Element element = (HardwareJoystickMap.Platform_Custom.Element)axis;
				if (element.sourceType == 0) {
					int buttonIndex = element.sourceButton;
					if (buttonIndex < 0 || buttonIndex >= HardwareButtonCount || buttonIndex >= 256) return 0;
					if (SourceJoystick.IsButtonDown(buttonIndex) == false) return 0;
					float value;
					if (((HardwareJoystickMap.Platform_Custom.Axis)axis).buttonAxisContribution == Pole.Positive) {
						value = 1.0f;
					} else {
						value = -1.0f;
					}
					return value;
				} else if (element.sourceType == 1) {
					int axisIndex = element.sourceAxis;
					if (axisIndex < 0 || axisIndex >= HardwareAxisCount || axisIndex >= 56) return 0;
					return GetSourceAxisValue(axisIndex);
				} else if (element.sourceType == 2) {
					int hatIndex = axis.sourceHat;
					if (hatIndex < 0 || hatIndex >= HardwareHatCount || hatIndex >= 4) return 0;
					int hatValue = SourceJoystick.GetHatValue(hatIndex);
					if (hatValue < 0) return 0;
					float value;
					if (axis.sourceHatDirection == AxisDirection.Negative) {
						value = GetHatAxisValue(hatValue, AxisDirection.Negative);
						if (axis.sourceHatRange != AxisRange.Full) {
							if (axis.sourceHatRange == AxisRange.Positive) {
								if (value < 0.0f) return 0;
							} else {
								if (value > 0.0f) return 0;
							}
						}
					} else {
						value = GetHatAxisValue(hatValue, AxisDirection.Positive);
						if (axis.sourceHatRange != AxisRange.Full) {
							if (axis.sourceHatRange == AxisRange.Positive) {
								if (value < 0.0f) return 0;
							} else {
								if (value > 0.0f) return 0;
							}
						}
					}
					if (((HardwareJoystickMap.Platform_Custom.Axis)axis).invert) value *= -1.0f;
					return value;
				}
				return 0.0f;
			}

			private float GetSourceAxisValue(int index) {
				return SourceJoystick.GetAxisState(index);
			}

			/// <summary>
			/// Button counterpart of GetInternalDriverAxisValue: 0 reads a source button, 1 an axis
			/// past its dead zone on the mapped pole, and 2 a hat direction. Unlike GetButtonValue,
			/// it has no ignore list or chord.
			/// </summary>
			private bool GetInternalDriverButtonValue(HardwareJoystickMap.Platform_InternalDriver_Base.Button button) {
				HardwareJoystickMap.Platform_Custom.Element element = (HardwareJoystickMap.Platform_Custom.Element)button;
				if (element.sourceType == 0) {
					int buttonIndex = element.sourceButton;
					if (buttonIndex < 0 || buttonIndex >= HardwareButtonCount || buttonIndex >= 256) return false;
					return SourceJoystick.IsButtonDown(buttonIndex);
				} else if (element.sourceType == 1) {
					int axisIndex = element.sourceAxis;
					if (axisIndex < 0 || axisIndex >= HardwareAxisCount || axisIndex >= 56) return false;
					float value = GetSourceAxisValue(axisIndex);
					if (MathTools.Abs(value) <= element.axisDeadZone) return false;
					if (((HardwareJoystickMap.Platform_Custom.Button)button).sourceAxisPole == Pole.Positive) {
						if (value < 0.0f) return false;
					} else {
						if (value > 0.0f) return false;
					}
					return true;
				} else if (element.sourceType == 2) {
					int hatIndex = button.sourceHat;
					if (hatIndex < 0 || hatIndex >= HardwareHatCount || hatIndex >= 4) return false;
					switch (button.sourceHatDirection) {
						case HatDirection.Up:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 0, button.sourceHatType);
						case HatDirection.UpRight:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 1, button.sourceHatType);
						case HatDirection.Right:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 2, button.sourceHatType);
						case HatDirection.DownRight:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 3, button.sourceHatType);
						case HatDirection.Down:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 4, button.sourceHatType);
						case HatDirection.DownLeft:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 5, button.sourceHatType);
						case HatDirection.Left:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 6, button.sourceHatType);
						case HatDirection.UpLeft:
							return IsHatDirectionActive(SourceJoystick.GetHatValue(hatIndex), 7, button.sourceHatType);
					}
				}
				return false;
			}

			private bool IsHatDirectionActiveRaw(int hatValue, int directionIndex, HatType hatType) {
				if (hatValue < 0) return false;
				int targetAngle = 4500 * directionIndex;
				if (hatType == HatType.EightWay && hatValue != targetAngle) return false;
				int wrapThreshold;
				int tolerance;
				if (hatType == HatType.EightWay) {
					wrapThreshold = 31500;
					tolerance = 4500;
				} else {
					wrapThreshold = 27000;
					tolerance = 9000;
				}
				if (directionIndex == 0 && hatValue > wrapThreshold) {
					hatValue -= 36000;
				}
				if (hatValue < targetAngle + tolerance && hatValue > targetAngle - tolerance) {
					return true;
				}
				return false;
			}

			private float GetHatAxisValueRaw(int hatValue, AxisDirection direction) {
				if (hatValue < 0) return 0.0f;
				if (direction == AxisDirection.Positive) {
					if (hatValue > 27000 || hatValue < 9000) {
						return 1.0f;
					} else if (hatValue < 27000 && hatValue > 9000) {
						return -1.0f;
					} else {
						return 0.0f;
					}
				} else {
					if (hatValue > 0 && hatValue < 18000) {
						return 1.0f;
					} else if (hatValue > 18000) {
						return -1.0f;
					} else {
						return 0.0f;
					}
				}
			}

			/// <summary>
			/// Asks the lookup for a map built from this device's hardware info. With useSystemName
			/// set, the map takes the device's system name as its controller name. It also gains
			/// localization keys built from the vendor and product ids and the device name. If the
			/// lookup returns null, an error is logged and the counts keep their provisional
			/// values.
			/// </summary>
			private void LoadHardwareMap() {
				_hardwareMap = _hardwareMapLookup(CreateHardwareInfo());
				if (_hardwareMap == null) {
					Logger.LogError("Default hardware map not found!");
					return;
				}
				if (_hardwareMap.useSystemName) {
					if (!string.IsNullOrEmpty(SystemDeviceName)) {
						// Collapses whitespace runs and trims, so "  Pad   One " becomes "Pad
						// One". A name left empty keeps the map's own name.
						string systemName = Regex.Replace(SystemDeviceName, @"\s+", " ");
						systemName = systemName.Trim();
						if (!string.IsNullOrEmpty(systemName)) {
							_hardwareMap.controllerName = systemName;
						}
					}
					if (_hardwareMap.deviceLocalizationInfo.parentKeys.Count > 0 && !string.IsNullOrEmpty(_hardwareMap.deviceLocalizationInfo.parentKeys[0])) {
						string parentKey = _hardwareMap.deviceLocalizationInfo.parentKeys[0];
						// Vendor and product ids as four-digit lowercase hex; for example, 0x12AB
						// and 0x34 give "12ab:0034".
						string vendorProductKey = string.Format("{0}:{1}", SourceJoystick.DevicePidVid.vendorId.ToString("x4"), SourceJoystick.DevicePidVid.productId.ToString("x4"));
						// The vendor:product key goes in at position 0 and the name key at
						// position 1, ahead of the map's original first parent key.
						_hardwareMap.deviceLocalizationInfo.InsertParentKey(0, LocalizationManager.AppendToKeyAsPath(parentKey, vendorProductKey));
						if (!string.IsNullOrEmpty(SourceJoystick.DeviceName)) {
							_hardwareMap.deviceLocalizationInfo.InsertParentKey(1, LocalizationManager.AppendToKeyAsPath(parentKey, SourceJoystick.DeviceName));
						}
						if (!string.IsNullOrEmpty(SourceJoystick.DeviceName)) {
							_hardwareMap.deviceLocalizationInfo.additionalIdentifyingInformation = string.Format("{0} [{1}]", SourceJoystick.DeviceName, vendorProductKey);
						} else {
							_hardwareMap.deviceLocalizationInfo.additionalIdentifyingInformation = string.Format("[{0}]", vendorProductKey);
						}
					}
				}
				// These replace the provisional counts from InitializeDevice. The value arrays and
				// FillData therefore follow the map's element counts.
				AxisCount = _hardwareMap.axisCount;
				ButtonCount = _hardwareMap.buttonCount;
			}

			/// <summary>
			/// Builds an identifier from the current platform, source kind, product name and
			/// PID/VID text, formatted by InputTools.
			/// </summary>
			private string GetHardwareIdentifier() {
				return InputTools.FormatHardwareIdentifierString(Rewired.ReInput.currentPlatform.ToString() + SourceJoystick.SourceKind + ProductName + PidVidInfo.ToString());
			}

			/// <summary>
			/// Copies hardware facts into the info object used for the map lookup and for bridged
			/// controllers. The system device name is also written as the Bluetooth device name.
			/// </summary>
			private void FillHardwareInfo(BridgedControllerHWInfo info) {
				info.inputManagerSource = InputSource.Linux;
				info.inputSource = SourceJoystick.SourceKind;
				info.deviceType = ToControlDeviceType(DeviceKind);
				info.hardwareIdentifier = GetHardwareIdentifier();
				info.hardwareAxisCount = HardwareAxisCount;
				info.hardwareButtonCount = HardwareButtonCount;
				info.hardwareHatCount = HardwareHatCount;
				info.hw_productName = ProductName;
				info.hw_deviceGuid = InstanceGuid;
				info.hw_productId = ProductId;
				info.hw_pidVid = PidVidInfo;
				info.hw_vendorId = PidVidInfo.vendorId;
				info.hw_productId = PidVidInfo.productId;
				info.hw_isBluetoothDevice = IsBluetooth;
				info.hw_bluetoothDeviceName = SystemDeviceName;
				info.hw_systemDeviceName = SystemDeviceName;
				info.hw_supportsVibration = SupportsVibration;
				info.hw_localVibrationMotorCount = LocalVibrationMotorCount;
			}

			/// <summary>
			/// Adds to the hardware info: the map converted for the game, the instance and product
			/// names, the mapped element counts, this device as source joystick, the type guid, the
			/// extension, and for unknown controllers two synthetic hats.
			/// </summary>
			private void FillBridgedController(BridgedController bridgedController) {
				FillHardwareInfo(bridgedController);
				bridgedController.sourceJoystick = this;
				bridgedController.gameHardwareMap = _hardwareMap.ToGameHardwareControllerMap();
				bridgedController.instanceName = InstanceName;
				bridgedController.productName = ProductName;
				bridgedController.axisCount = AxisCount;
				bridgedController.buttonCount = ButtonCount;
				bridgedController.unknownControllerHats = CreateUnknownControllerHats();
				bridgedController.controllerTypeGuid = ControllerTypeGuid;
				bridgedController.controllerExtension = extension;
			}

			private void ClearValues() {
				for (int i = 0; i < ButtonCount; i++) {
					_buttonValues[i] = false;
				}
				for (int i = 0; i < AxisCount; i++) {
					_axisValues[i] = 0.0f;
				}
			}

			/// <summary>
			/// Only unknown controllers get hats. There are two, each built over eight consecutive
			/// button indices: 128 to 135 and 136 to 143.
			/// </summary>
			private UnknownControllerHat[] CreateUnknownControllerHats() {
				if (_isUnknownController == false) return null;
				UnknownControllerHat[] hats = new UnknownControllerHat[2];
				for (int i = 0; i < 2; i++) {
					int firstButton = 128 + i * 8;
					UnknownControllerHat.HatButtons hatButtons = new UnknownControllerHat.HatButtons(new int[] { firstButton, firstButton + 1, firstButton + 2, firstButton + 3, firstButton + 4, firstButton + 5, firstButton + 6, firstButton + 7 });
					hats[i] = new UnknownControllerHat(hatButtons);
				}
				return hats;
			}
			/// <summary>
			/// Comparison for List.Sort by ascending inputManagerId, so unassigned devices (-1)
			/// sort first.
			/// </summary>
			public static int CompareByInputManagerId(JoystickDevice a, JoystickDevice b) {
				if (a._inputManagerId < b._inputManagerId) return -1;
				if (a._inputManagerId > b._inputManagerId) return 1;
				return 0;
			}

			/// <summary>
			/// Ascending SortKey from the source. It is used before id matching so that devices are
			/// processed in source order.
			/// </summary>
			public static int CompareBySortKey(JoystickDevice a, JoystickDevice b) {
				if (a.SortKey < b.SortKey) return -1;
				if (a.SortKey > b.SortKey) return 1;
				return 0;
			}
		}

		/// <summary>
		/// Remembers each device's ids and identifying data across rebuilds. Lookups go by
		/// rewiredId, instance guid or hash guid. Entries are dropped only as duplicates in
		/// RemoveDuplicates, so the entry for a disconnected device stays.
		/// </summary>
		private class JoystickRegistry {

			private List<RegistryEntry> _entries;

			public JoystickRegistry() {
				_entries = new List<RegistryEntry>();
			}

			/// <summary>
			/// Refreshes the first entry that matches the device exactly, or appends a new one. It
			/// then removes every other entry sharing its rewiredId or instance guid, so each of
			/// those values ends up in a single entry.
			/// </summary>
			public void AddOrUpdate(JoystickDevice joystick) {
				if (joystick == null) return;
				for (int i = 0, iCount = _entries.Count; i < iCount; i++) {
					if (_entries[i].Matches(joystick, MatchMode.Exact)) {
						_entries[i].RewiredId = joystick.rewiredId;
						_entries[i].InstanceGuid = joystick.InstanceGuid;
						_entries[i].HashGuid = joystick.HashGuid;
						_entries[i].InputManagerId = joystick.inputManagerId;
						_entries[i].HardwareAxisCount = joystick.HardwareAxisCount;
						_entries[i].HardwareButtonCount = joystick.HardwareButtonCount;
						_entries[i].HardwareHatCount = joystick.HardwareHatCount;
						RemoveDuplicates(joystick.rewiredId, joystick.InstanceGuid, i);
						return;
					}
				}
				_entries.Add(new RegistryEntry { RewiredId = joystick.rewiredId, InstanceGuid = joystick.InstanceGuid, HashGuid = joystick.HashGuid, InputManagerId = joystick.inputManagerId, HardwareAxisCount = joystick.HardwareAxisCount, HardwareButtonCount = joystick.HardwareButtonCount, HardwareHatCount = joystick.HardwareHatCount });
				RemoveDuplicates(joystick.rewiredId, joystick.InstanceGuid, _entries.Count - 1);
			}

			public bool Contains(JoystickDevice joystick, MatchMode mode) {
				for (int i = 0, iCount = _entries.Count; i < iCount; i++) {
					if (_entries[i].Matches(joystick, mode)) {
						return true;
					}
				}
				return false;
			}

			// Returns a group of joysticks that match the input joystick
			public IEnumerable<RegistryEntry> FindMatches(JoystickDevice joystick, MatchMode mode) {
				// Yields lazily over the live list, so callers must not change the registry while
				// enumerating.
				for (int i = 0, iCount = _entries.Count; i < iCount; i++) {
					if (_entries[i].Matches(joystick, mode)) {
						yield return _entries[i];
					}
				}
			}

			private void RemoveDuplicates(int rewiredId, Guid instanceGuid, int keepIndex) {
				// Walks backwards so removals do not shift entries still to be visited. Entries
				// below keepIndex are reached only after keepIndex, so the kept entry's original
				// index stays valid for the comparison.
				for (int i = _entries.Count - 1; i >= 0; i--) {
					if (i != keepIndex) {
						if (_entries[i].RewiredId == rewiredId || _entries[i].InstanceGuid == instanceGuid) {
							_entries.RemoveAt(i);
						}
					}
				}
			}

			public class RegistryEntry {

				public int RewiredId;
				public Guid InstanceGuid;
				public Guid HashGuid;
				public int InputManagerId;
				public int HardwareAxisCount;
				public int HardwareButtonCount;
				public int HardwareHatCount;

				/// <summary>
				/// The same rewiredId matches in either mode, whatever the counts. Otherwise the
				/// axis, button and hat counts must agree; then Exact compares instance guids and
				/// Approximate compares hash guids.
				/// </summary>
				public bool Matches(JoystickDevice joystick, MatchMode mode) {
					if (joystick.rewiredId == RewiredId) return true;
					if (HardwareAxisCount != joystick.HardwareAxisCount) return false;
					if (HardwareButtonCount != joystick.HardwareButtonCount) return false;
					if (HardwareHatCount != joystick.HardwareHatCount) return false;
					if (mode == MatchMode.Exact) return InstanceGuid == joystick.InstanceGuid;
					else if (mode == MatchMode.Approximate) return HashGuid == joystick.HashGuid;
					return false;
				}
			}

			/// <summary>
			/// Exact relies on a connection's instance guid. Approximate relies on the hash of
			/// system name and PID/VID, which two devices with the same name and PID/VID share.
			/// </summary>
			public enum MatchMode {
				Exact, Approximate
			}
		}
	}
