/// <summary>
/// Input state fixed to code 0 that carries only the shared value and change flag.
/// </summary>
internal class HidTouchpadState : InputStateBase {

	#region Constructors
	public HidTouchpadState()
		: base(0) {
	}
	#endregion
}
