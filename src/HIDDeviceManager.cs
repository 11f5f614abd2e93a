/*
 * Declares write options as combinable bit flags and a sequentially laid out record describing one
 * connected HID device: identity strings, vendor and product ids, usage, connection index and
 * report lengths.
 */
using System;
using System.Runtime.InteropServices;

[Flags]
internal enum DeviceWriteFlags {
    None = 0,
    WriteDirect = 1,
    IgnoreExpectedReportSize = 2
}

[StructLayout(LayoutKind.Sequential)]
internal struct DeviceInfo {
	public string Manufacturer;
	public string ProductName;
    public ushort VendorId;
    public ushort ProductId;
	public string SerialNumber;
    public ushort VersionNumber;
	public string DevicePath;
	public string InstanceId;
    public ushort UsagePage;
    public ushort Usage;
    public bool IsXInput;
    public int ConnectionIndex;
    public uint InputReportLength;
    public uint OutputReportLength;
    public uint FeatureReportLength;
}
