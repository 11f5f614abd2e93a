/// <summary>
/// Base contract for collectors that take axes one at a time, then are sealed.
/// </summary>
internal abstract class AxisCollectorBase
{
    public abstract void RegisterAxis(CalibratedHidAxis axis);
    public abstract void Seal();
    protected AxisCollectorBase()
    {
    }
}
