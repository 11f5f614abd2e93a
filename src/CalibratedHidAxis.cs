/*
 * Turns a HID axis's raw report bits into a value centered on 0. The constructor settles the
 * logical range, center and sign handling from the descriptor, and falls back to ranges derived
 * from the bit width when the logical bounds are unusable. ScaledValue then sign-extends the
 * stored RawValue if needed and remaps it linearly onto -65535..65535, or 0..65535 for zero-based
 * axes. ResetValue puts RawValue back at the center.
 */
using Rewired.Utils;
internal class CalibratedHidAxis : HidAxisBase
{
    public readonly bool IsSigned;
    private int signThreshold;
    private int signOffset;
    private bool signExtend;
    public readonly int Minimum;
    public readonly int Maximum;
    public readonly int Center;
    public readonly int ScaledMin;
    public readonly int ScaledMax;
    public readonly int CenterValue;
    public readonly uint Units;
    public readonly uint UnitsExponent;
    public readonly int Resolution;
    public uint RawValue;
    public virtual int ScaledValue
    {
        get
        {
            int value = (int)this.RawValue;
            // Raw values above half the field are negative two's-complement numbers: for 8 bits
            // the threshold is 127 and the offset -256, so raw 200 becomes -56.
            if (this.IsSigned && this.signExtend && value > signThreshold)
            {
                value += signOffset;
            }
            // Returning CenterValue keeps the rest position exactly 0; for an unsigned 8-bit axis
            // (0..255, center 128) the remap alone would give 257.
            if (value == this.Center)
            {
                return CenterValue;
            }
            return (int)CalibratedHidAxis.Remap(value, Minimum, Maximum, ScaledMin, ScaledMax);
        }
    }
    public CalibratedHidAxis(byte reportId, ushort usagePage, ushort usage, int reportOffset, int bitCount, int logicalMin, int logicalMax, int physicalMin, int physicalMax, uint units, uint unitsExponent, int resolution, bool zeroBased) : base(reportId, usagePage, usage, reportOffset, bitCount)
    {
        this.Minimum = logicalMin;
        this.Maximum = logicalMax;
        this.Units = units;
        this.UnitsExponent = unitsExponent;
        this.Resolution = resolution;
        this.IsSigned = (logicalMin < 0 || logicalMax < 0);
        // Bounds that are reversed or span fewer than two steps cannot calibrate, so the range
        // comes from the bit width instead, e.g. 8 signed bits give -128..127 centered on 0 and 8
        // unsigned bits give 0..255 centered on 128; widths outside 2..31 use 16-bit ranges.
        if (logicalMin > logicalMax || logicalMax - logicalMin < 2)
        {
            if (logicalMin == 0 && logicalMax < 0 && physicalMin == 0 && physicalMax < 0)
            {
                this.IsSigned = false;
            }
            if (bitCount > 1 && bitCount < 32)
            {
                int range = 1 << bitCount;
                if (this.IsSigned)
                {
                    this.Center = 0;
                    this.Minimum = -(range >> 1);
                    this.Maximum = (range >> 1) - 1;
                }
                else
                {
                    this.Center = range >> 1;
                    this.Minimum = 0;
                    this.Maximum = range - 1;
                }
            }
            else
            {
                if (this.IsSigned)
                {
                    this.Center = 0;
                    this.Minimum = -32768;
                    this.Maximum = 32767;
                }
                else
                {
                    this.Center = 32768;
                    this.Minimum = 0;
                    this.Maximum = 65535;
                }
            }
        }
        else
        {
            // Integer midpoint, e.g. 0..1023 gives 511.
            this.Center = Minimum + (Maximum - Minimum) / 2;
        }
        this.CenterValue = 0;
        this.ScaledMin = -65535;
        this.ScaledMax = 65535;
        if (this.IsSigned)
        {
            EnableSignExtension();
            // Uses the descriptor bounds, not the adjusted ones, and replaces any center set
            // above: -128..127 gives 0.
            this.Center = logicalMax + 1 + logicalMin;
        }
        if (zeroBased)
        {
            this.Minimum = 0;
            this.Center = 0;
            this.ScaledMin = 0;
        }
        this.ResetValue();
    }
    public override void ResetValue()
    {
        this.RawValue = (uint)this.Center;
    }
    private static float Remap(float value, float inMin, float inMax, float outMin, float outMax)
    {
        float result, outRange;
        float inRange = inMax - inMin;
        // A zero-width input range maps every value to outMin instead of dividing by zero.
        if (MathTools.Approximately(inRange, 0f))
        {
            result = outMin;
        }
        else
        {
            outRange = outMax - outMin;
            result = (value - inMin) * outRange / inRange + outMin;
        }
        return result;
    }
    private void EnableSignExtension()
    {
        // Widths of 32 or more are skipped because C# masks the shift count, so 1 << 32 would
        // yield 1; ScaledValue then uses the raw value without extension.
        if (this.BitCount <= 0 || this.BitCount >= 32)
        {
            return;
        }
        int fullRange = 1 << this.BitCount;
        int halfRange = fullRange >> 1;
        this.signThreshold = halfRange - 1;
        this.signOffset = fullRange * -1;
        this.signExtend = true;
    }
}
