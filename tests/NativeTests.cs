using System;
using System.Linq;
using Rewired;
using Rewired.Data.Mapping;
using Rewired.HID.Drivers;
using Xunit;

/// <summary>The native back end (libudev + evdev, hidraw) through Initializer and the stand-in devices.</summary>
public class NativeTests {

    const int Hat = 10; // the generic map's first hat button (after the 10 buttons): Up, UpRight, Right, ...

    public NativeTests() {
        Devices.Send("reset");
    }

    [Fact]
    public void ListsTheConnectedGamepads() {
        Devices.Send("plug pad1 name=\"Pad One\" " + Devices.Gamepad, "plug pad2 name=\"Pad Two\" " + Devices.Gamepad.Replace("0x5678", "0x5679"));
        using (Host host = new Host()) {
            // Sorted by name because the order of the connect events is not what is being checked.
            Assert.Equal(new[] { "Pad One", "Pad Two" }, host.Connected.Select(c => c.productName).OrderBy(n => n));
            BridgedController pad = host.Connected.First(c => c.productName == "Pad One");
            // The Gamepad description declares four abs codes, ten keys and hats=1, hence 4, 10
            // and 1.
            Assert.Equal(new[] { 4, 10, 1 }, new[] { pad.hardwareAxisCount, pad.hardwareButtonCount, pad.hardwareHatCount });
            Assert.Equal(0x1234, pad.hw_pidVid.vendorId);
            Assert.Equal(0x5678, pad.hw_pidVid.productId);
            Assert.Equal(2, host.Connected.Select(Host.IdOf).Distinct().Count());
            Assert.StartsWith(Devices.Dir + "/dev/input/event", ((Rewired.Platforms.Linux.Udev.UdevControllerExtension)pad.controllerExtension).deviceNodePath);
        }
    }

    [Fact]
    public void LeavesOutDevicesThatAreNoJoystickAndDevicesSteamIgnores() {
        // SDL_GAMECONTROLLER_IGNORE_DEVICES names 0x1234/0x56aa (tests/Host.cs)
        Devices.Send("plug keys name=\"Keys\" vendor=0x1111 product=0x2222 keys=30,31,32",
            "plug pad1 name=\"Pad One\" " + Devices.Gamepad,
            "plug ignored name=\"Ignored Pad\" " + Devices.Gamepad.Replace("0x5678", "0x56aa"));
        using (Host host = new Host()) {
            // Only Pad One is kept. Keys has keys 30 to 32 and no axes, and Ignored Pad's
            // 0x1234/0x56aa is on the ignore list set before any test runs.
            Assert.Equal(new[] { "Pad One" }, host.Connected.Select(c => c.productName));
        }
    }

    [Fact]
    public void LiveAxesButtonsAndHatsReachTheHost() {
        Devices.Send("plug pad1 name=\"Pad One\" " + Devices.Gamepad);
        using (Host host = new Host()) {
            BridgedController pad = host.Connected.Single();
            System.Threading.Thread.Sleep(1100); // a hat drops its input for its first second
            // Sets axis 0 to its maximum, presses key 305, and moves hat 0 to x 1, y -1, which the
            // checks below read as up and right together.
            Devices.Send("abs pad1 0 32767", "key pad1 305 1", "hat pad1 0 1 -1");
            // Polls until hat right shows, then reads once more for all the checks.
            Assert.True(host.UpdateUntil(() => host.Read(pad).buttonValues[Hat + 2]));
            ControllerDataUpdater data = host.Read(pad);
            // 32767 on the range -32768..32767 scales to just under 1, hence a range check rather
            // than equality.
            Assert.InRange(data.axisValues[0], 0.99f, 1f);
            // Buttons follow the key list order from 304, so code 305 is index 1.
            Assert.Equal(new[] { false, true, false }, data.buttonValues.Take(3));
            Assert.True(data.buttonValues[Hat], "hat up");
            Assert.True(data.buttonValues[Hat + 2], "hat right");
            Assert.False(data.buttonValues[Hat + 4], "hat down");
            Assert.True(data.hasReceivedInput);
        }
    }

