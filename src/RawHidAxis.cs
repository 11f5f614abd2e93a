/// <summary>
/// Passes RawValue through unscaled, building its base axis from usage info alone with zeroed
/// descriptor values.
/// </summary>
internal class RawHidAxis : CalibratedHidAxis
{
    public override int ScaledValue
    {
        get
        {
            return (int)this.RawValue;
        }
    }
    public RawHidAxis(HidInputElement.HIDInfo info) : base(0, info.usagePage, info.usage, 0, 0, 0, 0, 0, 0, 0u, 0u, 0, false)
    {
    }
}
