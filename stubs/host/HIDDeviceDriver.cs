// Stand-in of the host input library's HID driver, Rewired.HID.Drivers.HIDDeviceDriver: only the members src/
// calls. Not the host's drivers: it knows ONE stand-in HID gamepad and parses that pad's input report for real.
//
// The stand-in HID gamepad
//   vendor 0x1209, product 0x57a1 (a pid.codes-style test id); EnhancedDeviceSupportDeviceType.Gamepad.
//   Report descriptor (hex, for the stand-in devices' `plug ... hid=<hex>`), 123 bytes:
//     05010905a10185010930093109330934150026ff007508950481020509190129101500250175019510810205010939150025073500463b01651475049501814275049501810309430944094516008026ff7f4500650075109503810285020600ff09010902150026ff007508950291028503090375089502b102c0
//     Generic Desktop / Game Pad. Report ID 1 (input): X, Y, Rx, Ry (8 bits, 0..255); Button 1..16 (1 bit each);
//     Hat switch (4 bits, 0..7, 0..315 degrees, null state); 4 bits padding; gyroscope Vbrx, Vbry, Vbrz (16 bits
//     each, signed). Report ID 2 (output, vendor page 0xFF00): strong and weak motor (8 bits, 0..255).
//     Report ID 3 (feature, vendor page): 2 bytes, read once when the driver is made (a pad that does not
//     answer gets no driver).
//   Input report, 14 bytes:
//     [0] report id 0x01
//     [1] X  [2] Y  [3] Rx  [4] Ry            0..255, 0x80 = centre
//     [5] buttons 1-8 (bit 0 = button 1)  [6] buttons 9-16
//     [7] bits 0-3 hat: 0 up, 1 up-right, 2 right, ... 7 up-left, 8-15 centred; bits 4-7 padding
//     [8..9] gyroscope X  [10..11] Y  [12..13] Z   signed 16 bits, little-endian
//   Example: 01 ff 80 80 80 01 00 08 64 00 9c ff 00 00 = X at its maximum, button 1 pressed, hat centred,
//   gyroscope 100, -100, 0.
//   Output report, 3 bytes: [0] report id 0x02  [1] strong motor  [2] weak motor (0..255), sent by the
//   controller extension's SetVibration / StopVibration through the plug-in's IHIDDevice.WriteAsync.
//   The same device's evdev side (read by HidJoystick when Gamepad is excluded), e.g.
//     plug pad name="Stand-in HID Pad" vendor=0x1209 product=0x57a1 bus=usb keys=304,305,...,319
//          abs=0:0:255,1:0:255,3:0:255,4:0:255 hats=1 hid=<hex above>
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Rewired.Config;
using Rewired.Interfaces;
using Rewired.Utils.Classes.Data;

namespace Rewired.HID.Drivers {

    internal sealed class HIDDeviceDriver : IControllerDriver, IControllerExtensionSource, IDisposable {

        private const int StandInGamepadVendorId = 0x1209;
        private const int StandInGamepadProductId = 0x57a1;
        private const byte StandInGamepadReportId = 1;
        private const int StandInGamepadReportLength = 14;
        private const byte StandInGamepadOutputReportId = 2;
        private const int StandInGamepadOutputReportLength = 3;
        private const byte StandInGamepadFeatureReportId = 3;
        private const int IoTimeoutMs = 100;

        public enum DriverType {
            None = 0,
            StandInGamepad = 1
        }

        /// <summary>The plug-in's access to the device (reports in and out).</summary>
        public interface IHIDDevice {
            HIDProperties properties { get; }
            /// <summary>Queues an output report; a background thread writes it.</summary>
            void WriteAsync(OutputReport outputReport, int timeoutMs);
            bool WriteSync(OutputReport outputReport, int timeoutMs);
            bool ReadSync(IntPtr buffer, int bytesToRead, int timeoutMs);
            /// <summary>A feature report (byte 0 the report id), or null if the device did not give it.</summary>
            byte[] GetHidFeatureData(byte reportId, int reportLength, int timeoutMs, int retryCount);
        }

        /// <summary>A HID device's ids, strings, top-level usage and report lengths.</summary>
        public sealed class HIDProperties {
            public readonly ushort vendorId;
            public readonly ushort productId;
            public readonly string serialNumber;
            public readonly string manufacturer;
            public readonly ushort usagePage;
            public readonly ushort usage;
            public readonly int inputReportLength;
            public readonly int outputReportLength;
            public readonly int featureReportLength;

