internal interface IJoystickInput : IJoystickBase, System.IDisposable
{
	JoystickState StateSource { get; }

	float GetAxisValue(int axisIndex);
    int GetHatState(int hatIndex);
    bool IsButtonPressed(int buttonIndex);
    int GetAxisCount(int index);
	UnityEngine.Vector2 GetStickPosition(int stickIndex);
}
