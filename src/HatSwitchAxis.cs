/*
 * Converts a hat switch's raw report value into an angle in steps of 4500 that wraps at 36000, or
 * into -1 when the value lies outside the logical range. The constructor picks an idle raw value
 * just outside that range, so a reset hat reads -1 until CurrentRawValue is written.
 */
using Rewired.Utils;
internal class HatSwitchAxis : HidAxisBase
{
    public readonly int Minimum;
    public readonly int Maximum;
    public readonly int InitialRawValue;
    public readonly int SpareIndex;
    public readonly int SpareOffset;
    public readonly int LastIndex;
    public readonly uint Units;
    public readonly uint UnitsExponent;
    public readonly int Granularity;
    private readonly int stepSize;
    public uint CurrentRawValue;
    public int HatAngle
    {
        get
        {
            if ((long)this.CurrentRawValue < this.Minimum || (long)this.CurrentRawValue > this.Maximum)
            {
                return -1;
            }
            // Integer division groups values into eight direction steps, e.g. logical 0..15 gives
            // a step size of 2, so raw 5 falls in step 2 and yields 9000; a ninth step would reach
            // 36000 and wraps to 0.
            int angle = (int)(((long)this.CurrentRawValue - this.Minimum) / this.stepSize * 4500L);
            if (angle >= 36000)
            {
                angle = 0;
            }
            return angle;
        }
    }
    public HatSwitchAxis(byte reportId, ushort usagePage, ushort usage, int reportOffset, int bitCount, int logicalMin, int logicalMax, int physicalMin, int physicalMax, uint units, uint unitsExponent, int granularity) : base(reportId, usagePage, usage, reportOffset, bitCount)
    {
        this.Minimum = logicalMin;
        this.Maximum = logicalMax;
        this.Units = units;
        this.UnitsExponent = unitsExponent;
        this.Granularity = granularity;
        // Placed below the range when that stays non-negative, otherwise just above it, e.g. 0..7
        // idles at 8.
        this.InitialRawValue = logicalMin - 1;
        if (this.InitialRawValue < 0)
        {
            this.InitialRawValue = logicalMax + 1;
        }
        this.LastIndex = -1;
        int span = logicalMax - logicalMin + 1;
        this.stepSize = MathTools.Clamp(span / 8, 1, int.MaxValue);
        this.ResetValue();
    }
    public override void ResetValue()
    {
        this.CurrentRawValue = (uint)this.InitialRawValue;
    }
}
