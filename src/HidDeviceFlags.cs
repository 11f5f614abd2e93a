/*
 * Declares bit flags for HID device options, combinable with bitwise OR.
 */
using System;

[Flags]
internal enum HidDeviceFlags
{
	None = 0,
	WriteDirect = 1 << 0,
	IgnoreExpectedReportSize = 1 << 1
}
