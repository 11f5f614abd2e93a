/// <summary>
/// Declares a disposable joystick state's lifecycle: per-loop update, reset, initialize,
/// deactivate, copying, and vibration.
/// </summary>
internal interface IJoystickBase : System.IDisposable
{
	void ProcessUpdate(Rewired.UpdateLoopType updateLoop);

	void ResetState();

	void InitializeState();

	void DeactivateState();

	bool IsStateActive();

	bool CopyStateFrom(IJoystickBase other);

	void SetVibration(int motorIndex, float value, bool force);

	void StopVibration();
}
