// The host's part, and no more: sets up the host stand-in, starts the plug-in the way the host does (its
// Initializer, found by type name), registers the manager as the primary input manager, then runs frames:
// Update, connection events, each controller's values through the host's ControllerDataUpdater (and the gyroscope
// of a controller whose extension has one), rumble requests (to the extension of a device a host HID driver runs).
// Run it through stubs/devices/standin.sh (README). Lines typed on standard input:
//   rumble N AMOUNT [MOTOR] | stop N   rumble of the N-th connected controller (0 = first)
//   + | -                              the identifier tool's device keys (identifier mode)
//   quit                               ends the example
//   anything else                      goes to the stand-in devices' control file (plug, unplug, key, abs, hat, ...)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Rewired;
using Rewired.Data;
using Rewired.HID.Drivers;
using Rewired.Interfaces;
using Rewired.Internal;
using Rewired.Platforms;
using Rewired.Platforms.Linux.Udev;
using Rewired.Utils;
using UnityEngine;

static class Program {

    /// <summary>
    /// Controllers in connection order; the N in rumble and stop commands indexes this list, so
    /// indices shift when an earlier controller disconnects.
    /// </summary>
    static readonly List<BridgedController> controllers = new List<BridgedController>();
    /// <summary>
    /// Last printed values line for each controller, so Print writes a line only when something
    /// changed.
    /// </summary>
    static readonly Dictionary<BridgedController, string> printed = new Dictionary<BridgedController, string>();

