/*
 * Declares the P/Invoke calls the SDL2 input source uses and the event layouts it reads.
 * SetPlatform registers ResolveLibrary once for the assembly and picks a file name per platform,
 * so every import under the "SDL2" name loads that file. It has to run before the first SDL call,
 * since it also sets a hint that SDL_Init reads. Names that SDL keeps are decoded without freeing,
 * while mapping text that SDL allocates is copied and then released with SDL_free. Polled events
 * land in the 56-byte SDL_Event union, where the shared type field tells which member to read.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

using Rewired.Platforms;

namespace Rewired.InputSources.SDL2 {

    /// <summary>
    /// Bindings to the native SDL2 library: the calls the SDL2 input source and its devices make.
    /// </summary>
    internal static partial class SDL {

        /// <summary>
        /// Every DllImport here names this string, and ResolveLibrary compares against it to know
        /// which loads to redirect.
        /// </summary>
        private const string nativeLibName = "SDL2";
        /// <summary>
        /// Null until the first SetPlatform call, which is also how SetPlatform knows the resolver
        /// is not yet registered.
        /// </summary>
        private static string _libraryFile;

        /// <summary>
        /// Chooses the native library file for the platform and sets the hints SDL reads in SDL_Init.
        /// </summary>
        public static void SetPlatform(Platform platform) {
            // The runtime allows one resolver per assembly and throws on a second registration, so
            // only the first call registers and later calls only replace the file name.
            if (_libraryFile == null) NativeLibrary.SetDllImportResolver(typeof(SDL).Assembly, ResolveLibrary);
            switch (platform) {
                case Platform.Windows: _libraryFile = "SDL2.dll"; break;
                case Platform.OSX: _libraryFile = "libSDL2-2.0.0.dylib"; break;
                default: _libraryFile = "libSDL2-2.0.so.0"; break;
            }
            SDL_SetHint("SDL_NO_SIGNAL_HANDLERS", "1"); // SDL_QUIT events are not read, so leave SIGINT/SIGTERM to the player
        }

        private static IntPtr ResolveLibrary(string libraryName, Assembly assembly, DllImportSearchPath? searchPath) {
            if (libraryName != nativeLibName) return IntPtr.Zero; // other libraries load as usual
            // NativeLibrary.Load throws when the file cannot be found, so a missing library shows
            // up at the first SDL call rather than as a null handle.
            return NativeLibrary.Load(_libraryFile, assembly, searchPath);
        }

        // SDL hands out const char* it keeps; decode without freeing
        private static string UTF8ToString(IntPtr ptr) {
            // Marshal.PtrToStringUTF8 returns null for a null pointer, so the name wrappers return
            // null when SDL gives no name.
            return Marshal.PtrToStringUTF8(ptr);
        }

        #region SDL.h

        /// <summary>
        /// Returns 0 on success and a negative number on failure.
        /// </summary>
        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_Init(uint flags);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SDL_Quit();

        /// <summary>
        /// Both strings are marshalled as UTF-8 copies for the call. The bool return matches
        /// SDL_bool, an int-sized enum, under the default four-byte bool marshalling, which also
        /// holds for the other bool imports.
        /// </summary>
        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool SDL_SetHint([MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SDL_free(IntPtr memory);

        #endregion

        #region SDL_joystick.h

        /// <summary>
        /// Device indexes run from 0 to this count minus one, and a negative result signals an
        /// error.
        /// </summary>
        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_NumJoysticks();

        /// <summary>
        /// Takes a device index and returns a null pointer on failure, which the wrappers report
        /// through IsValid.
        /// </summary>
        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SDL_JoystickOpen(int deviceIndex);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SDL_JoystickClose(IntPtr joystick);

        /// <summary>
        /// Gives the id that later events for this open joystick carry in their which field, or a
        /// negative value on failure.
        /// </summary>
        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_JoystickInstanceID(IntPtr joystick);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDL_JoystickName")]
        private static extern IntPtr INTERNAL_SDL_JoystickName(IntPtr joystick);
        /// <summary>
        /// Decoded on each call into a new managed string, and a null name yields null.
        /// </summary>
        public static string SDL_JoystickName(IntPtr joystick) {
            return UTF8ToString(INTERNAL_SDL_JoystickName(joystick));
        }

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort SDL_JoystickGetVendor(IntPtr joystick);

        // SDL_JoystickGUID is 16 bytes by value, returned in the same registers as a Guid
        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern Guid SDL_JoystickGetDeviceGUID(int deviceIndex);

        /// <summary>
        /// Parses 32 hex digits into the 16-byte GUID. SDL_GameControllerMappingForGUID uses it to
        /// turn a Guid back into SDL's value.
        /// </summary>
        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        private static extern Guid SDL_JoystickGetGUIDFromString([MarshalAs(UnmanagedType.LPUTF8Str)] string pchGUID);

        /// <summary>
        /// Each of these counts is negative when SDL reports an error for the pointer.
        /// </summary>
        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_JoystickNumAxes(IntPtr joystick);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_JoystickNumButtons(IntPtr joystick);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_JoystickNumHats(IntPtr joystick);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_JoystickNumBalls(IntPtr joystick);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SDL_JoystickHasRumble(IntPtr joystick);

        /// <summary>
        /// Returns 0 on success and -1 when rumble is unsupported. SDL stops the motors once
        /// durationMs has passed.
        /// </summary>
        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_JoystickRumble(IntPtr joystick, ushort lowFrequencyRumble, ushort highFrequencyRumble, uint durationMs);

        #endregion

        #region SDL_gamecontroller.h

        /// <summary>
        /// Takes a device index, so it can be asked before opening, and true means SDL has a
        /// mapping for the device.
        /// </summary>
        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SDL_IsGameController(int deviceIndex);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SDL_GameControllerOpen(int deviceIndex);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SDL_GameControllerClose(IntPtr gameController);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDL_GameControllerName")]
        private static extern IntPtr INTERNAL_SDL_GameControllerName(IntPtr gameController);
        public static string SDL_GameControllerName(IntPtr gameController) {
            return UTF8ToString(INTERNAL_SDL_GameControllerName(gameController));
        }

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SDL_GameControllerGetJoystick(IntPtr gameController);

        /// <summary>
        /// Adds or replaces one mapping line, returning 1 when added, 0 when an existing mapping
        /// was updated and -1 on error.
        /// </summary>
        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_GameControllerAddMapping([MarshalAs(UnmanagedType.LPUTF8Str)] string mappingString);

        // Returns an SDL_malloc'd string, or NULL when SDL has no mapping for the GUID
        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDL_GameControllerMappingForGUID")]
        private static extern IntPtr INTERNAL_SDL_GameControllerMappingForGUID(Guid guid);

        /// <summary>
        /// The mapping SDL has for the GUID (a Guid parsed from the GUID's hex text), or "" when it has none.
        /// </summary>
        public static string SDL_GameControllerMappingForGUID(Guid guid) {
            // The Guid goes through its 32-digit hex text and SDL's parser, which rebuilds the
            // 16-byte value passed by value to SDL.
            IntPtr ptr = INTERNAL_SDL_GameControllerMappingForGUID(SDL_JoystickGetGUIDFromString(guid.ToString("N"))); // "N" gives back the hex text in SDL's byte order
            if (ptr == IntPtr.Zero) return string.Empty;
            // The text is copied into a managed string before SDL_free releases the native block;
            // swapping these two steps would read freed memory.
            string mapping = UTF8ToString(ptr);
            SDL_free(ptr);
            return mapping;
        }

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SDL_GameControllerHasRumble(IntPtr gameController);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_GameControllerRumble(IntPtr gameController, ushort lowFrequencyRumble, ushort highFrequencyRumble, uint durationMs);

        #endregion

        #region SDL_events.h

        /// <summary>
        /// Writes the next queued event into the block at sdlEvent and returns 1, or returns 0 when
        /// the queue is empty. The block must hold at least 56 bytes.
        /// </summary>
        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_PollEvent(IntPtr sdlEvent);

        /// <summary>
        /// Polled events are told apart by these values in their first four bytes, so the values
        /// must match SDL's numbering exactly. A type not listed here still reads, just without a
        /// name.
        /// </summary>
        public enum SDL_EventType : uint {
            SDL_JOYAXISMOTION = 0x600,
            SDL_JOYBALLMOTION = 0x601,
            SDL_JOYHATMOTION = 0x602,
            SDL_JOYBUTTONDOWN = 0x603,
            SDL_JOYBUTTONUP = 0x604,
            SDL_JOYDEVICEADDED = 0x605,
            SDL_JOYDEVICEREMOVED = 0x606,
            SDL_CONTROLLERAXISMOTION = 0x650,
            SDL_CONTROLLERBUTTONDOWN = 0x651,
            SDL_CONTROLLERBUTTONUP = 0x652,
            SDL_CONTROLLERDEVICEADDED = 0x653,
            SDL_CONTROLLERDEVICEREMOVED = 0x654,
            SDL_CONTROLLERDEVICEREMAPPED = 0x655
        }

        // Each event struct starts with Uint32 type, Uint32 timestamp, SDL_JoystickID which (C field names in comments)

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_JoyAxisEvent {
            public SDL_EventType type;
            public uint timestamp;
            public int which;
            /// <summary>
            /// Axis sits at offset 12, and the three padding bytes put axisValue at 16, as in SDL's
            /// layout; padding4 brings the struct to 20 bytes.
            /// </summary>
            public byte axis;
            private byte padding1;
            private byte padding2;
            private byte padding3;
            public short axisValue; // value
            private ushort padding4;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_JoyBallEvent {
            public SDL_EventType type;
            public uint timestamp;
            public int which;
            public byte ball;
            private byte padding1;
            private byte padding2;
            private byte padding3;
            public short xrel;
            public short yrel;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_JoyHatEvent {
            public SDL_EventType type;
            public uint timestamp;
            public int which;
            public byte hat;
            /// <summary>
            /// Hat and value take offsets 12 and 13, and two padding bytes round the struct to 16.
            /// </summary>
            public byte hatValue; // value: SDL_HAT_* bits
            private byte padding1;
            private byte padding2;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_JoyButtonEvent {
            public SDL_EventType type;
            public uint timestamp;
            public int which;
            public byte button;
            /// <summary>
            /// SDL stores 1 here for pressed and 0 for released.
            /// </summary>
            public byte state;
            private byte padding1;
            private byte padding2;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_JoyDeviceEvent {
            public SDL_EventType type;
            public uint timestamp;
            public int which; // device index when added, instance id when removed
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_ControllerAxisEvent {
            public SDL_EventType type;
            public uint timestamp;
            public int which;
            /// <summary>
            /// Numbered as SDL_GameControllerAxis, not by the device's raw axis index.
            /// </summary>
            public byte axis;
            private byte padding1;
            private byte padding2;
            private byte padding3;
            public short axisValue; // value
            private ushort padding4;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_ControllerButtonEvent {
            public SDL_EventType type;
            public uint timestamp;
            public int which;
            public byte button;
            public byte state;
            private byte padding1;
            private byte padding2;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_ControllerDeviceEvent {
            public SDL_EventType type;
            public uint timestamp;
            public int which; // device index when added, instance id when removed or remapped
        }

        /// <summary>
        /// The SDL_Event union (56 bytes); only the members the input source reads.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 56)]
        public struct SDL_Event {
            /// <summary>
            /// Every member starts at offset 0, so type reads the first four bytes that all members
            /// share. Check it before reading a member, since the other members then hold unrelated
            /// bytes.
            /// </summary>
            [FieldOffset(0)] public SDL_EventType type;
            [FieldOffset(0)] public SDL_JoyAxisEvent jaxis;
            [FieldOffset(0)] public SDL_JoyBallEvent jball;
            [FieldOffset(0)] public SDL_JoyHatEvent jhat;
            [FieldOffset(0)] public SDL_JoyButtonEvent jbutton;
            [FieldOffset(0)] public SDL_JoyDeviceEvent jdevice;
            [FieldOffset(0)] public SDL_ControllerAxisEvent caxis;
            [FieldOffset(0)] public SDL_ControllerButtonEvent cbutton;
            [FieldOffset(0)] public SDL_ControllerDeviceEvent cdevice;

            public void ReadFrom(IntPtr ptr) {
                // Assigning this replaces the whole value in place, so it only takes effect when
                // called on a variable or field, not on a copy such as a property result. The
                // pointer must reference at least 56 readable bytes.
                this = Marshal.PtrToStructure<SDL_Event>(ptr);
            }
        }

        #endregion
    }
}
