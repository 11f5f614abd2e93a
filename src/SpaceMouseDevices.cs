/// <summary>
/// Known 3D mouse devices and their axis settings.
/// </summary>
internal static class SpaceMouseDevices {
    private const float PERUSAL_COMPENSATION_FACTOR = 0.034f;

    /// <summary>Returns true if a matching device entry exists and is enabled.</summary>
    public static bool IsSupported(ushort vendorId, ushort productId, string deviceName = null) {
        // FindMatch returns the first entry that matches, whether or not it is enabled, so an
        // earlier disabled match decides the answer even if a later entry is enabled.
        DeviceEntry rule = FindMatch(vendorId, productId, deviceName);
        if (rule == null) return false;
        return rule.IsEnabled;
    }

    /// <summary>Returns the dead zone of the matching device entry, or 0 if none matches.</summary>
    public static float GetTimeout(ushort vendorId, ushort productId, string deviceName = null) {
        DeviceEntry rule = FindMatch(vendorId, productId, deviceName);
        // An unmatched device yields 0; for vendor 0x046D and product 0xC627 the Space Explorer
        // entry gives 0.034.
        if (rule == null) return 0f;
        return rule.Timeout;
    }

    /// <summary>Gets the axis minimum, maximum and center value of an enabled device matching vendor and product id.</summary>
    public static bool TryGetAxisRanges(ushort vendorId, ushort productId, out int min, out int max, out int zero) {
        return TryGetAxisRanges(vendorId, productId, null, out min, out max, out zero);
    }

    /// <summary>
    /// Unlike FindMatch, this loop skips disabled entries and goes on to later matches, so it can
    /// settle on a different entry than IsSupported or GetTimeout. For example, 0x046D with 0xC626
    /// returns -350, 350 and 0.
    /// </summary>
    public static bool TryGetAxisRanges(ushort vendorId, ushort productId, string deviceName, out int min, out int max, out int zero) {
        for (int i = 0; i < entries.Length; i++) {
            if (entries[i].Matches(vendorId, productId, deviceName) && entries[i].IsEnabled) {
                min   = entries[i].MinAxis;
                max   = entries[i].MaxAxis;
                zero   = entries[i].CenterValue;
                return true;
            }
        }
        // The out parameters must be assigned on every path, so a miss reports all three as 0
        // alongside false.
        min = max = zero = 0;
        return false;
    }

    /// <summary>Returns true if any device entry matches.</summary>
    public static bool IsKnownDevice(ushort vendorId, ushort productId, string deviceName = null) {
        return AnyMatch(vendorId, productId, deviceName);
    }
    /// <summary>
    /// IsEnabled is not checked here, so disabled entries still count as known.
    /// </summary>
    private static bool AnyMatch(ushort vendorId, ushort productId, string deviceName = null) {
        for (int i = 0; i < entries.Length; i++) {
            if (entries[i].Matches(vendorId, productId, deviceName)) return true;
        }
        return false;
    }

    /// <summary>
    /// Array order decides ties. With the SpaceNavigator ids but the name "Space Explorer", index 0
    /// already matches by ids and is returned, not the named entry.
    /// </summary>
    private static DeviceEntry FindMatch(ushort vendorId, ushort productId, string deviceName = null) {
        for (int i = 0; i < entries.Length; i++) {
            if (entries[i].Matches(vendorId, productId, deviceName)) {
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
        public readonly float Timeout;

        public DeviceEntry(ushort vid, ushort pid, string name, bool enabled, int min, int max, int zero, float timeout) {
            VendorId    = vid;
            ProductId   = pid;
            // A null name is stored as empty, and name matching requires a non-empty caller name,
            // so such an entry can only ever match by ids.
            if (name != null) { Name = name; }
            else { Name = string.Empty; }
            IsEnabled = enabled;
            MinAxis      = min;
            MaxAxis      = max;
            CenterValue      = zero;
            Timeout       = timeout;
        }

        public bool Matches(ushort vid, ushort pid) {
            return VendorId == vid && ProductId == pid;
        }
        public bool Matches(ushort vid, ushort pid, string name) {
            // A non-empty name equal to Name matches on its own, whatever the ids are. A null or
            // empty name falls back to comparing vendor and product id only.
            return (VendorId == vid && ProductId == pid) || (!string.IsNullOrEmpty(name) && Name == name);
        }
        public bool Matches(string name) {
            return !string.IsNullOrEmpty(name) && Name == name;
        }
    }

}
