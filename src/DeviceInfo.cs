/*
 * Holds the identity, capability strings and optional hidraw connection of one input device, and
 * decides whether two such records describe the same device. The comparison checks IDs, product
 * name, Bluetooth flag, device node and connection, in that order, and stops at the first
 * mismatch.
 */
using System;

internal class DeviceInfo
{
    // Nested Types

    public class CapabilityStrings
    {
        public string Abs;
        public string Ev;
        public string Ff;
        public string Key;
        public string Led;
        public string Msc;
        public string Rel;
        public string Snd;
        public string Sw;
    }

    // Fields

    public string ParentSysPath;
    public readonly CapabilityStrings Capabilities;
    public readonly DeviceExtras Extras;
    public string SysPath;
    public string SysName;
    public string SysNum;
    public string DevNode;
    public string DevType;
    public string SystemName;
    public bool IsInitialized;
    public bool IsBluetooth;
    public string BusType;
    public string BluetoothAddress;
    public string Version;
    public int VendorId;
    public int ProductId;
    public string Manufacturer;
    public string Product;
    public string SerialNumber;
    public HidrawDeviceInfo? Connection;

    // Properties
    public Rewired.PidVid ProductVendorIds
    {
        get
        {
            // Casting to ushort keeps only the low 16 bits, so a VendorId of 0x1054C becomes
            // 0x054C; the product ID is passed first.
            return new Rewired.PidVid((ushort)this.ProductId, (ushort)this.VendorId);
        }
    }

    // Methods
    public DeviceInfo()
    {
        // These readonly members are created here, so they are never null on a constructed
        // instance.
        this.Capabilities = new CapabilityStrings();
        this.Extras = new DeviceExtras();
    }

    public bool IsEquivalentTo(DeviceInfo other)
    {
        if (other == null) {
            return false;
        }
        if (this.VendorId != other.VendorId) {
            return false;
        }
        if (this.ProductId != other.ProductId) {
            return false;
        }
        // String != compares contents, so two null Product values count as equal.
        if (this.Product != other.Product) {
            return false;
        }
        if (this.IsBluetooth != other.IsBluetooth) {
            return false;
        }
        if (this.DevNode != other.DevNode) {
            return false;
        }
        // Both connections must be absent or both present; this check also ensures .Value below is
        // read only when both exist.
        if (this.Connection.HasValue != other.Connection.HasValue) {
            return false;
        }
        if (this.Connection.HasValue && !string.Equals(this.Connection.Value.DevNode, other.Connection.Value.DevNode)) {
            return false;
        }
        return true;
    }
}
