/*
 * Holds the DeviceInfo a device source was built from and answers every identity query from it. It
 * also keeps two GUIDs, each hashed with SHA-256 from a descriptive string. Subclasses set
 * hidDriver and extension. The base then forwards UpdateDevice to the driver, lets the driver's
 * presence decide how identifiers are built and how devices are matched, and disposes the driver
 * along with itself. ComputeIdentifiers runs in the constructor, before any subclass can assign
 * hidDriver, so a subclass that sets a driver must call it again to get the hidraw-based
 * identifiers.
 */
using Rewired;
using Rewired.Data;
using Rewired.Data.Mapping;
using Rewired.HID.Drivers;
using Rewired.Utils;
using System;
using System.Text;
using UnityEngine;

internal abstract class DeviceSourceBase : IDeviceSource, IDisposable
{
    // Fields

    protected Rewired.HID.Drivers.HIDDeviceDriver hidDriver;
    protected Rewired.Controller.Extension extension;
    /// <summary>
    /// The identity GUID separates interfaces and connections of one product. The fallback GUID
    /// leaves out the interface number in the hidraw case and otherwise equals the identity GUID.
    /// </summary>
    private Guid identityGuid;
    private Guid fallbackGuid;
    private bool disposed;
    private readonly DeviceInfo deviceInfo;
    protected const int DefaultPollInterval = 50;

    // Properties

    public abstract InputDeviceType DeviceType { get; }
    public abstract bool SupportsVibration { get; }
    public abstract int VibrationMotorCount { get; }
    public DeviceInfo Info { get { return this.GetDeviceInfo(); } }
    public string ProductName { get { return this.GetProductName(); } }
    public string Manufacturer { get { return this.GetManufacturer(); } }
    public int VendorId { get { return this.GetVendorId(); } }
    public int ProductId { get { return this.GetProductId(); } }
    public bool IsBluetooth { get { return this.GetIsBluetooth(); } }

    // Methods

    public DeviceSourceBase(DeviceInfo deviceInfo)
    {
        // A null info is rejected here because every getter and ComputeIdentifiers read it without
        // further checks.
        if (deviceInfo == null) {
            throw new ArgumentNullException("deviceInfo");
        }
        this.deviceInfo = deviceInfo;
        this.ComputeIdentifiers();
    }

    public DeviceInfo GetDeviceInfo()
    {
        return this.deviceInfo;
    }

    public abstract void UpdateFinished();
    public abstract bool IsDeviceActive();
    public string GetSystemName()
    {
        return this.deviceInfo.SystemName;
    }

    public string GetProductName()
    {
        return this.deviceInfo.Product;
    }

    public string GetManufacturer()
    {
        return this.deviceInfo.Manufacturer;
    }

    public int GetVendorId()
    {
        return this.deviceInfo.VendorId;
    }

    public int GetProductId()
    {
        return this.deviceInfo.ProductId;
    }

    public PidVid GetPidVid()
    {
        return this.deviceInfo.ProductVendorIds;
    }

    public Guid GetIdentityGuid()
    {
        return this.identityGuid;
    }

    public Guid GetFallbackGuid()
    {
        return this.fallbackGuid;
    }

    public bool GetIsBluetooth()
    {
        return this.deviceInfo.IsBluetooth;
    }

    public IControllerDriver GetHidDriver()
    {
        return this.hidDriver;
    }

    public Rewired.Controller.Extension GetExtension()
    {
        return this.extension;
    }

    public virtual void UpdateDevice(UpdateLoopType updateLoopType)
    {
        // Sources without a HID driver do nothing here; subclasses override this method to poll
        // their own input as well.
        if (this.hidDriver != null) {
            this.hidDriver.Update(updateLoopType);
        }
    }

    public abstract void SetVibration(int index, float value, bool stopOthers);
    public abstract void StopVibration();
    public void AssignSource(IDeviceSource source)
    {
    }

    public void ResetDevice()
    {
    }

    public void ReleaseDevice()
    {
    }

    public bool IsSameDevice(DeviceInfo other)
    {
        if (other == null) {
            return false;
        }
        // With a HID driver, two infos naming the same hidraw dev node count as one device,
        // whatever else differs. Without a driver, or when either info has no connection,
        // DeviceInfo.IsEquivalentTo decides.
        if (((this.hidDriver != null) && other.Connection.HasValue) && (this.deviceInfo.Connection.HasValue && string.Equals(other.Connection.Value.DevNode, this.deviceInfo.Connection.Value.DevNode))) {
            return true;
        }
        return this.deviceInfo.IsEquivalentTo(other);
    }

    protected void ComputeIdentifiers()
    {
        // Both strings start as product id, underscore, vendor id; for example, product 2345 of
        // vendor 1234 gives "2345_1234".
        StringBuilder identity = new StringBuilder().Append(this.deviceInfo.ProductVendorIds.productId).Append("_").Append(this.deviceInfo.ProductVendorIds.vendorId);
        StringBuilder fallback = new StringBuilder(identity.ToString());
        // With a driver and a hidraw connection, both strings gain the dev node, sys path, product
        // name and BT or USB. Only the identity string then also gets the interface number, so the
        // two GUIDs differ.
        if ((this.hidDriver != null) && this.deviceInfo.Connection.HasValue) {
            StringBuilder suffix;
            HidrawDeviceInfo connection = this.deviceInfo.Connection.Value;
            suffix = new StringBuilder();
            suffix.Append("_").Append(connection.DevNode);
            if (!string.IsNullOrEmpty(connection.SysPath)) {
                suffix.Append("_").Append(connection.SysPath);
            }
            if (!string.IsNullOrEmpty(connection.ProductName)) {
                suffix.Append("_").Append(connection.ProductName);
            }
            suffix.Append("_").Append(connection.IsBluetooth ? "BT" : "USB");
            fallback.Append(suffix.ToString());
            identity.Append(suffix.ToString());

            identity.Append("_").Append(connection.InterfaceNumber);
        } else {
            // Without a driver, the identity gets the udev dev node, sys path, bus type and
            // serial, skipping empty parts, and the fallback becomes the same string.
            identity.Append("_").Append(this.deviceInfo.DevNode);
            if (!string.IsNullOrEmpty(this.deviceInfo.SysPath)) {
                identity.Append("_").Append(this.deviceInfo.SysPath);
            }
            if (!string.IsNullOrEmpty(this.deviceInfo.BusType)) {
                identity.Append("_").Append(this.deviceInfo.BusType);
            }
            if (!string.IsNullOrEmpty(this.deviceInfo.SerialNumber)) {
                identity.Append("_").Append(this.deviceInfo.SerialNumber);
            }
            fallback = new StringBuilder(identity.ToString());
        }
        // Equal strings always hash to equal GUIDs, so the same device described the same way
        // keeps its identifiers across runs.
        this.identityGuid = MiscTools.CreateGuidHashSHA256(identity.ToString());
        this.fallbackGuid = MiscTools.CreateGuidHashSHA256(fallback.ToString());
    }
    public void Dispose()
    {
        this.DisposeCore(true);
        GC.SuppressFinalize(this);
    }

    ~DeviceSourceBase()
    {
        this.DisposeCore(false);
    }

    protected virtual void DisposeCore(bool disposing)
    {
        if (!this.disposed) {
            // The driver is disposed only on an explicit Dispose. From the finalizer it is left
            // alone, since it may already have been finalized itself.
            if (disposing && (this.hidDriver != null)) {
                ((IDisposable)this.hidDriver).Dispose();
            }
            this.disposed = true;
        }
    }
}
