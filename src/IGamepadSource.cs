internal interface IGamepadSource : IDeviceSource, System.IDisposable
{
	int AxisCount { get; }
	int ButtonCount { get; }
	int HatCount { get; }
	bool HasRumble { get; }
	Rewired.InputSource SourceKind { get; }
	bool HasMotion { get; }
	System.Guid DeviceInstanceGuid { get; }
	System.Guid DevicePersistentGuid { get; }
	string DeviceName { get; }
	string SystemName { get; }
	Rewired.PidVid DevicePidVid { get; }
	int HardwareVersion { get; }
	int SortOrder { get; }
	bool IsBluetoothDevice { get; }
	Rewired.Controller.Extension ControllerExtension { get; }
	System.Guid instanceGuid { get; }
	string name { get; }
	bool isWiredBT { get; }
	string productName { get; }
	string manufacturerName { get; }
	object identifier { get; }

	void SetRumble(int value);
	float GetAxisState(int axisIndex);
	int GetButtonState(int buttonIndex);
	bool IsButtonDown(int buttonIndex);
	int GetHatValue(int hatIndex);
	void GetElementNames(int index, out string name, out string identifier);
	void StartPolling();
	void StopPolling();
}
