/*
 * Declares the shapes used by input-device code: a pointer-pair struct, a static buffer-size
 * field, Steam presence state, capability and metric records, and the device interface. The
 * IInputDevice contract ties them together by exposing identity, mapping status, driver and
 * lifecycle calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Rewired;
using Rewired.HID.Drivers;

static class NativeTypes
{
	/// <summary>
	/// As a struct it copies by value, so a copy duplicates both pointers but not the memory they
	/// refer to.
	/// </summary>
	public struct NativeHandlePair
	{
		public IntPtr Handle;
		public IntPtr Context;
	}
}

static class InputDeviceNative
{
	public static readonly int EventBufferSize;
}

/// <summary>
/// IsSteamRunning is resolved when it is first called. If libsteam_api cannot be loaded, the
/// failure shows up at that call as a DllNotFoundException.
/// </summary>
static class SteamInterop
{
	private const string SteamApiLibrary = "libsteam_api";
	private const ushort ValveVendorId = (ushort)0x28DE;

	private static readonly System.Collections.Generic.List<PidVid> primaryDeviceIds;
	private static readonly System.Collections.Generic.List<PidVid> secondaryDeviceIds;

	[DllImport(SteamApiLibrary, EntryPoint = "SteamAPI_IsSteamRunning")]
	private static extern bool IsSteamRunning();

	private static bool initialized;
	private static bool available;
}

/// <summary>
/// Plain mutable fields that default to false and 0, so a new instance reports no capabilities
/// until they are set.
/// </summary>
class DeviceCapabilities
{
	public int Version;
	public bool IsConnected;
	public bool HasRumble;
	public bool IsWireless;
	public bool HasAxes;
	public bool HasButtons;
	public bool IsVirtual;
	public bool SupportsHaptics;
	public bool HasHat;
	public bool IsPrimary;
	public bool IsEnabled;
	public bool HasTouchpad;
	public bool IsCalibrated;
	public bool HasGyro;
	public bool HasAccelerometer;
	public bool IsRemapped;
}

/// <summary>
/// Because it extends IDisposable, an owner must dispose each device it creates.
/// </summary>
interface IInputDevice : IDisposable
{
	SOnECLsTJQRWGWDycUaSVimpxHA DeviceInfo { get; }
	string Name { get; }
	string ManufacturerName { get; }
	string ProductName { get; }
	int VendorId { get; }
	int ProductId { get; }
	PidVid Identifier { get; }
	Guid InstanceGuid { get; }
	ControllerMapping Status { get; }
	bool IsExternal { get; }
	HIDDeviceDriver HidDriver { get; }
	Controller.Extension ControllerExtension { get; }
	bool IsSupported { get; }
	int SlotIndex { get; }

	void Poll(UpdateLoopType updateLoopType);
	void Initialize();
	void SetParent(IInputDevice parent);
	void Reset();
	void Stop();
	bool CheckReady();
	bool HasCapability(SOnECLsTJQRWGWDycUaSVimpxHA deviceInfo);
	void SetAxisValue(int axisIndex, float value, bool flag);
	void ClearState();
}

/// <summary>
/// Raw counts plus a dead-zone float; nothing here checks their ranges.
/// </summary>
class DeviceMetrics
{
	public int ButtonCount;
	public int AxisCount;
	public int HatCount;
	public float DeadZone;
}
