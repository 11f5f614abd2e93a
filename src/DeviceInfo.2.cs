/*
 * Holds the descriptive and identifying data for one input device, plus the InputFlags that
 * DeviceMatcher fills with capabilities. Callers set the fields directly. ComputeIdentity then
 * derives VidPid and InstanceGuid from them, and IsSameDevice compares two records.
 */
using System;
using Rewired;
using Rewired.Utils;

internal class DeviceInfo {

    public string DisplayName;
    public readonly ElementLabels Labels;
    /// <summary>
    /// The reference is readonly, but DeviceMatcher.ReadCapabilities changes the object itself.
    /// </summary>
    public readonly InputFlags RawState;

    public string Manufacturer;
    public string Suffix;
    public string Prefix;
    public string Serial;
    public string HashSource;
    public string Category;

    public string ProductName;
    public bool IsPresent;
    public bool IsVirtual;
    public string Tag;
    public string Details;
    public string Location;
    public int ProductId;
    public int VendorId;
    public string Description;
    public string ProductKey;
    public string Alias;

    public Rewired.PidVid VidPid;
    public System.Guid InstanceGuid;

    public DeviceInfo() {
        Labels = new DeviceInfo.ElementLabels();
        RawState = new InputFlags();
    }

    /// <summary>
    /// Call after VendorId, ProductId and HashSource are set, or the derived values stay default.
    /// The ids are cast to ushort, so only their low 16 bits are kept.
    /// </summary>
    public void ComputeIdentity() {
        VidPid = new PidVid((ushort)VendorId, (ushort)ProductId);
        this.InstanceGuid = MiscTools.CreateGuidHashSHA1(HashSource);
    }

    /// <summary>
    /// String fields compare by value with ==. Names, labels, serial and location play no part.
    /// </summary>
    public bool IsSameDevice(DeviceInfo c) {
        if (c == null) return false;
        if (this.ProductId != c.ProductId) return false;
        if (this.VendorId != c.VendorId) return false;
        if (this.ProductKey != c.ProductKey) return false;
        if (this.IsVirtual != c.IsVirtual) return false;
        if (this.HashSource != c.HashSource) return false;
        return true;
    }

    public class ElementLabels {
        public string ButtonLabel;
        public string AxisLabel;
        public string HatLabel;
        public string MotionLabel;
        public string TouchLabel;
        public string GestureLabel;
        public string PoseLabel;
        public string SensorLabel;
        public string ExtraLabel;
    }

}
