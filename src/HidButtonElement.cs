/// <summary>
/// Tracks one on/off input. Any positive raw value counts as pressed and is passed to a one-button
/// ButtonLoopSet, which IsPressed reads.
/// </summary>
internal class HidButtonElement : InputStateBase {

	#region Private Member Fields

	private Rewired.ButtonLoopSet buttonLoopSet;
	#endregion

	#region Constructors
	public HidButtonElement(int code, int newValue)
		: base(code) {

		// The set uses the configured update loop and has a single slot, so only index 0 is used.
		this.buttonLoopSet = new Rewired.ButtonLoopSet(Rewired.ReInput.configVars.updateLoop, 1);
		SetValue(newValue, Rewired.ReInput.realTime);
	}
	#endregion

	#region Public Methods

	public bool IsPressed {

		get {
			return this.buttonLoopSet.Current.effectiveValue[0];
		}
	}

	public void Update(Rewired.UpdateLoopType newUpdateLoopType) {
		this.buttonLoopSet.SetUpdateLoop(newUpdateLoopType);
	}

	public void ClearFrameFlag() {
		this.buttonLoopSet.Current.ClearWasTrueThisFrame();
	}

	public void SetValue(int newValue, double newValueRealTime){
		currentValue = newValue;
		// Negative values neither press the button nor set wasChanged.
		if(!this.wasChanged && newValue > 0) {
			this.wasChanged = true;
		}
		this.buttonLoopSet.SetValue(0, (newValue > 0), newValueRealTime);
	}
	#endregion
}
