// HID usages the plug-in tells apart.
internal class HidUsages {
    public static readonly HidUsages Default = new HidUsages();

    // Generic Desktop joystick, gamepad and multi-axis controller
    public bool IsKnownUsage(ushort usage) {
        return usage == 0x04 || usage == 0x05 || usage == 0x08;
    }

    // True for a one-sided axis that rests at its minimum: Generic Desktop slider,
    // Simulation Controls throttle, accelerator, brake and clutch.
    public static bool IsZeroBasedAxis(ushort usagePage, ushort usage) {
        if (usagePage == 0x01) return usage == 0x36;
        if (usagePage == 0x02) return usage == 0xBB || usage == 0xC4 || usage == 0xC5 || usage == 0xC6;
        return false;
    }
}
