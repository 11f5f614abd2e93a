/*****************************************
 * CLASSES
*****************************************/

internal class HidAxis : InputElementBase
{
	public readonly AxisConfig Config;
	private readonly HidValueCaps valueCaps;
	/// <summary>
	/// When true (only via CreateDelayed), Value rescales through valueCaps and resets currentValue
	/// once it has gone unrefreshed for longer than valueCaps.MzujUdJYWCNamTUSCAgEpfBdHaaEA
	/// seconds.
	/// </summary>
	private bool delayed = false;
	/// <summary>
	/// Real time of the last SetValue or AddValue; the delayed branch of Value measures staleness
	/// from it.
	/// </summary>
	private double lastUpdateTime;

	/*****************************************
	 * PROPERTIES
	*****************************************/

	public bool Delayed {
		get { return delayed; }
		set { delayed = value; }
	}

	/// <summary>
	/// The current value at time of Update.
	/// </summary>
	public float Value {
		// Branch order matters: Config's HfqfpfjXydbOZwluKHGABmFIyQdoA flag wins over delayed, and
		// with neither set the raw integer comes back unscaled as a float.
		get { 
			if(Config.HfqfpfjXydbOZwluKHGABmFIyQdoA) {
				return currentValue == Config.xiuTPieAgYCpiouSUbnxcwjukHTn 
					? 0.0f 
					: Rewired.Utils.MathTools.ValueInNewRange(currentValue, Config.LYeCorjcLFuCiXbbUQlkeQYqeXwGA, Config.uRVwDrYlASiLOUuBmaTcKFZaPChfb, -1.0f, 1.0f); // convert axis range to -1 to 1
			} else if(delayed) {
				int value = valueCaps != null ? valueCaps.xiuTPieAgYCpiouSUbnxcwjukHTn : 0;
				// Reading Value can change CurrentValue: with a timeout of 0.5 and the last update
				// at 10.0, a read at 10.6 sets currentValue to
				// valueCaps.xiuTPieAgYCpiouSUbnxcwjukHTn; a timeout of 0 or less never resets.
				if(valueCaps != null && (valueCaps.MzujUdJYWCNamTUSCAgEpfBdHaaEA > 0f) && (Rewired.ReInput.realTime > lastUpdateTime + valueCaps.MzujUdJYWCNamTUSCAgEpfBdHaaEA)) {
					currentValue = value; // value has timed out without being updated, so reset it
				}
                return valueCaps != null ? Rewired.Utils.MathTools.ValueInNewRange(currentValue, valueCaps.kepdrMWBcvpmZuCwVbMYIjXGQzVhA, valueCaps.anqMeVyHeCFQNxdOofVnctWfbRdP, -1.0f, 1.0f) : currentValue;
			} else {
				return currentValue;
			}
		}
	}

	private HidAxis(int id, HidValueCaps caps = null) : base(id) {
		Config = AxisConfig.zfmLiLtHonJOoNuMcZTCtNufDknG();
		valueCaps = caps;
		SetValue(0, Rewired.ReInput.realTime);
	}

	private HidAxis(int id, HatReport report) : base(id) {
		Config = AxisConfig.MBPtOLxbNFrTVTBoyITiszuUAakW(report);
		SetValue(report.QrpFRHbGLoGxgdEByPbiGbtDccHM, Rewired.ReInput.realTime);
	}

	public void SetValue(int value, double time) {
		currentValue = value;
		lastUpdateTime = time;
		if(!wasSet && value != 0) wasSet = true;
	}

	/// <summary>
	/// Adds a cumulative value.
	/// </summary>
	public void AddValue(int value, double time) {
		// Accumulates onto the stored value and refreshes the timestamp, so a stored 5 followed by
		// AddValue(3) gives 8.
		SetValue(currentValue + value, time);
	}

	public static HidAxis Create(int id) {
		return new HidAxis(id);
	}

    public static HidAxis CreateDelayed(int id, HidValueCaps caps) {
		return new HidAxis(id, caps) {
			delayed = true,
		};
	}
        
	public static HidAxis CreateFrom(int id, HatReport report) {
		return new HidAxis(id, report);
	}
}
