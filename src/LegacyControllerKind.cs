/// <summary>
/// Enumerates two legacy controller kinds: joystick and gamepad.
/// </summary>
internal enum LegacyControllerKind
{
	Joystick,
	Gamepad
}
