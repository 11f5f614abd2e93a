// Test helpers: the host's part (set up the host stand-in, start the plug-in through its Initializer, listen to
// its events, read controller data as the host does) and the stand-in devices' control file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Rewired;
using Rewired.Data;
using Rewired.Interfaces;
using Rewired.InputManagers;
using Rewired.Platforms;
using Rewired.Utils;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class TestProcess {
    /// <summary>Steam's ignore list, read once by the plug-in at its first device scan.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void SetSteamIgnoreList() {
        Environment.SetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES", "0x1234/0x56aa");
    }
}

sealed class Host : IDisposable {

    public readonly PlatformInputManager Manager;
    public readonly List<BridgedController> Connected = new List<BridgedController>();
    public readonly List<int> Disconnected = new List<int>();

    public static ConfigVars Config(bool sdl2 = false, bool enhanced = false) {
        ConfigVars config = new ConfigVars();
        config.linux_primaryInputSource = sdl2 ? LinuxStandalonePrimaryInputSource.SDL2 : LinuxStandalonePrimaryInputSource.Native;
        config.useEnhancedDeviceSupport = enhanced;
        return config;
    }

    public static object Start(ConfigVars config) {
        UnityTools.platform = Platform.LinuxPlayer;
        ReInput.configVars = config;
        return Initializer.GetPlatformInitializer().Initialize(config);
    }

    public Host(ConfigVars config = null) : this((PlatformInputManager)Start(config ?? Config())) {
    }

    public Host(PlatformInputManager manager) {
        Manager = manager;
        ReInput.primaryInputManager = Manager;
        Manager.DeviceConnectedEvent += c => Connected.Add(c);
        Manager.DeviceDisconnectedEvent += e => Disconnected.Add(e.controllerId);
        Manager.UpdateControllerInfoEvent += e => Connected.ForEach(c => {
            if (IdOf(c) == e.joystick.rewiredId) c.sourceJoystick = (IInputManagerJoystick)e.joystick;
        });
        Manager.Initialize();
    }

    /// <summary>Runs before each frame's Update (the SDL stand-in's Pump).</summary>
    public Action BeforeUpdate;

    public void Update() {
        if (BeforeUpdate != null) BeforeUpdate();
        Manager.Update(UpdateLoopType.Update);
    }

    /// <summary>Runs frames until the condition holds (at most 5 s).</summary>
    public bool UpdateUntil(Func<bool> condition) {
        Stopwatch watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < 5000) {
            Update();
            if (condition()) return true;
            Thread.Sleep(10);
        }
        return false;
    }

    public ControllerDataUpdater Read(BridgedController controller) {
        ControllerDataUpdater data = new ControllerDataUpdater(controller.axisCount, controller.buttonCount);
        Manager.GetInputDataUpdateDelegate()(((IInputManagerJoystickPublic)controller.sourceJoystick).inputManagerId, data);
        return data;
    }

    public static int IdOf(BridgedController controller) {
        return ((IInputManagerJoystickPublic)controller.sourceJoystick).rewiredId;
    }

    public void Dispose() {
        Manager.OnDestroy();
        ReInput.primaryInputManager = null;
    }
}

/// <summary>The stand-in devices (stubs/devices): commands to their control file, what the program did in their log.</summary>
static class Devices {

    /// <summary>A gamepad: 2 sticks (abs 0,1,3,4), 1 hat, 10 buttons (304..313), rumble.</summary>
    public const string Gamepad = "vendor=0x1234 product=0x5678 bus=usb version=0x0111 keys=304,305,306,307,308,309,310,311,312,313 " +
        "abs=0:-32768:32767:16:128,1:-32768:32767:16:128,3:-32768:32767:16:128,4:-32768:32767:16:128 hats=1 ff=1";

    public static string Dir {
        get { return Environment.GetEnvironmentVariable("JOYSTICK_STANDIN_DIR"); }
    }

    public static void Send(params string[] lines) {
        using (FileStream control = new FileStream(Path.Combine(Dir, "control"), FileMode.Open, FileAccess.Write)) {
            byte[] bytes = Encoding.UTF8.GetBytes(string.Join("\n", lines) + "\n");
            control.Write(bytes, 0, bytes.Length);
        }
    }

    public static string Log() {
        return File.ReadAllText(Path.Combine(Dir, "log"));
    }
}
