/*
 * Holds a hat as two integer axes, with X in the base currentValue and Y in yValue, and derives a
 * clockwise angle in hundredths of a degree. Axis configs are built from the two reports at
 * construction and are only used for debug text. After construction, SetAxisValue drops every
 * update for one second.
 */
using Rewired;

/*****************************************
 * CLASSES
 * ***************************************/

internal class HidHat : InputElementBase
{
	public readonly int PairIndex;

	private int yValue; // y axis (axis 1)
	private AxisConfig xAxisConfig; // axis 0 pair data
	private AxisConfig yAxisConfig; // axis 1 pair data

	// 2-axis properties
	private const float unitValue = 1.0f;

	// Ignore events sent right after creation.
	private double ignoreEventsUntil; // should ignore events before this time
	private bool ignoreEvents; // should the next event be ignored

	public int X { get { return currentValue; } }
	public int Y { get { return yValue; } }

	public void GetDebugStrings(out string x, out string y) {
		x = " Value: " + currentValue.ToString() + " " + xAxisConfig?.ToString();
		y = " Value: " + yValue.ToString() + " " + yAxisConfig?.ToString();
	}

	public int Angle { // value in hundredths
		get {
			if(currentValue == 0 && yValue == 0) return -1;
			// Atan2(x, -y) with truncation: x=0,y=-1 gives 0; x=1,y=0 gives 90; x=-1,y=0 gives
			// -90, wrapped to 270, so Angle returns 27000.
			int angle = (int)(System.Math.Atan2((double)currentValue, (double)(yValue * -1.0f)) * 180.0 / System.Math.PI);
			if(angle < 0) angle += 360; // make range 0 to 359
			return angle * 100; // POVs are hundredths, so return
		}
	}

	public HidHat(int id, int pairIndex, HatReport xReport, HatReport yReport) : base(id) {
		PairIndex = pairIndex;
		xAxisConfig = AxisConfig.MBPtOLxbNFrTVTBoyITiszuUAakW(xReport);
		yAxisConfig = AxisConfig.MBPtOLxbNFrTVTBoyITiszuUAakW(yReport);
		double now = ReInput.realTime;
		SetAxisValue(0, 0, now); // init axis 0
		SetAxisValue(0, 1, now); // init axis 1
		// The window uses unscaled time, and SetAxisValue ignores its time argument; the zero
		// writes above ran before this flag was set, so they were applied.
		ignoreEventsUntil = ReInput.time.unscaledTime + 1.0; // Ignore events for the first second.
		ignoreEvents = true;
	}

	public void SetAxisValue(int value, int axisIndex, double time) {
		// Ignore garbage events sent at the start
		if(ignoreEvents) {
			if(ReInput.time.unscaledTime > ignoreEventsUntil) {
				ignoreEvents = false;
			} else {
				return; // Ignore value changes for the first second
			}
		}

		if(axisIndex == 0) { // axis 0
			currentValue = value;
		} else { // axis 1
			yValue = value;
		}
		if(!wasSet && value != 0) wasSet = true;
	}
}
