// Stand-in of the host input library (namespace Rewired): only the members the plug-in in src/ calls.
// Not the host itself; a plain version written from the callers so the plug-in builds and runs here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Rewired.Config;
using Rewired.Data;
using Rewired.Data.Mapping;
using Rewired.Interfaces;
using Rewired.Platforms;
using Rewired.Utils;
using UnityEngine;

namespace Rewired {

    [AttributeUsage(AttributeTargets.All)]
    public sealed class CustomObfuscationAttribute : Attribute {
        public bool rename = true;
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class CustomClassObfuscationAttribute : Attribute {
        public bool renamePrivateMembers = true;
        public bool renamePubIntMembers = true;
    }

    public enum InputSource {
        Unknown = 0,
        Linux = 7,
        SDL2_Linux = 8,
        InternalDriver = 49
    }

    public enum UpdateLoopType {
        Update = 0,
        FixedUpdate = 1,
        OnGUI = 2
    }

    public enum ControlDeviceType {
        Unknown = 0,
        Keyboard = 1,
        Mouse = 2,
        Joystick = 3,
        Gamepad = 4,
        GamePad = Gamepad
    }

    public enum InputPlatform {
        Unknown = 0,
        Linux = 1,
        SDL2_Linux = 2,
        InternalDriver = 3
    }

    public enum LinuxStandalonePrimaryInputSource {
        Native = 0,
        SDL2 = 1
    }

    /// <summary>A product id and a vendor id (USB ids).</summary>
    public struct PidVid : IEquatable<PidVid> {
        public ushort productId;
        public ushort vendorId;

        public PidVid(ushort productId, ushort vendorId) {
            this.productId = productId;
            this.vendorId = vendorId;
        }

        /// <summary>A Guid that names the product: vendor id and product id in its first bytes.</summary>
        public Guid ToProductGuid() {
            byte[] b = new byte[16];
            b[0] = (byte)vendorId; b[1] = (byte)(vendorId >> 8);
            b[2] = (byte)productId; b[3] = (byte)(productId >> 8);
            return new Guid(b);
        }

        public bool Equals(PidVid other) { return productId == other.productId && vendorId == other.vendorId; }
        public override bool Equals(object obj) { return obj is PidVid && Equals((PidVid)obj); }
        public override int GetHashCode() { return (vendorId << 16) | productId; }
        public override string ToString() { return string.Format("VID: 0x{0:x4} PID: 0x{1:x4}", vendorId, productId); }
    }

    /// <summary>Writes the host's log messages to the console (stderr).</summary>
    public static class Logger {
        public static void Log(object message) { Write("Log", message); }
        public static void Log(object message, bool required) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogWarning(object message, bool required) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogError(object message, bool required) { Write("Error", message); }

        private static void Write(string level, object message) {
            Console.Error.WriteLine("[" + level + "] " + message);
        }
    }

    /// <summary>The host's static state. A host (the example, the tests) sets it up.</summary>
    public static class ReInput {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static int nextJoystickId;

        public static ConfigVars configVars = new ConfigVars();
        public static PlatformInputManager primaryInputManager;
        public static UpdateLoopType currentUpdateLoop = UpdateLoopType.Update;
        public static int _id = 1;
        public static readonly TimeState time = new TimeState();
        public static readonly ControllerState controllers = new ControllerState();

        /// <summary>Seconds on a monotonic clock; safe to read from any thread.</summary>
        public static double realTime { get { return clock.Elapsed.TotalSeconds; } }

        public static bool isEditor { get { return UnityTools.isEditor; } }

        /// <summary>The host platform: the effective platform of <see cref="UnityTools"/>.</summary>
        public static Platform currentPlatform {
            get { return UnityTools.effectivePlatform; }
        }

        public static int GetNewJoystickId() {
            return Interlocked.Increment(ref nextJoystickId) - 1;
        }

        /// <summary>Reports use of an object made under an earlier start of the host.</summary>
        public static void CheckInitialized(int reInputId) {
            if (reInputId != _id) {
                Logger.LogError("This object was created by an earlier start of the input system (id " + reInputId + ", now " + _id + ") and is no longer valid.");
            }
        }

