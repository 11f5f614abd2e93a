// Stand-in devices for the SDL2 back end: SDL's own virtual joysticks (SDL_JoystickAttachVirtualEx, SDL >= 2.24)
// in the program's process, plugged, moved and unplugged by the stand-in devices' control commands
// ($JOYSTICK_STANDIN_DIR/commands, see stubs/devices). Not part of the plug-in: the example and the tests compile it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Create it before the program starts SDL: it keeps SDL from opening the evdev and hidraw stand-ins itself, starts
/// SDL's joystick subsystem and attaches the devices plugged so far, so the program finds them at its start. Then
/// call Pump() each frame, on the main thread, before the input manager's Update. A device's rumble is written to
/// the control file as "note rumble ID low=L high=H".
/// </summary>
public sealed class SdlStandInDevices {

    private const string nativeLibName = "libSDL2-2.0.so.0";
    private const uint SDL_INIT_JOYSTICK = 0x200;
    private const ushort SDL_VIRTUAL_JOYSTICK_DESC_VERSION = 1;
    private const ushort SDL_JOYSTICK_TYPE_UNKNOWN = 0;
    private const ushort SDL_JOYSTICK_TYPE_GAMECONTROLLER = 1;

    private readonly string dir;
    private readonly Dictionary<string, Device> devices = new Dictionary<string, Device>();
    private readonly RumbleCallback rumbleCallback; // kept alive while SDL holds its pointer
    private string consumed = string.Empty; // the part of the commands file already applied
    private int nextSerial;

    public SdlStandInDevices(string dir = null) {
        this.dir = dir ?? Environment.GetEnvironmentVariable("JOYSTICK_STANDIN_DIR");
        rumbleCallback = OnRumble;
        setenv("SDL_JOYSTICK_DISABLE_UDEV", "1", 1); // SDL scans /dev/input itself instead of asking libudev (the stand-in's)
        SDL_SetHint("SDL_JOYSTICK_HIDAPI", "0"); // and does not open the hidraw stand-ins
        SDL_SetHint("SDL_NO_SIGNAL_HANDLERS", "1"); // SIGINT/SIGTERM still end the program
        Pump();
    }

    /// <summary>Applies the commands written since the last call; after the program quits SDL, starts it again and re-attaches the devices.</summary>
    public void Pump() {
        if (SDL_WasInit(SDL_INIT_JOYSTICK) == 0 && SDL_InitSubSystem(SDL_INIT_JOYSTICK) < 0) { // virtual joysticks live in SDL's joystick subsystem
            Console.Error.WriteLine("SDL stand-in: " + Marshal.PtrToStringUTF8(SDL_GetError()));
            return;
        }
        string text = ReadCommands();
        if (!text.StartsWith(consumed, StringComparison.Ordinal)) { // the file was started anew (a reset that clears it)
            UnplugAll();
            consumed = string.Empty;
        }
        int end = text.LastIndexOf('\n') + 1;
        if (end > consumed.Length) {
            foreach (string line in text.Substring(consumed.Length, end - consumed.Length).Split('\n')) Apply(line);
            consumed = text.Substring(0, end);
        }
        foreach (Device device in devices.Values) {
            // Unlike a device that stays plugged in on the system, a virtual joystick is gone once
            // SDL's joystick subsystem is quit. When the stored handle is missing or no longer
            // matches its instance id, the device is attached afresh and its stored axis, button
            // and hat values are set again, under the new instance id SDL gives it.
            if (device.joystick == IntPtr.Zero || SDL_JoystickFromInstanceID(device.instanceId) != device.joystick) Attach(device);
        }
    }