    static int Main(string[] args) {
        // The first argument picks the mode: "sdl2" selects the SDL2 input source, "identifier"
        // runs the element identifier tool on the native source, and anything else is plain
        // native.
        string mode = args.Length > 0 ? args[0] : "native";
        bool enhanced = args.Contains("--enhanced");
        // The default of -1 lets the loop run until quit.
        int frames = ArgValue(args, "--frames", -1);
        // Without this variable, command lines not handled here are dropped.
        string standIns = Environment.GetEnvironmentVariable("JOYSTICK_STANDIN_DIR");

        ConfigVars config = new ConfigVars();
        config.linux_primaryInputSource = mode == "sdl2" ? LinuxStandalonePrimaryInputSource.SDL2 : LinuxStandalonePrimaryInputSource.Native;
        config.useEnhancedDeviceSupport = enhanced;
        string excluded = ArgText(args, "--exclude");
        // The word after --exclude must match a device type name exactly, or Enum.Parse throws.
        if (excluded != null) config.enhancedDeviceSupportExcludedDeviceTypes.Add((EnhancedDeviceSupportDeviceType)Enum.Parse(typeof(EnhancedDeviceSupportDeviceType), excluded));
        UnityTools.platform = Platform.LinuxPlayer;
        // Platform and config are set before the plug-in is loaded; Initialize is given this same
        // config.
        ReInput.configVars = config;

        SdlStandInDevices sdlDevices = mode == "sdl2" ? new SdlStandInDevices() : null;
        // Loads the plug-in's Initializer by assembly-qualified name; with throwOnError, a missing
        // assembly or type fails here.
        Type type = Type.GetType("Rewired.InputManagers.Initializer, Rewired.Linux", true);
        PlatformInitializer initializer = (PlatformInitializer)type.GetMethod("GetPlatformInitializer", BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
        // as gives null when the plug-in returns some other kind of manager, which ends the
        // example with exit code 1.
        PlatformInputManager manager = initializer.Initialize(config) as PlatformInputManager;
        if (manager == null) {
            Console.WriteLine("The plug-in gave no input manager.");
            return 1;
        }
        ReInput.primaryInputManager = manager;
        Console.WriteLine("Input manager: " + manager.GetType().Name + " (" + manager.inputSourceType + ")");
        if (standIns != null) Console.WriteLine("Stand-in devices: " + standIns + "/control");
        // Handlers are attached before manager.Initialize so events it raises are not missed.
        manager.DeviceConnectedEvent += OnConnected;
        manager.DeviceDisconnectedEvent += OnDisconnected;
        manager.UpdateControllerInfoEvent += OnUpdateControllerInfo;
        manager.Initialize();
        Console.WriteLine("Devices: " + manager.deviceCount);

        IElementIdentifierTool tool = null;
        GUIText text = new GUIText();
        string shown = null;
        // In identifier mode the tool writes into text, which the loop prints whenever it changes,
        // and controller values are not printed.
        if (mode == "identifier") {
            tool = initializer.CreateTool(null);
            tool.Initialize(text);
            tool.Start();
        }

        BlockingCollection<string> input = new BlockingCollection<string>();
        // ReadLine blocks, so standard input is read on its own thread and handed over through the
        // collection; end of input queues quit. As a background thread it does not keep the
        // process alive.
        Thread reader = new Thread(() => { string line; while ((line = Console.ReadLine()) != null) input.Add(line); input.Add("quit"); });
        reader.IsBackground = true;
        reader.Start();

        Action<int, ControllerDataUpdater> updateData = manager.GetInputDataUpdateDelegate();
        // quit sets frames to the current frame, so that frame finishes and the loop stops: quit
        // at frame 5 makes frames 5, and the next test, 6 < 5, fails.
        for (int frame = 0; frames < 0 || frame < frames; frame++) {
            string line;
            // TryTake drains every queued line without waiting, so a frame never stalls on input.
            while (input.TryTake(out line)) {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") frames = frame;
                else if (words[0] == "+" || words[0] == "-") Keyboard.SetKeyDown(words[0] == "+" ? KeyCode.Plus : KeyCode.Minus, true);
                else if (words[0] == "rumble" || words[0] == "stop") Rumble(words);
                else if (standIns != null) File.AppendAllText(Path.Combine(standIns, "control"), line + "\n");
            }
            if (sdlDevices != null) sdlDevices.Pump();
            manager.Update(UpdateLoopType.Update);
            if (tool != null) {
                tool.Update();
                // Assigns and prints in one step, so each new text appears once.
                if (text.text != shown) Console.WriteLine(shown = text.text);
            } else {
                foreach (BridgedController controller in controllers) Print(controller, updateData);
            }
            // Keys pressed by + or - are released at the end of the frame, so each command gives
            // one frame of key press.
            Keyboard.SetKeyDown(KeyCode.Plus, false);
            Keyboard.SetKeyDown(KeyCode.Minus, false);
            // Roughly 60 frames a second, plus each frame's own work.
            Thread.Sleep(16);
        }
        // The tool is torn down before the manager.
        if (tool != null) tool.OnDestroy();
        manager.OnDestroy();
        return 0;
    }

    static void OnConnected(BridgedController controller) {
        controllers.Add(controller);
        // The device node path is printed only for udev-backed extensions.
        Console.WriteLine("Connected: id " + IdOf(controller) + " \"" + controller.productName + "\" " + controller.hw_pidVid +
            " axes " + controller.axisCount + " buttons " + controller.buttonCount + " hats " + controller.hardwareHatCount +
            " vibration " + controller.hw_supportsVibration + " source " + controller.inputSource +
            (controller.controllerExtension is UdevControllerExtension ? " path " + ((UdevControllerExtension)controller.controllerExtension).deviceNodePath : ""));
    }

    static void OnDisconnected(ControllerDisconnectedEventArgs args) {
        // Matches by Rewired id, read through each controller's current source joystick.
        controllers.RemoveAll(c => IdOf(c) == args.controllerId);
        Console.WriteLine("Disconnected: id " + args.controllerId);
    }

    static void OnUpdateControllerInfo(UpdateControllerInfoEventArgs args) {
        foreach (BridgedController controller in controllers) {
            // Refreshes the source joystick of the controller with the same Rewired id, so later
            // IdOf, Print and Rumble calls use the new one.
            if (IdOf(controller) == args.joystick.rewiredId) controller.sourceJoystick = (IInputManagerJoystick)args.joystick;
        }
    }

    static void Print(BridgedController controller, Action<int, ControllerDataUpdater> updateData) {
        // Sized from the controller's counts and filled by the manager's delegate under the
        // joystick's input manager id.
        ControllerDataUpdater data = new ControllerDataUpdater(controller.axisCount, controller.buttonCount);
        updateData(((IInputManagerJoystickPublic)controller.sourceJoystick).inputManagerId, data);
        // Two axes at 0.5 and -1, with the first button pressed and the second released, give
        // "axes [0.50 -1.00] buttons [10]".
        string values = "axes [" + string.Join(" ", data.axisValues.Select(v => v.ToString("0.00"))) + "] buttons [" +
            string.Join("", data.buttonValues.Select(b => b ? "1" : "0")) + "]";
        HIDDeviceDriver.StandInGamepadExtension pad = controller.controllerExtension as HIDDeviceDriver.StandInGamepadExtension;
        if (pad != null) values += " gyroscope [" + string.Join(" ", pad.GyroscopeValues) + "]";
        string last;
        if (printed.TryGetValue(controller, out last) && last == values) return;
        printed[controller] = values;
        Console.WriteLine("id " + IdOf(controller) + " " + values);
    }

    static void Rumble(string[] words) {
        // "rumble 1 0.5 1" targets the second controller with amount 0.5 on motor 1. Missing words
        // default to controller 0, amount 1 and motor 0, and an index past the end of the list is
        // ignored.
        int index = words.Length > 1 ? int.Parse(words[1]) : 0;
        if (index >= controllers.Count) return;
        IInputManagerJoystick joystick = controllers[index].sourceJoystick;
        float amount = words.Length > 2 ? float.Parse(words[2]) : 1f;
        int motor = words.Length > 3 ? int.Parse(words[3]) : 0;
        // A device a host HID driver runs rumbles through that driver's controller extension.
        HIDDeviceDriver.StandInGamepadExtension pad = controllers[index].controllerExtension as HIDDeviceDriver.StandInGamepadExtension;
        // The extension takes motor then amount; the joystick takes amount then motor.
        if (pad != null && words[0] == "stop") pad.StopVibration();
        else if (pad != null) pad.SetVibration(motor, amount);
        else if (words[0] == "stop") joystick.StopVibration();
        else joystick.SetVibration(amount, motor);
    }

    static int IdOf(BridgedController controller) {
        // Reads the Rewired id from the source joystick; this id appears in printed lines and
        // disconnect events.
        return ((IInputManagerJoystickPublic)controller.sourceJoystick).rewiredId;
    }

    static string ArgText(string[] args, string name) {
        int i = Array.IndexOf(args, name);
        // Returns the word after the option, or null when the option is missing or is the last
        // word.
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
    }

    static int ArgValue(string[] args, string name, int fallback) {
        string text = ArgText(args, name);
        // A missing option gives the fallback; present text must be an integer.
        return text != null ? int.Parse(text) : fallback;
    }
}