        /// <summary>
        /// The generic hardware map of an unknown controller: axis i reads source axis i, button i
        /// reads source button i, then 8 buttons per hat (Up, UpRight, ... UpLeft), for the back end
        /// named in the info.
        /// </summary>
        public static HardwareJoystickMap_InputManager GetHardwareJoystickMap_InputManager(BridgedControllerHWInfo hwInfo) {
            int axes = hwInfo.hardwareAxisCount, buttons = hwInfo.hardwareButtonCount, hats = hwInfo.hardwareHatCount;
            HardwareJoystickMap_InputManager m = new HardwareJoystickMap_InputManager();
            if (hwInfo.inputManagerSource == InputSource.SDL2_Linux) {
                m.map = HardwareJoystickMap.Platform_SDL2_Base.CreateGeneric(axes, buttons, hats);
            } else if (hwInfo.inputSource == InputSource.InternalDriver) {
                m.map = HardwareJoystickMap.Platform_InternalDriver_Base.CreateGeneric(axes, buttons, hats);
            } else {
                m.map = HardwareJoystickMap.Platform_Linux_Base.CreateGeneric(axes, buttons, hats);
            }
            m.controllerName = hwInfo.hw_productName;
            m.isUnknownController = true;
            m.useSystemName = true;
            m.axisCount = axes;
            m.buttonCount = buttons + hats * 8;
            return m;
        }

        public sealed class TimeState {
            /// <summary>Time of the current frame: the real time.</summary>
            public double unscaledTime {
                get { return realTime; }
            }
        }

        public sealed class ControllerState {
            private readonly Keyboard keyboard = new Keyboard();
            public Keyboard Keyboard { get { return keyboard; } }
        }
    }

    public abstract class Controller {

        /// <summary>Device-specific data the plug-in attaches to a controller.</summary>
        public abstract class Extension {
            internal int _reInputId;
            private IControllerExtensionSource source;
            private Controller controller;
            public bool enabled = true;

            protected Extension(IControllerExtensionSource source) {
                _reInputId = ReInput._id;
                this.source = source;
                SourceUpdated(source);
            }

            protected Extension(Extension other) {
                _reInputId = other._reInputId;
                enabled = other.enabled;
                controller = other.controller;
                source = other.source;
                SourceUpdated(source);
            }

            public T GetController<T>() where T : Controller { return controller as T; }

            internal abstract void UpdateData(UpdateLoopType updateLoop);
            internal abstract void SourceUpdated(IControllerExtensionSource source);
            internal abstract Extension Clone();
        }
    }

    public class Joystick : Controller { }

    /// <summary>The keyboard; a host sets which keys are down this frame.</summary>
    public sealed class Keyboard : Controller {
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static void SetKeyDown(KeyCode key, bool isDown) {
            lock (down) { if (isDown) down.Add(key); else down.Remove(key); }
        }

        public bool GetKeyDown(KeyCode key) {
            lock (down) { return down.Contains(key); }
        }
    }

    public abstract class PlatformInputManager {
        protected Action _SystemDeviceConnectedEvent;
        protected Action _SystemDeviceDisconnectedEvent;
        protected Action<BridgedController> _DeviceConnectedEvent;
        protected Action<ControllerDisconnectedEventArgs> _DeviceDisconnectedEvent;
        protected Action<UpdateControllerInfoEventArgs> _UpdateControllerInfoEvent;

        public event Action SystemDeviceConnectedEvent { add { _SystemDeviceConnectedEvent += value; } remove { _SystemDeviceConnectedEvent -= value; } }
        public event Action SystemDeviceDisconnectedEvent { add { _SystemDeviceDisconnectedEvent += value; } remove { _SystemDeviceDisconnectedEvent -= value; } }
        public event Action<BridgedController> DeviceConnectedEvent { add { _DeviceConnectedEvent += value; } remove { _DeviceConnectedEvent -= value; } }
        public event Action<ControllerDisconnectedEventArgs> DeviceDisconnectedEvent { add { _DeviceDisconnectedEvent += value; } remove { _DeviceDisconnectedEvent -= value; } }
        public event Action<UpdateControllerInfoEventArgs> UpdateControllerInfoEvent { add { _UpdateControllerInfoEvent += value; } remove { _UpdateControllerInfoEvent -= value; } }

        public abstract int deviceCount { get; }
        public abstract PlatformInputManager primaryInputManager { get; }
        public abstract IInputSource inputSource { get; }
        public abstract InputSource inputSourceType { get; }

        public abstract void Initialize();
        public abstract void Update(UpdateLoopType updateLoop);
        public abstract void OnDestroy();
        public abstract Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate();
        public abstract void UpdateControllerData(int inputManagerId, ControllerDataUpdater data);
        public abstract void SystemDeviceConnected();
        public abstract void SystemDeviceDisconnected();
        public abstract void SetUnityJoystickId(int joystickId, int unityJoystickId);
        public abstract IUnifiedMouseSource GetUnifiedMouseSource();
        public abstract IUnifiedKeyboardSource GetUnifiedKeyboardSource();
    }

