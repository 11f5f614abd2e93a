namespace Rewired.InputSources.SDL2 {

    /// <summary>
    /// The values of a device's elements as SDL last reported them.
    /// </summary>
    internal class JoystickState {

        public readonly float[] axes; // -1 to 1
        public readonly bool[] buttons;
        public readonly bool[] buttonsPressedThisFrame; // a press since the last ResetState, kept even if released again
        public readonly byte[] hats; // SDL_HAT_* bits

        public JoystickState(int axisCount, int buttonCount, int hatCount) {
            axes = new float[axisCount];
            buttons = new bool[buttonCount];
            buttonsPressedThisFrame = new bool[buttonCount];
            hats = new byte[hatCount];
        }
    }
}
