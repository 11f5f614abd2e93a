/*
 * Checks which input manager startup builds: the native joystick manager by default, the SDL2
 * manager when the config asks for SDL2, and none from the platform initializer once the platform
 * is set to Windows.
 */
using Rewired;
using Rewired.Data;
using Rewired.InputManagers;
using Rewired.Platforms;
using Rewired.Utils;
using Xunit;

public class StartTests {

    [Fact]
    public void BuildsTheNativeManagerOnTheLinuxPlayerAndNothingElsewhere() {
        Devices.Send("reset");
        object manager = Host.Start(Host.Config());
        Assert.IsType<JoystickInputManager>(manager);
        ((PlatformInputManager)manager).OnDestroy();

        // With Windows as the platform, the initializer is expected to build nothing.
        UnityTools.platform = Platform.Windows;
        Assert.Null(Initializer.GetPlatformInitializer().Initialize(Host.Config()));
    }

    [Fact]
    public void BuildsTheSdl2ManagerForTheSdl2Source() {
        Devices.Send("reset");
        object manager = Host.Start(Host.Config(sdl2: true));
        Assert.IsType<Sdl2PlatformInputManager>(manager);
        ((PlatformInputManager)manager).OnDestroy();
    }
}