    [Fact]
    public void MapRulesForAxisMinimumCentredHatAndButtonToAxis() {
        Devices.Send("plug pad1 name=\"Pad One\" " + Devices.Gamepad);
        // a map whose axis 1 comes from button 0 (positive pole), as a known controller's map may have it
        Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> lookup = info => {
            // Starts from the map the library would pick for this device and changes its axis 1 in
            // place before the manager gets it.
            HardwareJoystickMap_InputManager map = ReInput.GetHardwareJoystickMap_InputManager(info);
            HardwareJoystickMap.Platform_Linux_Base.Axis axis = ((HardwareJoystickMap.Platform_Linux_Base)map.map).Axes_orig[1];
            axis.sourceType = HardwareElementSourceTypeWithHat.Button;
            axis.sourceButton = 0;
            axis.buttonAxisContribution = Pole.Positive;
            return map;
        };
        // The manager is built directly instead of through Initializer so that the altered lookup
        // is used; Host then attaches its events and calls Initialize.
        using (Host host = new Host(new JoystickInputManager(Host.Config(), lookup, ReInput.GetNewJoystickId, true, false, false, false))) {
            BridgedController pad = host.Connected.Single();
            System.Threading.Thread.Sleep(1100); // a hat drops its input for its first second
            // Sets axis 0 to its minimum and hat 0 to y 1 (down), and presses key 304, which is
            // button 0 and now drives axis 1.
            Devices.Send("abs pad1 0 -32768", "hat pad1 0 0 1", "key pad1 304 1");
            Assert.True(host.UpdateUntil(() => host.Read(pad).buttonValues[Hat + 4]));
            ControllerDataUpdater data = host.Read(pad);
            Assert.InRange(data.axisValues[0], -1f, -0.99f);
            // Exactly 1 while button 0 is held, since it feeds the positive pole.
            Assert.Equal(1f, data.axisValues[1]);

            Devices.Send("hat pad1 0 0 0", "key pad1 304 0");
            Assert.True(host.UpdateUntil(() => !host.Read(pad).buttonValues[Hat + 4]));
            data = host.Read(pad);
            // A centred hat sets none of its direction buttons, and releasing button 0 brings axis
            // 1 back to 0.
            Assert.DoesNotContain(true, data.buttonValues.Skip(Hat));
            Assert.Equal(0f, data.axisValues[1]);
        }
    }

    [Fact]
    public void FollowsGamepadsPluggedInAndOutAndKeepsTheIdOfOneThatComesBack() {
        Devices.Send("plug pad1 name=\"Pad One\" " + Devices.Gamepad);
        using (Host host = new Host()) {
            // The id the first pad got, compared later with the id of the pad that is plugged back
            // in.
            int first = Host.IdOf(host.Connected.Single());
            Devices.Send("plug pad2 name=\"Pad Two\" " + Devices.Gamepad.Replace("0x5678", "0x5679"));
            // Host's lists only grow: a disconnect is added to Disconnected and nothing is removed
            // from Connected, hence the counts 2 and then 3.
            Assert.True(host.UpdateUntil(() => host.Connected.Count == 2));
            Assert.Equal("Pad Two", host.Connected[1].productName);

            Devices.Send("unplug pad1");
            Assert.True(host.UpdateUntil(() => host.Disconnected.Count == 1));
            Assert.Equal(first, host.Disconnected[0]);

            Devices.Send("plug pad1 name=\"Pad One\" " + Devices.Gamepad);
            Assert.True(host.UpdateUntil(() => host.Connected.Count == 3));
            Assert.Equal("Pad One", host.Connected[2].productName);
            Assert.Equal(first, Host.IdOf(host.Connected[2]));
        }
    }

