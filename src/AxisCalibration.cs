/*
 * Stores an axis range with fuzz, flat and resolution, and derives the Zero center that snaps
 * readings to 0. Only the five-argument constructor marks a calibration absolute; the empty form
 * tells callers to skip calibration.
 */
using r = Rewired.Utils.MathTools;

internal class AxisCalibration {
	
	#region Static Methods

	public static AxisCalibration Create(int min, int max, int fuzz, int flat, int resolution) {
		return new AxisCalibration(min, max, fuzz, flat, resolution);
	}

	public static AxisCalibration CreateEmpty() {
		return new AxisCalibration();
	}

	private AxisCalibration() {
		this.IsAbsolute = false;
	}
	#endregion

	#region Private Constructors

	private AxisCalibration(int min, int max, int fuzz, int flat, int resolution) {
		this.IsAbsolute = true;
		this.Min = min;
		this.Max = max;
		this.Fuzz = fuzz;
		this.Flat = flat;
		this.Resolution = resolution;

		// Can't be zero length ranges
		if(min >= max) {
			min = -32768;
			max = 32767;
		}

		// For example, -32768..32767 gives 32768 + (-32768) = 0. A range of 0..255 takes the
		// second branch and gives 256 >> 1 = 128. Any other range gives 0.
		if(min < 0 && max > 0) { Zero = (max + 1) + min; } // non-inclusive
		else if(min < max && max > 0) { Zero = ((max + 1) >> 1); } // odd rounds to split evenly
		else { Zero = 0; } // non-inclusive
	}
	#endregion

	#region Public Methods
	public override string ToString() {
		return IsAbsolute ? 
			"isAbsolute: " + IsAbsolute + " Min: " + Min + " Max: " + Max + " Zero: " + Zero + " Fuzz: " + Fuzz + " Flat: " + Flat + " Res: " + Resolution :
			"isAbsolute: " + IsAbsolute;
	}
	#endregion

	#region Private Member Fields
	public readonly bool IsAbsolute;
	public readonly int Min;
	public readonly int Max;
	public int Fuzz;
	public int Flat;
	public readonly int Resolution;
	public readonly int Zero;
	#endregion

	#region Operators

	public static AxisCalibration FromRaw(AxisData axisCalibration) {
		// A null AxisData yields null, not an empty calibration.
		if(axisCalibration == null) return null;
		return AxisCalibration.Create(axisCalibration.Min, axisCalibration.Max, axisCalibration.Fuzz, axisCalibration.Flat, axisCalibration.Resolution);
	}
	#endregion
}
