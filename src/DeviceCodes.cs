/// <summary>
/// Holds named integer constants grouped by prefix, including a hat axis count; values repeat
/// across groups, so callers must pick by name.
/// </summary>
internal static class DeviceCodes
{
	public const int HatAxisCount = 3;

	public const int PrimaryFlagOne = 1;

	public const int SecondaryFlagOne = 1;
	public const int SecondaryFlagTwo = 2;

	public const int TertiaryFlagOne = 1;
	public const int TertiaryFlagTwo = 2;
	public const int TertiaryFlagThree = 3;

	public const int CodeNine = 9;
	public const int CodeTen = 10;
	public const int CodeEleven = 11;
	public const int CodeFourThousandNinetySix = 4096;
}
