using System;

namespace Rewired.InputSources.SDL2 {

    /// <summary>
    /// Holds a native pointer. It does not free it: its owner closes it through SDL.
    /// </summary>
    internal abstract class IntPtrWrapper {

        private readonly IntPtr _ptr;

        protected IntPtrWrapper(IntPtr ptr) {
            _ptr = ptr;
        }

        public bool IsValid {
            get {
                return _ptr != IntPtr.Zero;
            }
        }

        public static explicit operator IntPtr(IntPtrWrapper wrapper) {
            return wrapper._ptr;
        }
    }

    /// <summary>
    /// An SDL_Joystick pointer.
    /// </summary>
    internal class SDLJoystick : IntPtrWrapper {
        public SDLJoystick(IntPtr ptr) : base(ptr) { }
    }

    /// <summary>
    /// An SDL_GameController pointer.
    /// </summary>
    internal class SDLGameController : IntPtrWrapper {
        public SDLGameController(IntPtr ptr) : base(ptr) { }
    }
}
