/*
 * Checks single parts of the device paths, each built directly without a Host. The parts are an
 * output sender whose write callback records what it sends, a HID axis with an unusable logical
 * range, an axis mapper fed axes out of order, and the SpaceMouse table looked up by name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Rewired;
using Xunit;

/// <summary>Rules of the device paths' own parts.</summary>
public class RuleTests {

    [Fact]
    public void AnOutputReportIsSentWithItsOwnLengthAfterALongerOne() {
        List<byte[]> sent = new List<byte[]>();
        // Copies each report's bytes at once, so the test can free its own buffer afterwards; the
        // lock guards the list, which the test thread also reads.
        HidOutputSender sender = new HidOutputSender((report, timeout) => {
            byte[] bytes = new byte[report.length];
            Marshal.Copy(report.data, bytes, 0, report.length);
            lock (sent) sent.Add(bytes);
            return true;
        });
        try {
            byte[] longer = { 2, 1, 2, 3, 4, 5, 6, 7 }, shorter = { 2, 9, 9 };
            // The long report goes twice, then the short one twice; each short report must come
            // out three bytes long, not padded to the earlier length.
            foreach (byte[] bytes in new[] { longer, longer, shorter, shorter }) { // the sender keeps two buffers
                IntPtr data = Marshal.AllocHGlobal(bytes.Length);
                Marshal.Copy(bytes, 0, data, bytes.Length);
                int count;
                lock (sent) count = sent.Count;
                sender.Write(new OutputReport { isValid = true, data = data, length = bytes.Length }, 100);
                // Waits up to about 2 s (200 times 10 ms) for this report to be sent before
                // freeing its memory.
                for (int i = 0; i < 200; i++) {
                    lock (sent) if (sent.Count > count) break;
                    Thread.Sleep(10);
                }
                Marshal.FreeHGlobal(data);
            }
            lock (sent) Assert.Equal(new[] { longer, longer, shorter, shorter }, sent);
        } finally {
            sender.Dispose();
        }
    }

    [Fact]
    public void ASignedAxisWithAnInvalidLogicalRangeSpansItsWholeBitWidth() {
        // 16 bits, logical 0..-1 (no usable range): the axis reads the signed 16-bit range
        CalibratedHidAxis axis = new CalibratedHidAxis(1, 1, 0x30, 8, 16, 0, -1, 0, 0, 0xffff, 0xffff, 1, false);
        // 0x7fff is the largest signed 16-bit value and 0x8000 the smallest, so they must reach
        // the two ends of the scale.
        axis.RawValue = 0x7fff;
        Assert.Equal(axis.ScaledMax, axis.ScaledValue);
        axis.RawValue = 0x8000;
        Assert.Equal(-axis.ScaledMax, axis.ScaledValue);
    }

    [Fact]
    public void AnAxisMapperKeepsTheAxesItRecognisesWhenSealed() {
        // usage page 1: X (0x30), Y (0x31), then a usage it does not know (0x38, wheel)
        CalibratedHidAxis x = new CalibratedHidAxis(1, 1, 0x30, 8, 8, 0, 255, 0, 255, 0xff, 0xff, 1, false);
        CalibratedHidAxis y = new CalibratedHidAxis(1, 1, 0x31, 16, 8, 0, 255, 0, 255, 0xff, 0xff, 1, false);
        CalibratedHidAxis wheel = new CalibratedHidAxis(1, 1, 0x38, 24, 8, 0, 255, 0, 255, 0xff, 0xff, 1, false);
        JoystickAxisMapper mapper = new JoystickAxisMapper();
        foreach (CalibratedHidAxis axis in new[] { wheel, y, x }) mapper.RegisterAxis(axis);
        mapper.Seal();
        Assert.Equal(3, mapper.SealedAxisCount);
    }

    [Fact]
    public void AKnownDeviceNameFindsItsAxisRangesWhateverItsIds() {
        int min, max, center;
        // The ids here are arbitrary; the name alone finds SpaceNavigator's range of -350 to 350
        // centred on 0, and a null name finds nothing.
        Assert.True(SpaceMouseDevices.TryGetAxisRanges(0x1111, 0x2222, "SpaceNavigator", out min, out max, out center));
        Assert.Equal(new[] { -350, 350, 0 }, new[] { min, max, center });
        Assert.False(SpaceMouseDevices.TryGetAxisRanges(0x1111, 0x2222, null, out min, out max, out center));
    }
}
