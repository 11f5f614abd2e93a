/// <summary>
/// Names gamepad stick axes and buttons; None is 0 and the rest count up from 1.
/// </summary>
internal enum GamepadButton {
	None = 0,
	// Controller Axes
	LeftStickX,
	LeftStickY,
	RightStickX,
	RightStickY,
	// Controller Buttons
	A,
	B,
	X,
	Y,
	Back,
	Start,
	Guide,
	LeftShoulder,
	RightShoulder,
	LeftTrigger,
	RightTrigger,
	LeftStickButton,
	RightStickButton,
	DPadUp,
	DPadRight,
	DPadDown,
	DPadLeft,
}
