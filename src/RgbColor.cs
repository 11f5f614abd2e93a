using System;
 
/// <summary>
/// Stores RGB color values using byte values (0-255).
/// </summary>
internal class RgbColor {
    private byte _red;
    private byte _green;
    private byte _blue;
 
    /// <summary>Gets/sets the red channel value (0-1).</summary>
	public float Red { get { return _red / 255f; } set { RedByte = (byte)Rewired.Utils.MathTools.Clamp((int)(value * 255f), 0, 255); } }
    /// <summary>Gets/sets the green channel value (0-1).</summary>
	public float Green { get { return _green / 255f; } set { GreenByte = (byte)Rewired.Utils.MathTools.Clamp((int)(value * 255f), 0, 255); } }
    /// <summary>Gets/sets the blue channel value (0-1).</summary>
	public float Blue { get { return _blue / 255f; } set { BlueByte = (byte)Rewired.Utils.MathTools.Clamp((int)(value * 255f), 0, 255); } }
 
    /// <summary>Gets/sets the red channel value (0-255).</summary>
    public byte RedByte { get { return _red; } set { _red = value; if (ValueChanged != null) ValueChanged(); } }
    /// <summary>Gets/sets the green channel value (0-255).</summary>
    public byte GreenByte { get { return _green; } set { _green = value; if (ValueChanged != null) ValueChanged(); } }
    /// <summary>Gets/sets the blue channel value (0-255).</summary>
    public byte BlueByte { get { return _blue; } set { _blue = value; if (ValueChanged != null) ValueChanged(); } }
 
    /// <summary>
    /// Fires when any RGB channel value is modified via the setter. Not called on construction.
    /// </summary>
    public event System.Action ValueChanged;
 
    /// <summary>Creates a new RGB value with all channels initialized to 0.</summary>
    public RgbColor() { }
    /// <summary>Creates a new RGB value with specified channel values (0-255).</summary>
    public RgbColor(byte r, byte g, byte b) { _red = r; _green = g; _blue = b; }
}