    /// <summary>What a back end knows of a device's hardware.</summary>
    public class BridgedControllerHWInfo {
        public InputSource inputManagerSource;
        public InputSource inputSource;
        public ControlDeviceType deviceType;
        public string hardwareIdentifier;
        public int hardwareAxisCount;
        public int hardwareButtonCount;
        public int hardwareHatCount;
        public string hw_productName;
        public Guid hw_deviceGuid;
        public int hw_productId;
        public int hw_vendorId;
        public PidVid hw_pidVid;
        public bool hw_isBluetoothDevice;
        public string hw_bluetoothDeviceName;
        public string hw_systemDeviceName;
        public bool hw_supportsVibration;
        public bool hw_isSDL2Gamepad;
        public int hw_localVibrationMotorCount;
    }

    /// <summary>A connected device as a back end hands it to the host.</summary>
    public class BridgedController : BridgedControllerHWInfo {
        public IInputManagerJoystick sourceJoystick;
        public object gameHardwareMap;
        public string instanceName;
        public string productName;
        public int axisCount;
        public int buttonCount;
        public UnknownControllerHat[] unknownControllerHats;
        public Guid controllerTypeGuid;
        public Controller.Extension controllerExtension;
    }

    /// <summary>The host's per-controller value buffer that a back end fills.</summary>
    public class ControllerDataUpdater {
        public int axisCount;
        public int buttonCount;
        public float[] axisValues;
        public bool[] buttonValues;
        public bool hasReceivedInput;

        public ControllerDataUpdater(int axisCount, int buttonCount) {
            this.axisCount = axisCount;
            this.buttonCount = buttonCount;
            axisValues = new float[axisCount];
            buttonValues = new bool[buttonCount];
        }
    }

    /// <summary>The 8 buttons an unknown controller's hat is read from.</summary>
    public class UnknownControllerHat {
        public readonly HatButtons buttons;

        public UnknownControllerHat(HatButtons buttons) { this.buttons = buttons; }

        public class HatButtons {
            public readonly int[] buttonIds;
            public HatButtons(int[] buttonIds) { this.buttonIds = buttonIds; }
        }
    }

    public class ControllerDisconnectedEventArgs : EventArgs {
        public readonly int controllerId;
        public ControllerDisconnectedEventArgs(int controllerId) { this.controllerId = controllerId; }
    }

    public class UpdateControllerInfoEventArgs : EventArgs {
        public readonly IInputManagerJoystickPublic joystick;
        public UpdateControllerInfoEventArgs(IInputManagerJoystickPublic joystick) { this.joystick = joystick; }
    }

    /// <summary>
    /// Button values kept per update loop: a press seen between two frames of a loop still shows
    /// in that loop's next frame (effectiveValue) until the loop clears it.
    /// </summary>
    public class ButtonLoopSet {
        private readonly Values[] sets = new Values[3];
        private Values current;

        public Values Current { get { return current; } }

        public ButtonLoopSet(UpdateLoopSetting updateLoop, int count) {
            for (int i = 0; i < sets.Length; i++) {
                if (((int)updateLoop & (1 << i)) != 0) sets[i] = new Values(count);
            }
            if (sets[0] == null && sets[1] == null && sets[2] == null) sets[0] = new Values(count);
            current = sets[0] ?? sets[1] ?? sets[2];
        }

        public void SetUpdateLoop(UpdateLoopType updateLoop) {
            Values set = sets[(int)updateLoop];
            if (set != null) current = set;
        }

        public void SetValue(int index, bool value, double time) {
            for (int i = 0; i < sets.Length; i++) {
                if (sets[i] == null) continue;
                sets[i].value[index] = value;
                if (value) sets[i].wasTrueThisFrame[index] = true;
                sets[i].effectiveValue[index] = value || sets[i].wasTrueThisFrame[index];
            }
        }

        public class Values {
            public readonly bool[] effectiveValue;
            internal readonly bool[] value;
            internal readonly bool[] wasTrueThisFrame;

            internal Values(int count) {
                effectiveValue = new bool[count];
                value = new bool[count];
                wasTrueThisFrame = new bool[count];
            }

            public void ClearWasTrueThisFrame() {
                for (int i = 0; i < value.Length; i++) {
                    wasTrueThisFrame[i] = false;
                    effectiveValue[i] = value[i];
                }
            }
        }
    }
}
