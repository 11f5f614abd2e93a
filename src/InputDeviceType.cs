/// <summary>
/// Enumerates input device types, with Unknown as last value.
/// </summary>
internal enum InputDeviceType
{
    Joystick,
    Gamepad,
    Keyboard,
    Mouse,
    Unknown
}
