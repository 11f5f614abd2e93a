/*
 * Serves joysticks from an InputDeviceMonitor as an input source. The constructor creates the
 * monitor, subscribes to its change notice and loads the device list. Update flushes the monitor's
 * pending reports, then UpdateDevices and UpdateFinished pass each pass on to every joystick. A
 * device change reloads the list before raising DeviceChangedEvent.
 */
using Rewired;
using Rewired.Config;
using Rewired.Interfaces;
using System;
using System.Collections.Generic;

internal class RewiredInputSource : IDisposable, IInputSource
{
	public RewiredInputSource(UpdateLoopSetting updateLoopSetting, bool handleJoysticks, bool handleUnifiedMouse, bool handleUnifiedKeyboard, bool useCustomDrivers)
	{
		// Initiates the input backend
		try
		{
			deviceMonitor = new InputDeviceMonitor();
		}
		catch (Exception ex)
		{
			// The monitor field is still null here, so Dispose only sets the disposed flag before
			// the exception is rethrown.
			Dispose();
			throw ex;
		}
		deviceMonitor.DevicesChanged += OnDevicesChanged;
		RefreshJoysticks();
	}

	private event Action deviceChanged;

	[CustomObfuscation(rename = false)]
	public event Action DeviceChangedEvent
	{
		add
		{
			deviceChanged += value;
		}
		remove
		{
			deviceChanged -= value;
		}
	}

	[CustomObfuscation(rename = false)]
	public void SystemDeviceConnected()
	{
	}

	[CustomObfuscation(rename = false)]
	public void SystemDeviceDisconnected()
	{
	}

	[CustomObfuscation(rename = false)]
	public void Update()
	{
		deviceMonitor.FlushPendingReports();
	}

	[CustomObfuscation(rename = false)]
	public void UpdateDevices(UpdateLoopType updateLoop)
	{
		for (int i = 0; i < joysticks.Count; i++)
		{
			// Every entry must be a HidJoystick, or this cast throws InvalidCastException.
			HidJoystick joystick = (HidJoystick)joysticks[i];
			joystick.Update(updateLoop);
		}
	}

	[CustomObfuscation(rename = false)]
	public void UpdateFinished()
	{
		for (int i = 0; i < joysticks.Count; i++)
		{
			JoystickBase joystick = joysticks[i];
			if (joystick != null)
			{
				((HidJoystick)joystick).UpdateFinished();
			}
		}
	}

	[CustomObfuscation(rename = false)]
	public IList<T> GetJoysticks<T>() where T : class
	{
		// The list only implements IList<JoystickBase>, so any other T yields null.
		return joysticks as IList<T>;
	}

	private void RefreshJoysticks()
	{
		// This replaces the whole list, and the update loops read the new one on their next call.
		joysticks = deviceMonitor.GetDevices();
	}

	private void OnDevicesChanged()
	{
		RefreshJoysticks();
		if (this.deviceChanged != null)
		{
			this.deviceChanged();
		}
	}

	public void Dispose()
	{
		this.Dispose3(true);
		GC.SuppressFinalize(this);
	}

	~RewiredInputSource()
	{
		this.Dispose3(false);
	}

	protected virtual void Dispose3(bool disposing)
	{
		// Only an explicit Dispose releases the monitor; the finalizer path and repeated calls
		// just set the flag.
		if (!this.disposed && disposing && this.deviceMonitor != null)
		{
			this.deviceMonitor.Dispose();
		}
		this.disposed = true;
	}

	private InputDeviceMonitor deviceMonitor;

	private List<JoystickBase> joysticks;

	private bool disposed;
}
