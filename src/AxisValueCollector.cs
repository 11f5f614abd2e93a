/*
 * Gathers calibrated axes in registration order and, once sealed, serves each one by index, either
 * as a scaled value normalized to -1..1 or as its raw report value. RegisterAxis calls must come
 * before Seal, which freezes the list into the array both getters read.
 */
using System.Collections.Generic;
using System.Linq;
using Rewired.Utils;
internal class AxisValueCollector : AxisCollectorBase
{
    private List<CalibratedHidAxis> pendingAxes;
    private CalibratedHidAxis[] axes;
    private bool isSealed;
    public AxisValueCollector()
    {
        this.pendingAxes = new List<CalibratedHidAxis>();
    }
    public override void RegisterAxis(CalibratedHidAxis axis)
    {
        this.pendingAxes.Add(axis);
    }
    public float GetAxisValue(int index)
    {
        // Indexes outside the sealed array yield 0 rather than throwing; GetRawValue does the
        // same.
        if (index < 0 || index >= this.axes.Length)
        {
            return 0f;
        }
        return NormalizeValue(axes[index].ScaledValue);
    }
    public int GetRawValue(int index)
    {
        if (index < 0 || index >= this.axes.Length)
        {
            return 0;
        }
        return (int)axes[index].RawValue;
    }
    public override void Seal()
    {
        if (this.isSealed)
        {
            return;
        }
        this.isSealed = true;
        this.axes = pendingAxes.ToArray();
        this.pendingAxes = null;
    }
    private float NormalizeValue(int value)
    {
        if (value == 0)
        {
            return 0f;
        }
        // Divides the magnitude by 65535 and keeps the sign, e.g. ScaledValue 32768 gives about
        // 0.5; the clamp bounds anything beyond ±65535.
        return MathTools.Clamp(MathTools.Abs(value) / 65535f * MathTools.Sign(value), -1f, 1f);
    }
}
