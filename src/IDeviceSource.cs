/// <summary>
/// Describes a disposable input device source: its kind, identity and bus data, a per-update-loop
/// update with a finishing call, source reassignment and reset, release, liveness and identity
/// checks, and per-motor vibration control.
/// </summary>
internal interface IDeviceSource : System.IDisposable
{
	InputDeviceType DeviceType { get; }
	bool SupportsVibration { get; }
	int VibrationMotorCount { get; }

	DeviceInfo Info { get; }
	string ProductName { get; }
	string Manufacturer { get; }
	int VendorId { get; }
	int ProductId { get; }
	bool IsBluetooth { get; }

	void UpdateDevice(Rewired.UpdateLoopType updateLoop);
	void UpdateFinished();
	void AssignSource(IDeviceSource other);
	void ResetDevice();
	void ReleaseDevice();
	bool IsDeviceActive();
	bool IsSameDevice(DeviceInfo info);
	void SetVibration(int motorIndex, float value, bool stopOthers);
	void StopVibration();
}
