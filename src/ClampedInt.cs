/// <summary>
/// Keeps an integer inside a range fixed at construction and exposes it both raw and as a 0-to-1
/// fraction of the maximum; setting either property clamps the value and then raises ValueChanged.
/// </summary>
internal class ClampedInt {

    int _verticalNormalizedPos;

    int _MinVertScrollNormalizedPos;
    int _maxScrollNormalizedPos;

    /// <summary>
    /// Called when the value is changed.
    /// </summary>
    public event System.Action ValueChanged;

    public float NormalizedValue {
        get {
            return NormalizeNormalizedPos(_verticalNormalizedPos);
        }
        set {
            _verticalNormalizedPos = DenormalizeNormalizedPos(value);
            // Raised after every assignment, even when the stored value ends up the same.
            if(ValueChanged != null) ValueChanged.Invoke();
        }
    }

    public int Value {
        get {
            return _verticalNormalizedPos;
        }
        set {
            _verticalNormalizedPos = Rewired.Utils.MathTools.Clamp(value, _MinVertScrollNormalizedPos, _maxScrollNormalizedPos);
            if(ValueChanged != null) ValueChanged.Invoke();
        }
    }

    public ClampedInt(int minPos, int maxPos) {
        _MinVertScrollNormalizedPos = minPos;
        _maxScrollNormalizedPos = maxPos;
    }

    float NormalizeNormalizedPos(int value) {
        return Rewired.Utils.MathTools.Clamp((float)value / (float)_maxScrollNormalizedPos, 0.0f, 1.0f);
    }

    int DenormalizeNormalizedPos(float value) {
        // The cast truncates, so with max 200 a fraction of 0.999 gives 199, not 200.
        return Rewired.Utils.MathTools.Clamp((int)(value * _maxScrollNormalizedPos), _MinVertScrollNormalizedPos, _maxScrollNormalizedPos);
    }
}
