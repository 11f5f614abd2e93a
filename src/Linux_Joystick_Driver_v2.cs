using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Rewired;
using Rewired.Data;
using UnityEngine;
using Controller = Rewired.Controller;

internal abstract class ControllerBase : ControllerBase2, IGamepadSource, IDeviceSource, IDisposable
{
	private int instanceId;

	private bool disposed;

	private static int nextInstanceIdCounter;

	public abstract int AxisCount { get; }

	public abstract int ButtonCount { get; }

	public abstract int HatCount { get; }

	public abstract bool HasRumble { get; }

	public abstract InputSource SourceKind { get; }

	public abstract bool HasMotion { get; }

	public abstract float GetAxisState(int index);

	public abstract int GetButtonState(int index);

	public abstract bool IsButtonDown(int index);

	public abstract int GetHatValue(int index);

	public abstract void GetElementNames(int index, out string name, out string longName);

	protected ControllerBase(DeviceInfo deviceInfo)
		: base(deviceInfo)
	{
		instanceId = NextInstanceId;
	}

	[SpecialName]
	public int GetInstanceId()
	{
		return instanceId;
	}

	public void SetRumble(int value)
	{
		instanceId = value;
	}

	protected override void DisposeCore(bool disposing)
	{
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
	[Conditional("LINUXDEBUG")]
	public static void LogDebugMessage(object msg)
	{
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