            public HIDProperties(ushort vendorId, ushort productId, string serialNumber, string manufacturer, ushort usagePage, ushort usage, int inputReportLength, int outputReportLength, int featureReportLength) {
                this.vendorId = vendorId;
                this.productId = productId;
                this.serialNumber = serialNumber;
                this.manufacturer = manufacturer;
                this.usagePage = usagePage;
                this.usage = usage;
                this.inputReportLength = inputReportLength;
                this.outputReportLength = outputReportLength;
                this.featureReportLength = featureReportLength;
            }
        }

        /// <summary>What a driver is made with.</summary>
        public sealed class InitArgs {
            public readonly UpdateLoopSetting updateLoop;
            public readonly BusType initialAxisCalibrationMode;
            public readonly int axisCenter;
            public readonly int axisZero;
            public readonly int axisDeadZone;
            public readonly int axisResolution;
            public readonly IHIDDevice deviceIOHandler;

            public InitArgs(UpdateLoopSetting updateLoop, BusType initialAxisCalibrationMode, int axisCenter, int axisZero, int axisDeadZone, int axisResolution, IHIDDevice deviceIOHandler) {
                this.updateLoop = updateLoop;
                this.initialAxisCalibrationMode = initialAxisCalibrationMode;
                this.axisCenter = axisCenter;
                this.axisZero = axisZero;
                this.axisDeadZone = axisDeadZone;
                this.axisResolution = axisResolution;
                this.deviceIOHandler = deviceIOHandler;
            }
        }

        public HidAxisSource[] axes;
        public IntegerInputReader[] hats;
        public HidButtonData[] buttons;
        public HidAccelerometer[] accelerometers;
        public HidSampleReader[] gyroscopes;
        public HidTouchpad[] touchpads;

        private readonly InitArgs args;
        private readonly NativeBuffer report = new NativeBuffer(StandInGamepadReportLength);
        private readonly NativeBuffer outputReport = new NativeBuffer(StandInGamepadOutputReportLength); // also keeps the motor levels

        public int ButtonCount { get { return buttons.Length; } }
        public int AxisCount { get { return axes.Length; } }
        public int HatCount { get { return hats.Length; } }
        public int AccelerometerCount { get { return accelerometers.Length; } }
        public int GyroscopeCount { get { return gyroscopes.Length; } }
        public int TouchpadCount { get { return touchpads.Length; } }
        public int VibrationMotorCount { get { return StandInGamepadOutputReportLength - 1; } } // strong, weak

        /// <summary>The driver for a device, or None if there is none or its device type is excluded.</summary>
        public static DriverType FindDriverId(int vendorId, int productId, List<EnhancedDeviceSupportDeviceType> excludedDeviceTypes) {
            if (vendorId == StandInGamepadVendorId && productId == StandInGamepadProductId) {
                if (excludedDeviceTypes != null && excludedDeviceTypes.Contains(EnhancedDeviceSupportDeviceType.Gamepad)) return DriverType.None;
                return DriverType.StandInGamepad;
            }
            return DriverType.None;
        }

        public static HIDDeviceDriver GetDriver(DriverType driverType, InitArgs args) {
            if (driverType != DriverType.StandInGamepad) return null;
            IHIDDevice device = args.deviceIOHandler;
            if (device.GetHidFeatureData(StandInGamepadFeatureReportId, device.properties.featureReportLength, IoTimeoutMs, 3) == null) return null;
            return new HIDDeviceDriver(args);
        }

