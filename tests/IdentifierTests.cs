using Rewired;
using Rewired.Internal;
using Rewired.Interfaces;
using Rewired.InputManagers;
using UnityEngine;
using Xunit;

/// <summary>The element identifier tool the host runs in its own scene.</summary>
public class IdentifierTests {

    [Fact]
    public void ShowsTheWatchedDeviceAndSwitchesWithPlus() {
        Devices.Send("reset", "plug pad1 name=\"Pad One\" " + Devices.Gamepad, "plug pad2 name=\"Pad Two\" " + Devices.Gamepad.Replace("0x5678", "0x5679"));
        using (Host host = new Host()) {
            GUIText text = new GUIText();
            IElementIdentifierTool tool = Initializer.GetPlatformInitializer().CreateTool(null);
            tool.Initialize(text);
            tool.Start();
            tool.Update();
            Assert.Contains("2 connected devices:\nPad One\nPad Two\n", text.text);
            Assert.Contains("Current Device 0: \"Pad One\"", text.text);
            Assert.Contains("Axis Count = 4\nButton Count = 10\nHat Count = 1\n", text.text);

            // Plus is held down for one tool Update only and released before the check, so a
            // single press moves the watched device from 0 to 1.
            Keyboard.SetKeyDown(KeyCode.Plus, true);
            tool.Update();
            Keyboard.SetKeyDown(KeyCode.Plus, false);
            Assert.Contains("Current Device 1: \"Pad Two\"", text.text);
            tool.OnDestroy();
        }
    }

    [Fact]
    public void DoesNothingWhenThePrimaryManagerIsNotTheNativeOne() {
        Devices.Send("reset");
        using (Host host = new Host(Host.Config(sdl2: true))) {
            GUIText text = new GUIText();
            IElementIdentifierTool tool = Initializer.GetPlatformInitializer().CreateTool(null);
            tool.Initialize(text);
            // Console.Error is replaced by a StringWriter around Start alone and put back in
            // finally. This lets the test read the failure message without leaving the error
            // stream swapped for later tests.
            System.IO.TextWriter error = System.Console.Error;
            System.IO.StringWriter log = new System.IO.StringWriter();
            System.Console.SetError(log);
            try {
                tool.Start();
            } finally {
                System.Console.SetError(error);
            }
            Assert.Contains("Unable to initialize Raw Input", log.ToString());
            tool.Update();
            Assert.Equal("", text.text);
        }
    }
}
