/*
 * Numbers SDL's standard controller axes from zero, with left stick X first. INVALID is -1 and MAX
 * equals the real axis count, six.
 */
namespace Rewired.InputSources.SDL2
{
    internal static partial class SDL
    {
        internal enum SDL_GameControllerAxis
        {
            SDL_CONTROLLER_AXIS_INVALID = -1,
            SDL_CONTROLLER_AXIS_LEFTX,
            SDL_CONTROLLER_AXIS_LEFTY,
            SDL_CONTROLLER_AXIS_RIGHTX,
            SDL_CONTROLLER_AXIS_RIGHTY,
            SDL_CONTROLLER_AXIS_TRIGGERLEFT,
            SDL_CONTROLLER_AXIS_TRIGGERRIGHT,
            SDL_CONTROLLER_AXIS_MAX
        }
    }
}
