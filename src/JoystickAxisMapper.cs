/*
 * Orders a device's calibrated axes into a fixed joystick layout. RegisterAxis slots each axis on
 * usage page 1 by its usage into X, Y, Z, Rx, Ry, Rz, up to two sliders, and Vx, Vy, Vz, keeping
 * the first axis for each usage; every other axis goes to an overflow list in arrival order. Seal
 * then flattens the filled slots, followed by the overflow list, into the array that
 * SealedAxisCount reports on.
 */
using System.Collections.Generic;
using System.Linq;
internal class JoystickAxisMapper : AxisCollectorBase
{
    /// <summary>
    /// A third or later slider usage falls through to the overflow list.
    /// </summary>
    private const int MaxSliderCount = 2;
    private bool isSealed;
    private List<CalibratedHidAxis> otherAxes;
    /// <summary>
    /// Counts every non-null registered axis, whether slotted or not.
    /// </summary>
    private int axisCount;
    private CalibratedHidAxis xAxis;
    private CalibratedHidAxis yAxis;
    private CalibratedHidAxis zAxis;
    private CalibratedHidAxis rxAxis;
    private CalibratedHidAxis ryAxis;
    private CalibratedHidAxis rzAxis;
    private readonly CalibratedHidAxis[] sliderAxes;
    private CalibratedHidAxis vxAxis;
    private CalibratedHidAxis vyAxis;
    private CalibratedHidAxis vzAxis;
    private int sliderCount;
    private CalibratedHidAxis[] sealedAxes;
    public int SealedAxisCount
    {
        get
        {
            return sealedAxes.Length;
        }
    }
    public JoystickAxisMapper()
    {
        this.sliderAxes = new CalibratedHidAxis[MaxSliderCount];
        this.otherAxes = new List<CalibratedHidAxis>();
    }
    public override void RegisterAxis(CalibratedHidAxis axis)
    {
        if (axis == null)
        {
            // Null axes are neither stored nor counted.
            return;
        }
        bool assigned = false;
        if (axis.UsagePage == 1)
        {
            // In the HID usage tables 48 through 53 are X, Y, Z, Rx, Ry, Rz, 54 is Slider and 64
            // through 66 are Vx, Vy, Vz; any other usage leaves assigned false.
            switch (axis.Usage)
            {
                case 48:
                    if (this.xAxis == null)
                    {
                        this.xAxis = axis;
                        assigned = true;
                    }
                    break;
                case 49:
                    if (this.yAxis == null)
                    {
                        this.yAxis = axis;
                        assigned = true;
                    }
                    break;
                case 50:
                    if (this.zAxis == null)
                    {
                        this.zAxis = axis;
                        assigned = true;
                    }
                    break;
                case 51:
                    if (this.rxAxis == null)
                    {
                        this.rxAxis = axis;
                        assigned = true;
                    }
                    break;
                case 52:
                    if (this.ryAxis == null)
                    {
                        this.ryAxis = axis;
                        assigned = true;
                    }
                    break;
                case 53:
                    if (this.rzAxis == null)
                    {
                        this.rzAxis = axis;
                        assigned = true;
                    }
                    break;
                case 54:
                    if (this.sliderCount < MaxSliderCount)
                    {
                        this.sliderAxes[this.sliderCount] = axis;
                        this.sliderCount++;
                        assigned = true;
                    }
                    break;
                case 64:
                    if (this.vxAxis == null)
                    {
                        this.vxAxis = axis;
                        assigned = true;
                    }
                    break;
                case 65:
                    if (this.vyAxis == null)
                    {
                        this.vyAxis = axis;
                        assigned = true;
                    }
                    break;
                case 66:
                    if (this.vzAxis == null)
                    {
                        this.vzAxis = axis;
                        assigned = true;
                    }
                    break;
            }
        }
        if (!assigned)
        {
            // Duplicates of a filled slot also land here, e.g. registering Z, X, then a second X
            // seals as X, Z, second X.
            this.otherAxes.Add(axis);
        }
        this.axisCount++;
    }
    public override void Seal()
    {
        // Repeated calls keep the first sealed array.
        if (this.isSealed)
        {
            return;
        }
        // Slot order is fixed regardless of registration order; nulls are filtered only from the
        // slot sequence, since the overflow list never holds null.
        this.sealedAxes = new[] { xAxis, yAxis, zAxis, rxAxis, ryAxis, rzAxis }.Concat(this.sliderAxes).Concat(new[] { vxAxis, vyAxis, vzAxis })
            .Where(axis => axis != null).Concat(this.otherAxes).ToArray();
        this.otherAxes = null;
        this.isSealed = true;
    }
}
