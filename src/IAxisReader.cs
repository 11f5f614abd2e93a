/*
 * Base for per-key inputs: it stores the key code, and subclasses write the raw value and a down
 * flag that callers read.
 */
using Rewired;
using Rewired.Utils.Classes.Data;

internal abstract class IAxisReader {

    public readonly int KeyCode;
    protected int currentValue;
    protected bool isDown;

    public int Value {
        get {
            return currentValue;
        }
    }

    public bool IsDown {
        get {
            return isDown;
        }
    }

    public IAxisReader(int keyCode) {
        this.KeyCode = keyCode;
    }
}
