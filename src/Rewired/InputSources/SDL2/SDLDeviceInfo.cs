using System;

namespace Rewired.InputSources.SDL2 {

    /// <summary>
    /// What SDL reports about a device when it is opened.
    /// </summary>
    internal class SDLDeviceInfo {
        public int deviceIndex;
        public int instanceId;
        public bool isGameController;
        public string name;
        public ushort vendorId;
        public Guid guid;
        public int axisCount;
        public int buttonCount;
        public int hatCount;
        public int ballCount;
        public string gameControllerName;
    }
}
