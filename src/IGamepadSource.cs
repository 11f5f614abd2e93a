internal interface IGamepadSource : IDeviceSource, System.IDisposable
{
	int AxisCount { get; }
	int ButtonCount { get; }
	int HatCount { get; }
	bool HasRumble { get; }
	Rewired.InputSource SourceKind { get; }
	bool HasMotion { get; }

	void SetRumble(int value);
	float GetAxisState(int axisIndex);
	int GetButtonState(int buttonIndex);
	bool IsButtonDown(int buttonIndex);
	int GetHatValue(int hatIndex);
	void GetElementNames(int index, out string name, out string identifier);
}
