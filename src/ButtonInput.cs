/*
 * Button input whose pressed state goes through a one-element ButtonLoopSet tied to the configured
 * update loop. ApplyValue records each raw value with a timestamp.
 */
using Rewired;
using Rewired.Utils.Classes.Data;

internal class ButtonInput : IAxisReader {
    private ButtonLoopSet loopSet;

    public bool IsPressed {
        get { 
            return this.loopSet.Current.effectiveValue[0]; 
        }
    }

    public ButtonInput(int keyCode, int initialValue) : base(keyCode) {
        // Needs ReInput initialized, because the constructor reads its config and its clock.
        loopSet = new ButtonLoopSet(ReInput.configVars.updateLoop, 1);
        ApplyValue(initialValue, ReInput.realTime);
    }

    public void SetUpdateLoop2(UpdateLoopType c) {
        this.loopSet.SetUpdateLoop(c);
    }

    public void ResetFrame() {
        this.loopSet.Current.ClearWasTrueThisFrame();
    }

    public void ApplyValue(int c, double d) {
        this.currentValue = c;
        // isDown latches: it turns true on the first positive value, and nothing here clears it.
        if (!this.isDown && c > 0) {
            this.isDown = true;
        }
        this.loopSet.SetValue(0, (c > 0), d);
    }
}
