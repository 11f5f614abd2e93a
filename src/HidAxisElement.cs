/*
 * Holds one raw integer input and reports it as a float through Value. How it scales depends on
 * the factory used: FromAbsInfo rescales by the AxisData range, FromValueCaps rescales by the
 * HidValueCaps logical range, and FromCode returns the raw number. SetState and AddValue stamp
 * the time that ResetTimeout is measured from.
 */
using r = Rewired.Utils.MathTools;

internal class HidAxisElement : InputStateBase {

	#region Private Member Fields
	public readonly AxisCalibration Calibration;
	private readonly HidValueCaps valueCaps;
	private bool usesConfig;
	private double lastValueTime;
	#endregion

	#region Constructors
	/// <summary>
	/// This constructor leaves Calibration non-absolute, so Value never takes the calibrated
	/// branch for elements built here.
	/// </summary>
	private HidAxisElement(int code, HidValueCaps elementSource = null)
		: base(code)
	{
		this.Calibration = AxisCalibration.CreateEmpty();
		this.valueCaps = elementSource;
		SetState(0, Rewired.ReInput.realTime);
	}

	private HidAxisElement(int code, AxisData axisCalibration) 
		: base(code)
	{
		this.Calibration = AxisCalibration.FromRaw(axisCalibration);
		SetState(axisCalibration.RawValue, Rewired.ReInput.realTime);
	}
	#endregion

	#region Public Members
	public bool UsesConfig { 
		get { return this.usesConfig; }
		set { usesConfig = value; }
	}

	public float Value {

		get {
			// Uses the specified calibration
			if(this.Calibration.IsAbsolute) {
				// Reading the center value returns exactly 0. For example, with Min 0, Max 255 and
				// Zero 128, a value of 128 gives 0, while 255 and 0 are rescaled to the ends of
				// -1..1.
				return (currentValue == Calibration.Zero) ? 0.0f : r.ValueInNewRange((float)currentValue, Calibration.Min, Calibration.Max, -1.0f, 1.0f);
			}

			// Calibrate using controller source
			if(this.usesConfig){
				int src = valueCaps?.ZeroPoint ?? 0;
				// If no value has arrived within Timeout seconds of the last SetState, the
				// stored value reverts to ZeroPoint, so reading this property can change RawValue.
				if(this.valueCaps != null && this.valueCaps.Timeout > 0.0f && Rewired.ReInput.realTime > this.lastValueTime + this.valueCaps.Timeout) {
					currentValue = src;
				}
				if(this.valueCaps != null) { 
					return r.ValueInNewRange((float)currentValue, this.valueCaps.Minimum, this.valueCaps.Maximum, -1.0f, 1.0f);
				} else {
					return currentValue;
				}
			}

			// This should not happen, but here as a fail-safe
			return currentValue;
		}
	}
	#endregion

	#region Public Methods
	public void SetState(int newValue, double newValueRealTime) {
		currentValue = newValue;
		this.lastValueTime = newValueRealTime;
		// wasChanged is set on the first non-zero value, and nothing here clears it.
		if(!this.wasChanged && newValue != 0) {
			this.wasChanged = true;
		}
	}

	public void AddValue(int deltaValue, double newValueRealTime) {
		this.SetState(currentValue + deltaValue, newValueRealTime);
	}
	#endregion

	#region Static

	public static HidAxisElement FromCode(int code) {
		// The cast selects the HidValueCaps constructor, because a bare null would match both
		// constructors.
		return new HidAxisElement(code, (HidValueCaps)null);
	}
		
	public static HidAxisElement FromValueCaps(int code, HidValueCaps elementSource) {
		return new HidAxisElement(code, elementSource) {
			usesConfig = true
		};
	}
		
	public static HidAxisElement FromAbsInfo(int code, AxisData axisCalibration) { 
		return new HidAxisElement(code, axisCalibration); 
	}
	#endregion
}
