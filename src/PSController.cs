/*
 * Defines the controller vocabulary: dpad directions as combinable bit flags, element kinds stored
 * as bytes, controller and connection kinds, and fixed button indices with INVALID at -1 and MAX
 * one past the last valid index. Two interfaces describe an input updated per loop and a joystick
 * source reporting counts, connection, rumble and per-index axis, button and hat values.
 */
using System;

internal enum DPadDirection {
	None = 0,
	/// <summary>
	/// Diagonals combine bits, so Up | Right gives 3.
	/// </summary>
	Up = 1 << 0, // 1
	Right = 1 << 1, // 2
	Down = 1 << 2, // 4
	Left = 1 << 3 // 8
}

internal enum ElementType : byte {
	Button = 0,
	Axis = 1,
	Hat = 2,
	Ball = 3
}

internal enum ControllerType2 {
	Joystick = 0,
	Gamepad = 1,
}

internal enum ControllerKind {
	Unknown = 0,
    USB = 1,
    Bluetooth = 2
}

internal enum ControllerButton {
	INVALID = -1,
    A = 0,
    B = 1,
    X = 2,
    Y = 3,
    BACK = 4,
    GUIDE = 5,
    START = 6,
    LEFTSTICK = 7,
    RIGHTSTICK = 8,
    LEFTSHOULDER = 9,
    RIGHTSHOULDER = 10,
    DPAD_UP = 11,
    DPAD_DOWN = 12,
    DPAD_LEFT = 13,
    DPAD_RIGHT = 14,
    MAX = 15
}

internal interface IUpdatableInput : IDisposable {
	void Update(Rewired.UpdateLoopType updateLoop);
	void UpdateFinished();
	void Reset();
	void Clear();
	bool HasChanged();
	bool CompareWith(IUpdatableInput p0);
	void Apply(int p0, float p1, bool p2);
	void Commit();
}

internal interface IJoystickHatSource : IDisposable, IJoystickSource {
	int ButtonCount { get; }
	int AxisCount { get; }
	int HatCount { get; }
	bool IsConnected { get; }
	Rewired.InputSource Source { get; }
	bool SupportsRumble { get; }
	void SetRumble(int attachedJoystickId);
	float GetAxisValue(int index);
    int GetAxisRawValue(int index);
	bool GetButtonValue(int index);
	int GetHatValue(int index);
	void GetHatDebugData(int index, out string x, out string y);
}
