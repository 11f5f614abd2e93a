/*
 * Abstract base for joystick input sources: subclasses report axis, hat and button counts and
 * values, plus connection and support state, while this class gives each instance an ID and guards
 * disposal. IDs come from a static counter read once per construction, so instances get 0, 1, 2 in
 * creation order unless SetInstanceId replaces them.
 */
using System;
using Rewired;
using Rewired.Data.Mapping;
 
abstract class JoystickInputBase : DisposableBase, System.IDisposable, IJoystickSource, IJoystickHatSource {
 
    private int instanceId;
    private bool disposed;
    private static int nextInstanceIdCounter;

    public abstract int AxisCount { get; }
    public abstract int HatCount { get; }
    public abstract int ButtonCount { get; }
    public abstract bool IsConnected { get; }
    public abstract Rewired.InputSource Source { get; }
    public abstract bool IsSupported { get; }
    public abstract float GetAxisValue(int index);
    public abstract int GetAxisRawValue(int index);
    public abstract bool GetButtonValue(int index);
    public abstract int GetHatValue(int index);
    public abstract void GetHatDebugData(int index, out string x, out string y);
 
    protected JoystickInputBase(HidDeviceInfo q) : base(q) {
        instanceId = NextInstanceId;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public int GetInstanceId() {
        return instanceId;
    }

    /// <summary>
    /// Replaces the auto-assigned ID without touching the static counter.
    /// </summary>
    public void SetInstanceId(int q) {
        instanceId = q;
    }

    protected override void Dispose2(bool q) {
        if (disposed) {
            return;
        }
        // The flag is set before the base call, so later calls return early and base cleanup runs
        // at most once.
        disposed = true;
        base.Dispose2(q);
    }

    private static int NextInstanceId {
        get {
            return nextInstanceIdCounter++;
        }
    }
}
