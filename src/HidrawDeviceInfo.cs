using System;

internal struct HidrawDeviceInfo
{
    public string DevNode;
    public string SysPath;

    /// <summary>
    /// Vendor ID of the device
    /// </summary>
    public ushort VendorId;

    /// <summary>
    /// Product ID of the device
    /// </summary>
    public ushort ProductId;

    public string ProductName;
    public ushort Version;
    public string Manufacturer;
    public string SerialNumber;

    public ushort UsagePage;
    public ushort Usage;

    public bool IsBluetooth;

    public int InterfaceNumber;

    public uint InputReportLength;
    public uint OutputReportLength;
    public uint FeatureReportLength;
}
