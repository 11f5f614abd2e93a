/// <summary>
/// Sizes and offsets of the native structures whose layout depends on the pointer size.
/// </summary>
internal static class InputEventLayout {

    public static class Timeval {
        public static int Size { get { return 2 * System.IntPtr.Size; } } // sizeof(struct timeval)
    }

    public static class EventLayout {
        public static int TypeOffset { get { return 2 * System.IntPtr.Size; } } // offsetof(struct input_event, type)
    }
}
