/// <summary>
/// Enumerates joystick element kinds in one byte each.
/// </summary>
internal enum JoystickElementType : byte
{
    Button,
    Axis,
    Hat,
    Ball
}
