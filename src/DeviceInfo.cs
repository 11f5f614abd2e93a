using System;

internal class DeviceInfo
{
    // Nested Types

    public class ProductStrings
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

    public string Label;
    public readonly ProductStrings Names;
    public readonly DeviceExtras Extras;
    public string Serial;
    public string Path;
    public string Description;
    public string HardwareId;
    public string Tag;
    public string ProductName;
    public bool Flag;
    public bool IsEnabled;
    public string Revision;
    public string Vendor;
    public string Model;
    public int ProductId;
    public int VendorId;
    public string Manufacturer;
    public string Product;
    public string Location;
    public DeviceInfo2? Connection;

    // Properties
    public Rewired.PidVid ProductVendorIds
    {
        get
        {
            return new Rewired.PidVid((ushort)this.VendorId, (ushort)this.ProductId);
        }
    }

    // Methods
    public DeviceInfo()
    {
        this.Names = new ProductStrings();
        this.Extras = new DeviceExtras();
    }

    public bool IsEquivalentTo(DeviceInfo other)
    {
        if (other == null) {
            return false;
        }
        if (this.ProductId != other.ProductId) {
            return false;
        }
        if (this.VendorId != other.VendorId) {
            return false;
        }
        if (this.Product != other.Product) {
            return false;
        }
        if (this.IsEnabled != other.IsEnabled) {
            return false;
        }
        if (this.HardwareId != other.HardwareId) {
            return false;
        }
        if (this.Connection.HasValue != other.Connection.HasValue) {
            return false;
        }
        if (this.Connection.HasValue && !string.Equals(this.Connection.Value.SystemPath, other.Connection.Value.SystemPath)) {
            return false;
        }
        return true;
    }
}
