/// <summary>
/// Enumerates controller kinds: joystick, gamepad, mouse and keyboard.
/// </summary>
internal enum ControllerKind
{
	Joystick,
	Gamepad,
	Mouse,
	Keyboard
}
