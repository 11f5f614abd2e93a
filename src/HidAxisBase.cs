/// <summary>
/// Holds what hat and calibrated axes share: report ID, usage page and usage, report offset and bit
/// width, plus an abstract reset that each subclass defines.
/// </summary>
internal abstract class HidAxisBase
{
    public readonly ushort UsagePage;
    public readonly ushort Usage;
    public readonly int ReportOffset;
    public readonly int BitCount;
    public readonly byte ReportId;
    public abstract void ResetValue();
    public HidAxisBase(byte reportId, ushort usagePage, ushort usage, int reportOffset, int bitCount)
    {
        this.ReportId = reportId;
        this.UsagePage = usagePage;
        this.Usage = usage;
        this.ReportOffset = reportOffset;
        this.BitCount = bitCount;
    }
}
