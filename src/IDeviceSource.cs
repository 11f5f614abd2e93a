internal interface IDeviceSource : System.IDisposable
{
	InputDeviceType DeviceType { get; }
	bool IsConnected { get; }
	int DeviceIndex { get; }

	DeviceInfo Info { get; }
	string ProductName { get; }
	string Manufacturer { get; }
	int VendorId { get; }
	int ProductId { get; }
	bool IsBluetooth { get; }

	void UpdateDevice(Rewired.UpdateLoopType updateLoop);
	void InitializeDevice();
	void AssignSource(IDeviceSource other);
	void ResetDevice();
	void ReleaseDevice();
	bool IsDeviceActive();
	bool HasCapability(DeviceInfo info);
	void SetElementValue(int index, float value, bool force);
	void PollDevice();
}