        // The stand-in gamepad's elements, as its report descriptor gives them.
        private HIDDeviceDriver(InitArgs args) {
            this.args = args;
            ushort[] axisUsages = { 0x30, 0x31, 0x33, 0x34 }; // X, Y, Rx, Ry
            axes = new HidAxisSource[axisUsages.Length];
            for (int i = 0; i < axes.Length; i++) {
                axes[i] = new HidAxisSource(StandInGamepadReportId, new HidInputElement.HIDInfo {
                    usagePage = 1, usage = axisUsages[i], dataIndex = 1 + i, bitSize = 8, logicalMin = 0, logicalMax = 255, physicalMin = 0, physicalMax = 255
                });
            }
            hats = new IntegerInputReader[] {
                new IntegerInputReader(StandInGamepadReportId, new HidInputElement.HIDInfo {
                    usagePage = 1, usage = 0x39, dataIndex = 7, bitSize = 4, logicalMin = 0, logicalMax = 7, physicalMin = 0, physicalMax = 315, units = 0x14
                }, value => value & 0x0F) // the low 4 bits; the high 4 are padding
            };
            buttons = new HidButtonData[16];
            for (int i = 0; i < buttons.Length; i++) buttons[i] = new HidButtonData();
            accelerometers = new HidAccelerometer[0];
            gyroscopes = new HidSampleReader[] {
                new HidSampleReader(args.updateLoop, StandInGamepadReportId, new HidInputElement.HIDInfo {
                    usagePage = 1, usage = 0x43, dataIndex = 8, bitSize = 48, logicalMin = -32768, logicalMax = 32767
                }, 3, 8, (bytes, values) => {
                    for (int i = 0; i < values.Length; i++) values[i] = (short)(bytes[2 * i] | (bytes[2 * i + 1] << 8));
                }, () => (float)ReInput.realTime)
            };
            touchpads = new HidTouchpad[0];
        }

        public Controller.Extension CreateControllerExtension() {
            return new StandInGamepadExtension(this);
        }

        /// <summary>Reads an input report into the elements; false if it is not the pad's input report.</summary>
        public bool ParseInputReport(IntPtr data, int length, double time) {
            if (data == IntPtr.Zero || length < StandInGamepadReportLength) return false;
            if (Marshal.ReadByte(data) != StandInGamepadReportId) return false;
            report.Write(data, length, StandInGamepadReportLength, 0, 0);
            for (int i = 0; i < axes.Length; i++) axes[i].ProcessReport(report, time);
            for (int i = 0; i < hats.Length; i++) hats[i].ProcessReport(report, time);
            for (int i = 0; i < gyroscopes.Length; i++) gyroscopes[i].ProcessReport(report, time);
            int bits = report[5] | (report[6] << 8);
            for (int i = 0; i < buttons.Length; i++) {
                buttons[i].engagedThisUpdate = ((bits >> i) & 1) != 0;
                buttons[i].engagedThisFrame = time;
            }
            return true;
        }

        /// <summary>Starts an update of the given loop for the sensors the driver keeps (the plug-in ticks the gyroscopes).</summary>
        public void Update(UpdateLoopType updateLoop) {
            for (int i = 0; i < accelerometers.Length; i++) accelerometers[i].Update(updateLoop);
        }

        /// <summary>Sets a motor's level (0 strong, 1 weak; 0..1) and writes the output report with both motors.</summary>
        private void SetVibration(int motorIndex, float level) {
            if (motorIndex < 0 || motorIndex >= VibrationMotorCount) return;
            outputReport[1 + motorIndex] = (byte)Math.Round(Math.Clamp(level, 0f, 1f) * 255f);
            WriteOutputReport();
        }

        private void StopVibration() {
            for (int i = 0; i < VibrationMotorCount; i++) outputReport[1 + i] = 0;
            WriteOutputReport();
        }

        private void WriteOutputReport() {
            outputReport[0] = StandInGamepadOutputReportId;
            args.deviceIOHandler.WriteAsync(new OutputReport { isValid = true, data = outputReport.Pointer, length = outputReport.Length }, IoTimeoutMs);
        }

        public void Dispose() {
            report.Dispose();
            outputReport.Dispose();
        }

        /// <summary>The stand-in pad's controller extension: its gyroscope and its two rumble motors.</summary>
        internal sealed class StandInGamepadExtension : Controller.Extension {
            private HIDDeviceDriver driver;

            public StandInGamepadExtension(HIDDeviceDriver driver) : base(driver) { }

            private StandInGamepadExtension(StandInGamepadExtension other) : base(other) { }

            /// <summary>The gyroscope's X, Y, Z from the last input report.</summary>
            public float[] GyroscopeValues { get { return driver.gyroscopes[0].OutputValues; } }

            /// <summary>Sets motor motorIndex (0 strong, 1 weak) to level (0..1) on the pad.</summary>
            public void SetVibration(int motorIndex, float level) {
                driver.SetVibration(motorIndex, level);
            }

            public void StopVibration() {
                driver.StopVibration();
            }

            internal override void UpdateData(UpdateLoopType updateLoop) { }

            internal override void SourceUpdated(IControllerExtensionSource source) {
                driver = (HIDDeviceDriver)source;
            }

            internal override Controller.Extension Clone() {
                return new StandInGamepadExtension(this);
            }
        }
    }
}
