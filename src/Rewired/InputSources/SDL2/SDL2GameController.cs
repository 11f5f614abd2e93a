using System;

namespace Rewired.InputSources.SDL2 {

    /// <summary>
    /// A game controller opened through SDL2: SDL maps its elements to the standard controller axes and buttons.
    /// </summary>
    internal class SDL2GameController : SDL2Joystick {

        public SDL2GameController(SDLGameController gameController, SDLDeviceInfo info)
            : base(gameController, info, ControllerKind.Gamepad,
                (int)SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_MAX,
                (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_MAX,
                0,
                SDL.SDL_GameControllerHasRumble((IntPtr)gameController)) {
        }

        protected override void CloseNative(IntPtr ptr) {
            SDL.SDL_GameControllerClose(ptr);
        }

        protected override int Rumble(IntPtr ptr, ushort lowFrequency, ushort highFrequency, uint durationMs) {
            return SDL.SDL_GameControllerRumble(ptr, lowFrequency, highFrequency, durationMs);
        }
    }
}
