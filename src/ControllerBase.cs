/*
 * Defines the abstract base for a joystick-like device source. It declares the element queries
 * that subclasses must supply: counts, axis, button and hat reads, and element names. It also
 * republishes the identity and description held by DeviceSourceBase under the property names the
 * gamepad and device-source interfaces expect. Each instance takes a sequence number from a static
 * counter when it is built; that number is also its sort order, and SetInstanceId can replace it.
 * DebugLog2 prefixes messages for the Rewired logger, but only in builds that define LINUXDEBUG.
 */
using System;
using System.Diagnostics;
using Rewired;
using Rewired.Data;
using UnityEngine;
using Controller = Rewired.Controller;

internal abstract class ControllerBase : DeviceSourceBase, IGamepadSource, IDeviceSource, IDisposable
{
	private int instanceId;

	private bool disposed;

	private static int nextInstanceIdCounter;

	public abstract int ButtonCount { get; }

	public abstract int AxisCount { get; }

	public abstract int HatCount { get; }

	public abstract bool HasElements { get; }

	public abstract InputSource SourceKind { get; }

	public abstract bool HasReceivedInput { get; }

	public abstract float GetAxisState(int index);

	public abstract int GetAxisRawValue(int index);

	public abstract bool IsButtonDown(int index);

	public abstract int GetHatValue(int index);

	public abstract void GetElementNames(int index, out string name, out string longName);

	public Guid DeviceInstanceGuid { get { return GetIdentityGuid(); } }
	public Guid DevicePersistentGuid { get { return GetFallbackGuid(); } }
	public string DeviceName { get { return GetProductName(); } }
	public string SystemName { get { return GetSystemName(); } }
	public PidVid DevicePidVid { get { return GetPidVid(); } }
	/// <summary>
	/// Parses the device info's version text as hexadecimal, so "0111" gives 273; text that does
	/// not parse gives 0.
	/// </summary>
	public int HardwareVersion { get { int version; return int.TryParse(GetDeviceInfo().Version, System.Globalization.NumberStyles.HexNumber, null, out version) ? version : 0; } } // udev "id/version", hex
	/// <summary>
	/// Controllers sort by construction order unless SetInstanceId has replaced the number.
	/// </summary>
	public int SortOrder { get { return GetInstanceId(); } }
	public bool IsBluetoothDevice { get { return GetIsBluetooth(); } }
	public Controller.Extension ControllerExtension { get { return GetExtension(); } }
	public Guid instanceGuid { get { return GetIdentityGuid(); } }
	public string name { get { return GetSystemName(); } }
	public bool isBluetoothDevice { get { return GetIsBluetooth(); } }
	public string productName { get { return GetProductName(); } }
	public string manufacturerName { get { return GetManufacturer(); } }
	public object identifier { get { return GetPidVid(); } }
	public void StartPolling() { ResetDevice(); }
	public void StopPolling() { ReleaseDevice(); }

	protected ControllerBase(DeviceInfo deviceInfo)
		: base(deviceInfo)
	{
		// The first instance gets 0, the next 1, and so on, because NextInstanceId returns the
		// counter before incrementing it.
		instanceId = NextInstanceId;
	}

	public int GetInstanceId()
	{
		return instanceId;
	}

	public void SetInstanceId(int value)
	{
		instanceId = value;
	}

	protected override void DisposeCore(bool disposing)
	{
		// This class keeps its own flag so that a repeated DisposeCore call does not run the base
		// disposal a second time.
		if (!disposed)
		{
			disposed = true;
			base.DisposeCore(disposing);
		}
	}

	private static int NextInstanceId
	{
		get
		{
			return nextInstanceIdCounter++;
		}
	}
}
internal static class DebugLog2
{
	/// <summary>
	/// Because of Conditional, calls to these methods, argument evaluation included, are compiled
	/// away unless LINUXDEBUG is defined where the call is compiled.
	/// </summary>
	[Conditional("LINUXDEBUG")]
	public static void LogDebugMessage(object msg)
	{
		// A null message is logged as the prefix alone.
		if (msg == null)
		{
			msg = string.Empty;
		}
		global::Rewired.Logger.Log((object)("[LINUXDEBUG] " + msg));
	}

	[Conditional("LINUXDEBUG")]
	public static void LogDebugWarning(object msg)
	{
		if (msg == null)
		{
			msg = string.Empty;
		}
		global::Rewired.Logger.LogWarning((object)("[LINUXDEBUG] " + msg));
	}

	[Conditional("LINUXDEBUG")]
	public static void LogDebugError(object msg)
	{
		if (msg == null)
		{
			msg = string.Empty;
		}
		global::Rewired.Logger.LogError((object)("[LINUXDEBUG] " + msg));
	}
}