    private string ReadCommands() {
        string path = Path.Combine(dir, "commands");
        if (!File.Exists(path)) return string.Empty;
        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var reader = new StreamReader(stream)) {
            return reader.ReadToEnd();
        }
    }

    private void Apply(string line) {
        List<string> args = Split(line);
        if (args.Count == 0) return;
        Device device = null;
        if (args.Count > 1) devices.TryGetValue(args[1], out device);
        switch (args[0]) {
            case "plug":
                if (device != null) Unplug(device);
                devices[args[1]] = Parse(args);
                break;
            case "unplug":
                if (device != null) Unplug(device);
                break;
            case "reset":
                UnplugAll();
                break;
            case "key":
                if (device == null) break;
                int button = Array.IndexOf(device.keys, ParseInt(args[2]));
                if (button < 0) break;
                device.buttons[button] = ParseInt(args[3]) != 0 ? (byte)1 : (byte)0;
                if (device.joystick != IntPtr.Zero) SDL_JoystickSetVirtualButton(device.joystick, button, device.buttons[button]);
                break;
            case "abs":
                if (device == null) break;
                int axis = Array.IndexOf(device.absCodes, ParseInt(args[2]));
                if (axis < 0) break;
                device.axes[axis] = Scale(ParseInt(args[3]), device.absMin[axis], device.absMax[axis]);
                if (device.joystick != IntPtr.Zero) SDL_JoystickSetVirtualAxis(device.joystick, axis, device.axes[axis]);
                break;
            case "hat":
                if (device == null) break;
                int hat = ParseInt(args[2]);
                if (hat < 0 || hat >= device.hats.Length) break;
                int x = ParseInt(args[3]), y = ParseInt(args[4]);
                device.hats[hat] = (byte)((y < 0 ? 0x01 : 0) | (x > 0 ? 0x02 : 0) | (y > 0 ? 0x04 : 0) | (x < 0 ? 0x08 : 0)); // SDL_HAT_UP, RIGHT, DOWN, LEFT
                if (device.joystick != IntPtr.Zero) SDL_JoystickSetVirtualHat(device.joystick, hat, device.hats[hat]);
                break;
        }
    }

    // plug ID name=".." vendor= product= keys=c,c abs=code:min:max[:fuzz:flat],.. hats=N ff=1 sdl=joystick|gamecontroller
    private Device Parse(List<string> args) {
        var device = new Device { id = args[1], name = args[1], serial = ++nextSerial };
        var absList = new List<int[]>();
        for (int i = 2; i < args.Count; i++) {
            int eq = args[i].IndexOf('=');
            if (eq < 0) continue;
            string value = args[i].Substring(eq + 1);
            switch (args[i].Substring(0, eq)) {
                case "name": device.name = value; break;
                case "vendor": device.vendor = (ushort)ParseInt(value); break;
                case "product": device.product = (ushort)ParseInt(value); break;
                case "keys": device.keys = Array.ConvertAll(value.Split(','), ParseInt); break;
                case "abs": foreach (string abs in value.Split(',')) absList.Add(Array.ConvertAll(abs.Split(':'), ParseInt)); break;
                case "hats": device.hats = new byte[ParseInt(value)]; break;
                case "ff": device.rumble = ParseInt(value) != 0; break;
                case "sdl": device.gameController = value == "gamecontroller"; break;
            }
        }
        device.absCodes = absList.ConvertAll(a => a[0]).ToArray();
        device.absMin = absList.ConvertAll(a => a[1]).ToArray();
        device.absMax = absList.ConvertAll(a => a[2]).ToArray();
        device.axes = new short[absList.Count];
        for (int i = 0; i < absList.Count; i++) device.axes[i] = Scale(Math.Min(Math.Max(0, device.absMin[i]), device.absMax[i]), device.absMin[i], device.absMax[i]); // starts at 0 as on the evdev stand-in
        device.buttons = new byte[device.keys.Length];
        return device;
    }

    private void Attach(Device device) {
        device.joystick = IntPtr.Zero; // a handle from before an SDL restart is gone
        if (device.namePtr == IntPtr.Zero) device.namePtr = Marshal.StringToCoTaskMemUTF8(device.name);
        var desc = new SDL_VirtualJoystickDesc {
            version = SDL_VIRTUAL_JOYSTICK_DESC_VERSION,
            type = device.gameController ? SDL_JOYSTICK_TYPE_GAMECONTROLLER : SDL_JOYSTICK_TYPE_UNKNOWN,
            naxes = (ushort)device.axes.Length,
            nbuttons = (ushort)device.buttons.Length,
            nhats = (ushort)device.hats.Length,
            vendor_id = device.vendor,
            product_id = device.product,
            name = device.namePtr,
            userdata = new IntPtr(device.serial),
            Rumble = device.rumble ? Marshal.GetFunctionPointerForDelegate(rumbleCallback) : IntPtr.Zero
        };
        int index = SDL_JoystickAttachVirtualEx(ref desc);
        if (index < 0) {
            Console.Error.WriteLine("SDL stand-in: cannot attach " + device.id + ": " + Marshal.PtrToStringUTF8(SDL_GetError()));
            return;
        }
        device.instanceId = SDL_JoystickGetDeviceInstanceID(index);
        device.joystick = SDL_JoystickOpen(index); // the values of a virtual joystick are set through an open of it
        for (int i = 0; i < device.axes.Length; i++) SDL_JoystickSetVirtualAxis(device.joystick, i, device.axes[i]);
        for (int i = 0; i < device.buttons.Length; i++) SDL_JoystickSetVirtualButton(device.joystick, i, device.buttons[i]);
        for (int i = 0; i < device.hats.Length; i++) SDL_JoystickSetVirtualHat(device.joystick, i, device.hats[i]);
    }

    private void Unplug(Device device) {
        devices.Remove(device.id);
        if (device.joystick != IntPtr.Zero && SDL_JoystickFromInstanceID(device.instanceId) == device.joystick) {
            for (int i = 0; i < SDL_NumJoysticks(); i++) {
                if (SDL_JoystickGetDeviceInstanceID(i) == device.instanceId) SDL_JoystickDetachVirtual(i);
            }
            SDL_JoystickClose(device.joystick);
        }
        device.joystick = IntPtr.Zero;
        if (device.namePtr != IntPtr.Zero) Marshal.FreeCoTaskMem(device.namePtr);
        device.namePtr = IntPtr.Zero;
    }

    private void UnplugAll() {
        foreach (Device device in new List<Device>(devices.Values)) Unplug(device);
    }

    /// <summary>
    /// A physical pad would run its motors when SDL asks it to rumble. Here the request only
    /// appends a note line to the control file for the device whose serial matches the userdata
    /// given at Attach. Returning 0 tells SDL the rumble succeeded.
    /// </summary>
    private int OnRumble(IntPtr userdata, ushort low, ushort high) {
        foreach (Device device in devices.Values) {
            if (device.serial != userdata.ToInt32()) continue;
            File.AppendAllText(Path.Combine(dir, "control"), "note rumble " + device.id + " low=" + low + " high=" + high + "\n");
        }
        return 0;
    }

    // evdev range min..max to SDL's -32768..32767
    private static short Scale(int value, int min, int max) {
        if (max <= min) return 0;
        double scaled = (value - min) * 65535.0 / (max - min) - 32768.0;
        return (short)Math.Round(Math.Min(Math.Max(scaled, -32768.0), 32767.0));
    }

    private static int ParseInt(string text) {
        if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return int.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return int.Parse(text, CultureInfo.InvariantCulture);
    }

    // Words split at spaces, except inside double quotes (which are dropped)
    private static List<string> Split(string line) {
        var words = new List<string>();
        var word = new StringBuilder();
        bool quoted = false;
        foreach (char c in line.Trim()) {
            if (c == '"') quoted = !quoted;
            else if (char.IsWhiteSpace(c) && !quoted) {
                if (word.Length > 0) words.Add(word.ToString());
                word.Clear();
            } else word.Append(c);
        }
        if (word.Length > 0) words.Add(word.ToString());
        return words;
    }

    private sealed class Device {
        public string id;
        public string name;
        public int serial;
        public ushort vendor;
        public ushort product;
        public int[] keys = new int[0];
        public int[] absCodes;
        public int[] absMin;
        public int[] absMax;
        public bool rumble;
        public bool gameController;
        public short[] axes;
        public byte[] buttons;
        public byte[] hats = new byte[0];
        public IntPtr namePtr;
        public IntPtr joystick; // this stand-in's open of the virtual joystick
        public int instanceId;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct SDL_VirtualJoystickDesc {
        public ushort version;
        public ushort type;
        public ushort naxes;
        public ushort nbuttons;
        public ushort nhats;
        public ushort vendor_id;
        public ushort product_id;
        public ushort padding;
        public uint button_mask;
        public uint axis_mask;
        public IntPtr name;
        public IntPtr userdata;
        public IntPtr Update;
        public IntPtr SetPlayerIndex;
        public IntPtr Rumble;
        public IntPtr RumbleTriggers;
        public IntPtr SetLED;
        public IntPtr SendEffect;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int RumbleCallback(IntPtr userdata, ushort lowFrequencyRumble, ushort highFrequencyRumble);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl)]
    private static extern int setenv([MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value, int overwrite);

    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool SDL_SetHint([MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);

    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int SDL_InitSubSystem(uint flags);

    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    private static extern uint SDL_WasInit(uint flags);

    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr SDL_GetError();

    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int SDL_NumJoysticks();

    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int SDL_JoystickAttachVirtualEx(ref SDL_VirtualJoystickDesc desc);

    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int SDL_JoystickDetachVirtual(int deviceIndex);

    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int SDL_JoystickGetDeviceInstanceID(int deviceIndex);

    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr SDL_JoystickFromInstanceID(int instanceId);

    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr SDL_JoystickOpen(int deviceIndex);

    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    private static extern void SDL_JoystickClose(IntPtr joystick);

    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int SDL_JoystickSetVirtualHat(IntPtr joystick, int hat, byte value);
}
