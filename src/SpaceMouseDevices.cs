/// <summary>
/// Known 3D mouse devices and their axis settings.
/// </summary>
internal static class SpaceMouseDevices {
    private const float PERUSAL_COMPENSATION_FACTOR = 0.034f;

    /// <summary>Returns true if a matching device entry exists and is enabled.</summary>
    public static bool IsSupported(ushort vendorId, ushort productId, string actionName = null) {
        DeviceEntry rule = FindMatch(vendorId, productId, actionName);
        if (rule == null) return false;
        return rule.IsEnabled;
    }

    /// <summary>Returns the dead zone of the matching device entry, or 0 if none matches.</summary>
    public static float GetDeadZone(ushort vendorId, ushort productId, string actionName = null) {
        DeviceEntry rule = FindMatch(vendorId, productId, actionName);
        if (rule == null) return 0f;
        return rule.DeadZone;
    }

    /// <summary>Gets the axis minimum, maximum and center value of an enabled device matching vendor and product id.</summary>
    public static bool TryGetAxisRanges(ushort vendorId, ushort productId, out int xScale, out int yScale, out int zScale) {
        return TryGetAxisRanges(vendorId, productId, null, out xScale, out yScale, out zScale);
    }

    public static bool TryGetAxisRanges(ushort vendorId, ushort productId, string actionName, out int xScale, out int yScale, out int zScale) {
        for (int i = 0; i < entries.Length; i++) {
            if (entries[i].Matches(vendorId, productId, actionName) && entries[i].IsEnabled) {
                xScale   = entries[i].MinAxis;
                yScale   = entries[i].MaxAxis;
                zScale   = entries[i].CenterValue;
                return true;
            }
        }
        xScale = yScale = zScale = 0;
        return false;
    }

    /// <summary>Returns true if any device entry matches.</summary>
    public static bool IsKnownDevice(ushort vendorId, ushort productId, string actionName = null) {
        return AnyMatch(vendorId, productId, actionName);
    }
    private static bool AnyMatch(ushort vendorId, ushort productId, string actionName = null) {
        for (int i = 0; i < entries.Length; i++) {
            if (entries[i].Matches(vendorId, productId, actionName)) return true;
        }
        return false;
    }

    private static DeviceEntry FindMatch(ushort vendorId, ushort productId, string actionName = null) {
        for (int i = 0; i < entries.Length; i++) {
            if (entries[i].Matches(vendorId, productId, actionName)) {
                return entries[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Known device entries.
    /// </summary>
    private static DeviceEntry[] entries = new DeviceEntry[] {
        new DeviceEntry(0x046D, 0xC626, "SpaceNavigator", true, -350, 350, 0, 0.034f),
        new DeviceEntry(0x046D, 0xC628, "SpaceNavigator for Notebooks", true, -350, 350, 0, 0.034f),
        new DeviceEntry(0x046D, 0xC627, "Space Explorer", true, -350, 350, 0, 0.034f),
    };

    /// <summary>
    /// One device profile, matched by vendor and product id or by name.
    /// </summary>
    private class DeviceEntry {
        public readonly ushort VendorId;
        public readonly ushort ProductId;
        public readonly string Name;
        public readonly bool IsEnabled;
        public readonly int MinAxis;
        public readonly int MaxAxis;
        public readonly int CenterValue;
        public readonly float DeadZone;

        public DeviceEntry(ushort vid, ushort pid, string action, bool run, int x, int y, int z, float sc) {
            VendorId    = vid;
            ProductId   = pid;
            if (action != null) { Name = action; }
            else { Name = string.Empty; }
            IsEnabled = run;
            MinAxis      = x;
            MaxAxis      = y;
            CenterValue      = z;
            DeadZone       = sc;
        }

        public bool Matches(ushort vid, ushort pid) {
            return VendorId == vid && ProductId == pid;
        }
        public bool Matches(ushort vid, ushort pid, string action) {
            return (VendorId == vid && ProductId == pid) || (!string.IsNullOrEmpty(action) && Name == action);
        }
        public bool Matches(string action) {
            return !string.IsNullOrEmpty(action) && Name == action;
        }
    }

}
