/// <summary>
/// Shared by every element: an identifier, the last raw integer value, and a flag that becomes true
/// once a non-zero value is stored.
/// </summary>
internal abstract class InputStateBase {
	#region Public Members

	public readonly int Code;
	#endregion

	#region Constructors
	public InputStateBase(int code) {
		this.Code = code;
	}
	#endregion

	#region Public Properties
	public int RawValue {
		get { return currentValue;  }
	}
	
	public bool HasChanged {
		get { return this.wasChanged; }
	}
	#endregion

	#region Protected Members
	protected int currentValue;
	protected bool wasChanged = false;
	#endregion
}
