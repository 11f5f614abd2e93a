/*
 * Drives the SDL2 back end end to end: plugs a plain joystick and a game controller, checks both
 * are listed, reads an axis and a button, turns rumble on and off, and sees an unplug reported,
 * sending events through Devices.Send and reading results from the host and the device log.
 */
using System.Linq;
using Rewired;
using Xunit;

/// <summary>The SDL2 back end over the real SDL2 library, with SDL's virtual joysticks as the devices.</summary>
public class SdlTests {

    static readonly SdlStandInDevices sdlDevices = new SdlStandInDevices();

    [Fact]
    public void ListsReadsFollowsAndRumblesSdlDevices() {
        Devices.Send("reset",
            "plug js name=\"Stand-in Stick\" vendor=0x1234 product=0x0001 keys=288,289,290 abs=0:-32768:32767,1:-32768:32767 hats=1 ff=1",
            "plug gc name=\"Stand-in Controller\" vendor=0x1234 product=0x0002 sdl=gamecontroller keys=304,305,306,307 abs=0:-32768:32767,1:-32768:32767 ff=1");
        // Pumps once before the host is built so both plugged devices are present when it first
        // lists them.
        sdlDevices.Pump();
        using (Host host = new Host(Host.Config(sdl2: true))) {
            // Each host update pumps first, so events sent later reach the host.
            host.BeforeUpdate = sdlDevices.Pump;
            // Sorted so the check ignores listing order.
            Assert.Equal(new[] { "Stand-in Controller", "Stand-in Stick" }, host.Connected.Select(c => c.productName).OrderBy(n => n));
            BridgedController stick = host.Connected.Single(c => c.productName == "Stand-in Stick");
            BridgedController controller = host.Connected.Single(c => c.productName == "Stand-in Controller");

            Devices.Send("abs js 1 16384", "key gc 304 1");
            // Input lands only after some updates, so this polls until both values show.
            Assert.True(host.UpdateUntil(() => host.Read(controller).buttonValues[0] && host.Read(stick).axisValues[1] > 0.4f));
            // 16384 on an axis spanning -32768 to 32767 is about half deflection, so the read
            // value must sit near 0.5.
            Assert.InRange(host.Read(stick).axisValues[1], 0.49f, 0.51f);
            Assert.True(host.Read(controller).hasReceivedInput);

            stick.sourceJoystick.SetVibration(1f, 0);
            Assert.True(host.UpdateUntil(() => Devices.Log().Contains("rumble js low=65535 high=0")));
            stick.sourceJoystick.StopVibration();
            // EndsWith checks that the last logged rumble is the stop, not the earlier
            // full-strength one.
            Assert.True(host.UpdateUntil(() => Devices.Log().TrimEnd().EndsWith("rumble js low=0 high=0")));

            Devices.Send("unplug gc");
            Assert.True(host.UpdateUntil(() => host.Disconnected.Count == 1));
            Assert.Equal(Host.IdOf(controller), host.Disconnected[0]);
        }
    }
}
