/// <summary>
/// Extends the device source with element data for a gamepad: counts of buttons, axes and hats,
/// per-index queries of axis, button and hat state, element names, and start and stop of polling.
/// Identity comes both as Rewired types (GUIDs, PidVid, controller extension, input source) and in
/// duplicate PascalCase and camelCase forms, so an implementer must supply every one of them.
/// </summary>
internal interface IGamepadSource : IDeviceSource, System.IDisposable
{
	int ButtonCount { get; }
	int AxisCount { get; }
	int HatCount { get; }
	bool HasElements { get; }
	Rewired.InputSource SourceKind { get; }
	bool HasReceivedInput { get; }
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
	bool isBluetoothDevice { get; }
	string productName { get; }
	string manufacturerName { get; }
	object identifier { get; }

	void SetInstanceId(int value);
	float GetAxisState(int axisIndex);
	int GetAxisRawValue(int axisIndex);
	bool IsButtonDown(int buttonIndex);
	int GetHatValue(int hatIndex);
	void GetElementNames(int index, out string name, out string identifier);
	void StartPolling();
	void StopPolling();
}
