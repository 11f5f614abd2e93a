/*
 * Tracks one button through a ButtonLoopSet created with size 1 and always written at index 0, so
 * IsPressed follows the configured update loop while the raw integer stays in the base class.
 */
using Rewired;

/*****************************************
 * CLASSES
 * ***************************************/

internal class HidButton : InputElementBase {
	private ButtonLoopSet buttonLoopSet;

	public bool IsPressed {
		get { return buttonLoopSet.Current.effectiveValue[0]; }
	}

	public HidButton(int id, int value) : base(id) {
        buttonLoopSet = new ButtonLoopSet(ReInput.configVars.updateLoop, 1);
		SetButtonValue(value, ReInput.realTime);
	}

	public void SetUpdateLoop3(UpdateLoopType updateLoop) {
		buttonLoopSet.SetUpdateLoop(updateLoop);
	}

	public void ClearWasPressedThisFrame() {
		buttonLoopSet.Current.ClearWasTrueThisFrame();
	}

	public void SetButtonValue(int value, double time) {
		currentValue = value;
		if(!wasSet && value > 0) wasSet = true;
		// Any value above 0 counts as pressed.
		buttonLoopSet.SetValue(0, value > 0, time);
	}
}
