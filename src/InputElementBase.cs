/*****************************************
 * CLASSES
 * ***************************************/

internal abstract class InputElementBase {

	/// <summary>
	/// Not unique: ExtraInputState always uses 0.
	/// </summary>
	public readonly int Id;
	protected int currentValue; // current value
	/// <summary>
	/// Latches true on the first nonzero value a subclass stores (for buttons, only positive); no
	/// member here clears it.
	/// </summary>
	protected bool wasSet;

	/// <summary>
	/// The current value of this element at time of Update.
	/// </summary>
	public int CurrentValue {
		get { return currentValue; }
	}

	public bool HasBeenSet {
		get { return wasSet; }
	}

	public InputElementBase(int id) {
		Id = id;
	}
}
