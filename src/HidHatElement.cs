/*
 * Keeps the horizontal and vertical raw values of a hat switch and reports their direction as an
 * angle. After construction, SetAxisValue drops all input for one second of unscaled time, then
 * stores each value on its axis.
 */
using System;

internal class HidHatElement : InputStateBase {

	#region Public Members
	public readonly int SecondCode;
	#endregion

	#region Private Member Fields
	private int verticalValue;
	private AxisCalibration horizontalCalibration;
	private AxisCalibration verticalCalibration;
	private const float deadZone = 1.0f; // Fixed deadZone of 100% because you can't rotate a point
	private double calibrationEndTime;
	private bool isCalibrating;
	#endregion

	#region Public Methods

	public int Horizontal {
		get { return currentValue; }
	}

	public int Vertical {
		get { return verticalValue; }
	}

	public void FormatValues(out string str0, out string str1) {
		str0 = " Value: " + currentValue + " " + horizontalCalibration;
		str1 = " Value: " + verticalValue + " " + verticalCalibration;
	}

	public int Angle {

		/// <summary> Get angle: Returns value in 1/100 degrees from 0 to 35999</summary>
		get {
			// Both axes at 0 means the hat is centered, which is reported as -1 rather than an
			// angle.
			if(currentValue == 0 && verticalValue == 0) { return -1; }
			// Vertical is negated so that up (negative vertical) is 0. For example, (0,-1) gives
			// 0, (1,0) gives 9000, (0,1) gives 18000, and (-1,0) gives -90, which wraps to 27000.
			// Only whole degrees are kept, truncated.
			int angle = (int)(Math.Atan2(currentValue, verticalValue * -1.0f) * 180.0 / Math.PI);
			if(angle < 0) angle += 360;
			return angle * 100;
		}
	}
	#endregion

	#region Constructors
	public HidHatElement(int code, int secondCode, AxisData calibrationX, AxisData calibrationY)
		: base(code) {

		this.SecondCode = secondCode;
		this.horizontalCalibration = AxisCalibration.FromRaw(calibrationX);
		this.verticalCalibration = AxisCalibration.FromRaw(calibrationY);
		double now = Rewired.ReInput.realTime;
		// These calls run before isCalibrating is set, so they do store zero on both axes.
		SetAxisValue(0, 0, now);
		SetAxisValue(0, 1, now);
		this.calibrationEndTime = Rewired.ReInput.time.unscaledTime + 1.0; // 1 second window to calibrate D-Pads
		this.isCalibrating = true;
	}
	#endregion

	#region Public Methods
	public void SetAxisValue(int newValue, int axisIndex, double newValueRealTime) { 

		// Initial calibration period. Some DS4s and possibly other devices will send
		// (0, 255) on first data packet. Also, there appears to be an issue with some
		// third-party controllers where the center point is left from the previous 
		// disconnected device. Delaying the initial event processing fixes both issues.

		if(this.isCalibrating) {
			// The first call after the window ends clears the flag and is then processed normally.
			if(Rewired.ReInput.time.unscaledTime > this.calibrationEndTime) {
				this.isCalibrating = false;
			} else {
				return;
			}
		}

		// Axis 0 is horizontal, and any other axis number writes the vertical value.
		if(axisIndex == 0) { this.currentValue = newValue; }
		else { this.verticalValue = newValue; }
		if(!this.wasChanged && newValue != 0) {
			this.wasChanged = true;
		}
	}
	#endregion
}
