/// <summary>
/// Enumerates bus kinds for a device, with Unknown as first value.
/// </summary>
internal enum BusType
{
    Unknown,
    USB,
    Bluetooth
}
