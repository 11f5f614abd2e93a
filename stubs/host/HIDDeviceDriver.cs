// Stand-in of the host input library's HID driver, Rewired.HID.Drivers.HIDDeviceDriver: only the members src/
// calls. Not the host's drivers: it knows ONE stand-in HID gamepad and parses that pad's input report for real.
//
// The stand-in HID gamepad
//   vendor 0x1209, product 0x57a1 (a pid.codes-style test id); EnhancedDeviceSupportDeviceType.Gamepad.
//   Report descriptor (hex, for the stand-in devices' `plug ... hid=<hex>`), 71 bytes:
//     05010905a10185010930093109330934150026ff007508950481020509190129101500250175019510810205010939150025073500463b016514750495018142750495018103c0
//     Generic Desktop / Game Pad, Report ID 1: X, Y, Rx, Ry (8 bits, 0..255); Button 1..16 (1 bit each);
//     Hat switch (4 bits, 0..7, 0..315 degrees, null state); 4 bits padding.
//   Input report, 8 bytes:
//     [0] report id 0x01
//     [1] X  [2] Y  [3] Rx  [4] Ry            0..255, 0x80 = centre
//     [5] buttons 1-8 (bit 0 = button 1)  [6] buttons 9-16
//     [7] bits 0-3 hat: 0 up, 1 up-right, 2 right, ... 7 up-left, 8-15 centred; bits 4-7 padding
//   Example: 01 ff 80 80 80 01 00 08 = X at its maximum, button 1 pressed, hat centred.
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
        private const int StandInGamepadReportLength = 8;

        public enum DriverType {
            None = 0,
            StandInGamepad = 1
        }

        /// <summary>The plug-in's access to the device (reports in and out).</summary>
        public interface IHIDDevice { }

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

        public int ButtonCount { get { return buttons.Length; } }
        public int AxisCount { get { return axes.Length; } }
        public int HatCount { get { return hats.Length; } }
        public int AccelerometerCount { get { return accelerometers.Length; } }
        public int GyroscopeCount { get { return gyroscopes.Length; } }
        public int TouchpadCount { get { return touchpads.Length; } }
        public int VibrationMotorCount { get { return 0; } } // the stand-in pad has no motors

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
            gyroscopes = new HidSampleReader[0];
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

        public void Dispose() {
            report.Dispose();
        }

        /// <summary>The stand-in pad's controller extension.</summary>
        private sealed class StandInGamepadExtension : Controller.Extension {
            public StandInGamepadExtension(HIDDeviceDriver driver) : base(driver) { }

            private StandInGamepadExtension(StandInGamepadExtension other) : base(other) { }

            internal override void UpdateData(UpdateLoopType updateLoop) { }

            internal override void SourceUpdated(IControllerExtensionSource source) { }

            internal override Controller.Extension Clone() {
                return new StandInGamepadExtension(this);
            }
        }
    }
}
