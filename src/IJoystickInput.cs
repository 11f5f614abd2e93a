/*
 * Adds to the joystick base a readable JoystickState plus identity, element counts, vibration
 * capability and Rewired extension data, and per-index queries for axis values, hat states, button
 * presses and stick positions. Hats are read through two methods, GetHatState and GetHatValue,
 * both by hat index.
 */
using Rewired;
using Rewired.InputSources.SDL2;

internal interface IJoystickInput : IJoystickBase, System.IDisposable
{
	JoystickState StateSource { get; }

	System.Guid instanceGuid { get; }
	string productName { get; }
	string systemName { get; }
	PidVid pidVid { get; }
	int productId { get; }
	int deviceId { get; }
	ControllerKind deviceKind { get; }
	int sortIndex { get; }
	int axisCount { get; }
	int buttonCount { get; }
	int hatCount { get; }
	bool isBluetoothDevice { get; }
	bool supportsVibration { get; }
	int localVibrationMotorCount { get; }
	Controller.Extension extension { get; }
	bool hasReceivedInput { get; }
	InputSource inputSource { get; }

	float GetAxisValue(int axisIndex);
    int GetHatState(int hatIndex);
    bool IsButtonPressed(int buttonIndex);
    int GetHatValue(int hatIndex);
	UnityEngine.Vector2 GetStickPosition(int stickIndex);
}
