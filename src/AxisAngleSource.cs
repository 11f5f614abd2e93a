/*
 * Turns a pair of raw axis values into an angle in hundredths of a degree. The constructor stores
 * the calibrations, then opens a one-second warmup in which SampleAxis drops input. After warmup
 * each sample sets X (index 0) or Y.
 */
using System;

internal class AxisAngleSource : IAxisReader
{
    public readonly int KeyCodeY;

    private int rawValueY;

    private AxisCalibration calibrationX;

    private AxisCalibration calibrationY;

    private double warmupEndTime;

    private bool isWarmingUp;

public AxisAngleSource(int keyCodeX, int keyCodeY, NativeRecord absInfoX, NativeRecord absInfoY) : base(keyCodeX)
    {
        KeyCodeY = keyCodeY;
        calibrationX = (AxisCalibration)absInfoX;
        calibrationY = (AxisCalibration)absInfoY;
        double num = Rewired.ReInput.realTime;
        SampleAxis(0, 0, num);
        SampleAxis(0, 1, num);
        warmupEndTime = Rewired.ReInput.time.unscaledTime + 1.0;
        isWarmingUp = true;
    }

    public void SampleAxis(int value, int axisIndex, double timestamp)
    {
        if (isWarmingUp)
        {
            if (Rewired.ReInput.time.unscaledTime <= warmupEndTime)
            {
                return;
            }
            isWarmingUp = false;
        }
        if (axisIndex == 0)
        {
            qftTobHyrzAvyRHdOGkWimJZsPZG = value;
        }
        else
        {
            rawValueY = value;
        }
        if (qdPVcTrUFenCcLXiHcaFHLZCplk || value == 0)
        {
            return;
        }
        qdPVcTrUFenCcLXiHcaFHLZCplk = true;
    }

    
        public int AngleCentidegrees
{
    get
    {
        // -1 marks a centred stick with no direction.
        if (qftTobHyrzAvyRHdOGkWimJZsPZG == 0 && rawValueY == 0)
        {
            return -1;
        }
        // For example, X=0 and Y=-1 gives 0, and X=1 and Y=0 gives 90. The cast truncates the
        // fraction.
        int num = (int)(Math.Atan2(qftTobHyrzAvyRHdOGkWimJZsPZG, -rawValueY) * 180.0 / 3.1415926535897931);
        if (num < 0)
        {
            // For example, X=-1 and Y=0 gives -90, which wraps to 270 and returns 27000.
            num += 360;
        }
        return num * 100;
    }
}
}
