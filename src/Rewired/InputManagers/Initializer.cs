/*
 * Picks and builds the Linux desktop input source at startup. A single, lazily created initializer
 * first checks that the player runs on Linux and casts the configuration. It then constructs
 * either the SDL2 manager or the native joystick manager, depending on the configured primary
 * source. Any exception during construction is logged, and null is returned. It also supplies a
 * Linux joystick element identifier tool.
 */
using Rewired.Data;
using Rewired.Interfaces;
using Rewired.Platforms;
using Rewired.Utils;
using System;

namespace Rewired.InputManagers
{
    [CustomObfuscation(rename = false)]
    [CustomClassObfuscation(renamePrivateMembers = true, renamePubIntMembers = false)]
    class Initializer : PlatformInitializer
    {
        static PlatformInitializer _instance;

        /// <summary>
        /// Creates the initializer on the first call and returns that same instance on every later
        /// call.
        /// </summary>
        public static PlatformInitializer GetPlatformInitializer()
        {
            if(_instance == null)
            {
                _instance = new Initializer();
            }

            return _instance;
        }

        /// <summary>
        /// Initialize the input managers.
        /// </summary>
        public override object Initialize(IConfigVars_Internal configVars)
        {
            // On any other platform this returns null at once, without reading the configuration.
            if (UnityTools.platform != Platform.LinuxPlayer)
            {
                return null;
            }

            // The cast throws InvalidCastException if configVars is not a ConfigVars, and that
            // cast sits outside both try blocks.
            ConfigVars cVars = (ConfigVars)configVars;

            if (cVars.linux_primaryInputSource == LinuxStandalonePrimaryInputSource.SDL2)
            {
                try
                {
                    Sdl2PlatformInputManager sdl2Input = new Sdl2PlatformInputManager(cVars, ReInput.GetHardwareJoystickMap_InputManager, ReInput.GetNewJoystickId, true, false, false);
                    if (sdl2Input == null)
                    {
                        throw new Exception();
                    }
                    return sdl2Input;
                }
                catch
                {
                    Logger.LogError("SDL2 could not be initialized! Make sure you have the SDL2 library installed. Please see the documentation for more information. Rewired will fall back to Unity input. Certain features may not be available.");
                }
                return null;
            }
            else
            {
                try
                {
                    // Native mouse, native keyboard and enhanced device support come from
                    // per-platform config values; an exception from this constructor leads to the
                    // warning and a null result.
                    return new JoystickInputManager(cVars, ReInput.GetHardwareJoystickMap_InputManager, ReInput.GetNewJoystickId, true, cVars.GetPlatformVar_useNativeMouse(), cVars.GetPlatformVar_useNativeKeyboard(), cVars.GetPlatformVar_useEnhancedDeviceSupport());
                }
                catch
                {
                    Logger.LogWarning("Unable to initialize Linux native input source. Falling back to Unity input.");
                }
            }
            return null;
        }

        public override IElementIdentifierTool CreateTool(string inputSourceString)
        {
            // The input source string is not used; every call returns a new Linux joystick
            // identifier.
            return new LinuxJoystickIdentifier();
        }
    }
}
