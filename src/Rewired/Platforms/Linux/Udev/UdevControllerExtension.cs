/*
 * Exposes Linux udev and HID details of one device through a Rewired controller extension. The
 * internal constructor wraps an IDeviceSource in a SourceWrapper and hands it to the base class;
 * SourceUpdated later stores that wrapper and sets hasData. Every public property goes through
 * IsDataAvailable and falls back to an empty string, zero or false when there is no data, the
 * extension is disabled, or ReInput's id has changed. Clone builds a copy through the base copy
 * constructor.
 */
using Rewired.ControllerExtensions;
using Rewired.Interfaces;

namespace Rewired.Platforms.Linux.Udev
{
	/// <summary>
	/// Access to Udev HID device-specific terms for Linux.
	/// </summary>
	[Rewired.CustomClassObfuscation(renamePubIntMembers = false, renamePrivateMembers = true)]
	public sealed class UdevControllerExtension : Rewired.Controller.Extension, IHIDControllerExtension
    {
        private SourceWrapper source;
        private bool hasData;

        private Joystick joystick { get { return GetController<Joystick>(); } }

		/// <summary>
		/// Internal constructor.
		/// </summary>
		internal UdevControllerExtension(global::IDeviceSource device)
			: base(new SourceWrapper(device)) {
        }

		private UdevControllerExtension(UdevControllerExtension source) : base(source) { }

        /// <summary>
        /// An id mismatch triggers CheckInitialized and reports no data even when hasData is true.
        /// </summary>
        private bool IsDataAvailable() {
            if (ReInput._id != _reInputId) {
                ReInput.CheckInitialized(_reInputId);
                return false;
            }
            return hasData && enabled && source.Source != null;
        }

        public string systemPath { get { return IsDataAvailable() ? source.Source.Info.SysPath : string.Empty; } }
        public string systemName { get { return IsDataAvailable() ? source.Source.Info.SysName : string.Empty; } }
        public string systemNumber { get { return IsDataAvailable() ? source.Source.Info.SysNum : string.Empty; } }
        public string deviceNodePath { get { return IsDataAvailable() ? source.Source.Info.DevNode : string.Empty; } }
        public string deviceType { get { return IsDataAvailable() ? source.Source.Info.DevType : string.Empty; } }
        public string address { get { return IsDataAvailable() ? source.Source.Info.BluetoothAddress : string.Empty; } }
        public string version { get { return IsDataAvailable() ? source.Source.Info.Version : string.Empty; } }
        public string busType { get { return IsDataAvailable() ? source.Source.Info.BusType : string.Empty; } }
        public string serialNumber { get { return IsDataAvailable() ? source.Source.Info.SerialNumber : string.Empty; } }
        public string productName { get { return IsDataAvailable() ? source.Source.ProductName : string.Empty; } }
        public string manufacturer { get { return IsDataAvailable() ? source.Source.Manufacturer : string.Empty; } }
        /// <summary>
        /// The int to ushort cast keeps the low 16 bits: 0x1054C becomes 0x054C and -1 becomes
        /// 65535.
        /// </summary>
        public ushort vendorId { get { return IsDataAvailable() ? (ushort)source.Source.VendorId : (ushort)0; } }
        public ushort productId { get { return IsDataAvailable() ? (ushort)source.Source.ProductId : (ushort)0; } }
        public bool isBluetoothDevice { get { return IsDataAvailable() && source.Source.IsBluetooth; } }
        /// <summary>
        /// Connection is nullable; missing data and a null Connection both give 0.
        /// </summary>
        public ushort usagePage { get { return !IsDataAvailable() || !source.Source.Info.Connection.HasValue ? (ushort)0 : source.Source.Info.Connection.Value.UsagePage; } }
        public ushort usage { get { return !IsDataAvailable() || !source.Source.Info.Connection.HasValue ? (ushort)0 : source.Source.Info.Connection.Value.Usage; } }

        internal override void UpdateData(UpdateLoopType updateLoop) {
            if (hasData && enabled) { }
        }

		/// <summary>
		/// The as cast yields null for any other source type, which clears hasData so every
		/// property returns its default.
		/// </summary>
		internal override void SourceUpdated(IControllerExtensionSource source) {
			this.source = source as UdevControllerExtension.SourceWrapper;
			this.hasData = (this.source != null);
		}

		internal override Rewired.Controller.Extension Clone() {
			return new UdevControllerExtension(this);
		}

        /// <summary>
        /// Adapts an IDeviceSource to IControllerExtensionSource; being private, only this class
        /// creates it, so SourceUpdated accepts only wrappers made here.
        /// </summary>
        private class SourceWrapper : IControllerExtensionSource
        {
            private global::IDeviceSource device;

            public global::IDeviceSource Source { get { return device; } }

            public SourceWrapper(global::IDeviceSource device) {
                this.device = device;
            }
        }
	}
}
