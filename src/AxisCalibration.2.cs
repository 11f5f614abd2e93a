/*
 * Describes one axis as either relative, with no range, or absolute, with a range, fuzz, flat,
 * resolution and a derived ZeroPoint. Instances come from the factory methods or from a
 * NativeRecord by implicit conversion.
 */
using Rewired;
using Rewired.Utils.Classes.Data;

internal class AxisCalibration {

    public readonly bool IsAbsolute;
    public readonly int Minimum;
    public readonly int Maximum;
    public int Fuzz;
    public int Flat;
    public readonly int Resolution;
    public readonly int ZeroPoint;

    public static AxisCalibration Create(int c, int d, int e, int f, int g) {
        return new AxisCalibration(c, d, e, f, g);
    }

    public static AxisCalibration CreateRelative() {
        return new AxisCalibration();
    }

    private AxisCalibration() {
        this.IsAbsolute = false;
    }

    private AxisCalibration(int min, int max, int fuzz, int flat, int resolution) {
        this.IsAbsolute = true;
        this.Minimum = min;
        this.Maximum = max;
        this.Fuzz = fuzz;
        this.Flat = flat;
        this.Resolution = resolution;

        // Only the local copies are replaced, so Minimum and Maximum keep the given values while
        // ZeroPoint uses the fallback range.
        if (min >= max) {
            min = -32768;
            max = 32767;
        }
        // For -32768..32767 the zero is 32767 + 1 - 32768 = 0. For 0..255 the next branch gives
        // 256 >> 1 = 128. A range whose max is at or below zero gets 0.
        if (min < 0 && max > 0) {
            this.ZeroPoint = max + 1 + min;
        } else if (min < max && max > 0) {
            this.ZeroPoint = (max + 1) >> 1;
        } else {
            this.ZeroPoint = 0;
        }
    }

    public override string ToString() {
        if (IsAbsolute) {
            return "isAbsolute: " + this.IsAbsolute + 
                " Min: " + Minimum + 
                " Max: " + Maximum + 
                " Zero: " + ZeroPoint + 
                " Fuzz: " + Fuzz + 
                " Flat: " + Flat + 
                " Res: " + Resolution;
        } else {
            return "isAbsolute: " + this.IsAbsolute;
        }
    }

    public static implicit operator AxisCalibration(NativeRecord source) {
        // Null converts to null; the five record values map in order to min, max, fuzz, flat and
        // resolution.
        if (source == null) return null;
        return Create(source.FirstValue, source.SecondValue, source.ThirdValue, source.FourthValue, source.FifthValue);
    }
}