    [Fact]
    public void RumbleIsUploadedAndPlayedAndStopped() {
        // Pad Two is the Gamepad without ff=1, so it has no force feedback.
        Devices.Send("plug pad1 name=\"Pad One\" " + Devices.Gamepad, "plug pad2 name=\"Pad Two\" " + Devices.Gamepad.Replace(" ff=1", "").Replace("0x5678", "0x5679"));
        using (Host host = new Host()) {
            BridgedController pad = host.Connected.Single(c => c.productName == "Pad One");
            Assert.True(pad.hw_supportsVibration);
            Assert.False(host.Connected.Single(c => c.productName == "Pad Two").hw_supportsVibration);

            pad.sourceJoystick.SetVibration(1f, 0);
            Assert.True(host.UpdateUntil(() => Devices.Log().Contains("play pad1")));
            // The level 1f comes out as strong magnitude 65535, the 16-bit maximum, with weak 0 in
            // effect slot 0.
            Assert.Contains("rumble pad1 effect=0 strong=65535 weak=0", Devices.Log());

            pad.sourceJoystick.StopVibration();
            // Stopping shows in the log as an effect with both magnitudes at 0.
            Assert.True(host.UpdateUntil(() => Devices.Log().Contains("strong=0 weak=0")));
        }
    }

    /// <summary>The stand-in HID gamepad the host stand-in has a driver for (stubs/host/HIDDeviceDriver.cs).</summary>
    const string HidPad = "name=\"Stand-in HID Pad\" vendor=0x1209 product=0x57a1 bus=usb " +
        "keys=288,289,290,291,292,293,294,295,296,297,298,299,300,301,302,303 abs=0:0:255,1:0:255,3:0:255,4:0:255 hats=1 " +
        "hid=05010905a10185010930093109330934150026ff007508950481020509190129101500250175019510810205010939150025073500463b01651475049501814275049501810309430944094516008026ff7f4500650075109503810285020600ff09010902150026ff007508950291028503090375089502b102c0";

    [Fact]
    public void EnhancedSupportReadsAKnownDeviceOverHidrawUnlessItsTypeIsExcluded() {
        Devices.Send("plug pad " + HidPad);
        using (Host host = new Host(Host.Config(enhanced: true))) {
            BridgedController pad = host.Connected.Single();
            Assert.Equal(49, (int)pad.inputSource);
            Assert.Contains("feature pad 3", Devices.Log());
            var extension = Assert.IsType<Rewired.HID.Drivers.HIDDeviceDriver.StandInGamepadExtension>(pad.controllerExtension);
            // Sends one input report over hidraw; the checks that follow wait for button 0 before
            // reading the axis and the gyroscope values.
            Devices.Send("report pad 01ff80808001000864009cff0030");
            Assert.True(host.UpdateUntil(() => host.Read(pad).buttonValues[0]));
            Assert.InRange(host.Read(pad).axisValues[0], 0.99f, 1f);
            Assert.Equal(new[] { 100f, -100f, 12288f }, extension.GyroscopeValues);

            // Both starting and stopping vibration show in the device log as output reports sent
            // to the pad.
            Assert.Equal(2, pad.hw_localVibrationMotorCount);
            extension.SetVibration(0, 1f);
            Assert.True(host.UpdateUntil(() => Devices.Log().Contains("output pad 02ff00")));
            extension.StopVibration();
            Assert.True(host.UpdateUntil(() => Devices.Log().Contains("output pad 020000")));
        }

        Rewired.Data.ConfigVars config = Host.Config(enhanced: true);
        // Same device with Gamepad excluded from enhanced support: it falls back to the udev path
        // and to InputSource.Linux.
        config.enhancedDeviceSupportExcludedDeviceTypes.Add(EnhancedDeviceSupportDeviceType.Gamepad);
        using (Host host = new Host(config)) {
            Assert.IsType<Rewired.Platforms.Linux.Udev.UdevControllerExtension>(host.Connected.Single().controllerExtension);
            Assert.Equal(InputSource.Linux, host.Connected.Single().inputSource);
        }
    }
}
