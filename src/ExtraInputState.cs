/*****************************************
 * CLASSES
*****************************************/

internal class ExtraInputState : InputElementBase
{
	/// <summary>
	/// Every instance gets Id 0, so Id cannot tell instances apart.
	/// </summary>
	public ExtraInputState() : base(0) { }
}
