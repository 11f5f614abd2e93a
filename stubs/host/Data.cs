// Stand-in of the host input library (Rewired.Config, Rewired.Data, Rewired.Interfaces, Rewired.Platforms,
// Rewired.Internal, Rewired.ControllerExtensions, the HID device types): only what src/ calls.
using System;
using System.Collections.Generic;
using Rewired.HID.Drivers;
using Rewired.Interfaces;

namespace Rewired.Config {

    /// <summary>The update loops the host runs (flags).</summary>
    [Flags]
    public enum UpdateLoopSetting {
        None = 0,
        Update = 1,
        FixedUpdate = 2,
        OnGUI = 4
    }
}

namespace Rewired.Data {

    /// <summary>The host's configuration, as the game set it up.</summary>
    public class ConfigVars : IConfigVars_Internal {
        public LinuxStandalonePrimaryInputSource linux_primaryInputSource = LinuxStandalonePrimaryInputSource.Native;
        public Rewired.Config.UpdateLoopSetting updateLoop = Rewired.Config.UpdateLoopSetting.Update;
        public bool useNativeMouse;
        public bool useNativeKeyboard;
        public bool useEnhancedDeviceSupport;
        public List<EnhancedDeviceSupportDeviceType> enhancedDeviceSupportExcludedDeviceTypes = new List<EnhancedDeviceSupportDeviceType>();

        public bool GetPlatformVar_useNativeMouse() { return useNativeMouse; }
        public bool GetPlatformVar_useNativeKeyboard() { return useNativeKeyboard; }
        public bool GetPlatformVar_useEnhancedDeviceSupport() { return useEnhancedDeviceSupport; }
        public IEnumerable<EnhancedDeviceSupportDeviceType> GetPlatformVar_enhancedDeviceSupportExcludedDeviceTypes() {
            return enhancedDeviceSupportExcludedDeviceTypes;
        }
    }
}

namespace Rewired.HID.Drivers {

    /// <summary>Kinds of device the host's HID drivers handle; a game can exclude some.</summary>
    public enum EnhancedDeviceSupportDeviceType {
        Gamepad = 0
    }
}

namespace Rewired.Interfaces {

    public interface IConfigVars_Internal { }
    public interface IControllerExtensionSource { }
    public interface IUnifiedMouseSource { }
    public interface IUnifiedKeyboardSource { }

    /// <summary>A back end's device source.</summary>
    public interface IInputSource {
        event Action DeviceChangedEvent;
        void SystemDeviceConnected();
        void SystemDeviceDisconnected();
        void Update();
        void UpdateDevices(UpdateLoopType updateLoop);
        void UpdateFinished();
        IList<T> GetJoysticks<T>() where T : class;
    }

    /// <summary>A back end's device as the host drives it.</summary>
    public interface IInputManagerJoystick {
        void SetVibration(float amount, int motorIndex);
        void StopVibration();
    }

    /// <summary>A back end's device as the host shows it.</summary>
    public interface IInputManagerJoystickPublic {
        int rewiredId { get; }
        int inputManagerId { get; }
        string name { get; }
        Guid instanceGuid { get; }
    }

    /// <summary>A tool that shows a device's elements as text.</summary>
    public interface IElementIdentifierTool {
        void Initialize(Rewired.Internal.GUIText text);
        void Start();
        void Update();
        void OnDestroy();
    }
}

namespace Rewired.Platforms {

    public enum Platform {
        Unknown = 0,
        Windows = 1,
        OSX = 2,
        Linux = 3,
        LinuxPlayer = 4
    }

    public enum EditorPlatform {
        None = 0,
        Windows = 1,
        OSX = 2,
        Linux = 3
    }

    /// <summary>What the host calls to start a platform's plug-in.</summary>
    public abstract class PlatformInitializer {
        public abstract object Initialize(IConfigVars_Internal configVars);
        public abstract IElementIdentifierTool CreateTool(string inputSourceString);
    }
}

namespace Rewired.Internal {

    /// <summary>A text element on screen.</summary>
    public class GUIText {
        public string text = string.Empty;
    }
}

namespace Rewired.Internal.Localization {

    public static class LocalizationManager {
        /// <summary>The key one level below <paramref name="key"/>: "key/name".</summary>
        public static string AppendToKeyAsPath(string key, string name) {
            if (string.IsNullOrEmpty(key)) return name;
            if (string.IsNullOrEmpty(name)) return key;
            return key + "/" + name;
        }
    }
}

namespace Rewired.ControllerExtensions {

    public interface IHIDControllerExtension { }
}
