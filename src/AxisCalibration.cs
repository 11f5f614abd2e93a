/*
 * Stores an axis range with fuzz, flat and resolution, and derives the Zero center that snaps
 * readings to 0. Only the five-argument constructor marks a calibration absolute; the empty form
 * tells callers to skip calibration.
 */
using r = Rewired.Utils.MathTools;

internal class AxisCalibration {
	
	#region Static Methods

	public static AxisCalibration Create(int w_absolute, int x_absolute, int y_deadZone, int z_flat, int aa_factor) {
		return new AxisCalibration(w_absolute, x_absolute, y_deadZone, z_flat, aa_factor);
	}

	public static AxisCalibration CreateEmpty() {
		return new AxisCalibration();
	}

	private AxisCalibration() {
		this.IsAbsolute = false;
	}
	#endregion

	#region Private Constructors

	private AxisCalibration(int w_absolute, int x_absolute, int y_deadZone, int z_flat, int aa_factor) {
		this.IsAbsolute = true;
		this.Min = w_absolute;
		this.Max = x_absolute;
		this.Fuzz = y_deadZone;
		this.Flat = z_flat;
		this.Resolution = aa_factor;

		// Can't be zero length ranges
		if(w_absolute >= x_absolute) {
			w_absolute = -32768;
			x_absolute = 32767;
		}

		// For example, -32768..32767 gives 32768 + (-32768) = 0. A range of 0..255 takes the
		// second branch and gives 256 >> 1 = 128. Any other range gives 0.
		if(w_absolute < 0 && x_absolute > 0) { Zero = (x_absolute + 1) + w_absolute; } // non-inclusive
		else if(w_absolute < x_absolute && x_absolute > 0) { Zero = ((x_absolute + 1) >> 1); } // odd rounds to split evenly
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

	[System.Runtime.CompilerServices.SpecialName]
	public static AxisCalibration FromRaw(AxisData axisCalibration) {
		// A null AxisData yields null, not an empty calibration.
		if(axisCalibration == null) return null;
		return AxisCalibration.Create(axisCalibration.FirstValue, axisCalibration.SecondValue, axisCalibration.ThirdValue, axisCalibration.FourthValue, axisCalibration.FifthValue);
	}
	#endregion
}
