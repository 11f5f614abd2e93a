/*
 * Builds hidapi-style device information for a hidraw node from udev and from the node's HID
 * report descriptor. GetDeviceInfo walks from the hidraw udev device up to its hid ancestor for
 * the bus, vendor and product ids, name and serial. For USB devices it climbs further, to the
 * usb_device and usb_interface, for manufacturer, product, version and interface number. It then
 * opens the node, reads the report descriptor through the two ioctls in GetReportDescriptor, and
 * lets Parse pick out the usage of the first collection. ParseDescriptor runs the same parser to
 * get the input, output and feature report lengths.
 */
using System;

// hidraw device information (hidapi style) from udev and the HID report descriptor.
internal static class HidApiNative {
    private const uint BusUsb = 0x03;
    private const uint BusBluetooth = 0x05;

    /// <summary>
    /// Bus kinds in hidapi's numbering; GetDeviceInfo maps the kernel bus number onto them.
    /// </summary>
    public enum HidBusType {
        HID_API_BUS_UNKNOWN = 0,
        HID_API_BUS_USB = 1,
        HID_API_BUS_BLUETOOTH = 2
    }

    public class HidDeviceInfo {
        public string Path;
        public ushort VendorId;
        public ushort ProductId;
        public ushort Version;
        public ushort UsagePage;
        public ushort Usage;
        public string ProductName;
        public string Manufacturer;
        public string SerialNumber;
        public int InterfaceNumber;
        public HidBusType Bus;
    }

    // Input, output and feature report lengths in bytes (with the report id byte when ids are used)
    public struct DescriptorInfo {
        public uint InputReportLength;
        public uint OutputReportLength;
        public uint FeatureReportLength;
    }

    // device: a udev device of subsystem hidraw
    public static unsafe HidDeviceInfo GetDeviceInfo(IntPtr device) {
        var hid = LibudevLoader.FindAncestor(device, "hid", null);
        // Without a hid ancestor the node cannot be described, and null is returned.
        if (hid == IntPtr.Zero) return null;
        // HID_ID holds three hexadecimal fields separated by colons: "0003:00001234:00005678"
        // gives bus 3, vendor 0x1234 and product 0x5678, with vendor and product cut to 16 bits.
        var ids = NativeStringReader.ReadString(LibudevLoader.GetPropertyValue(hid, "HID_ID")).Split(':'); // bus:vendor:product
        // Any other field count means the property is missing or not in this form, and null is
        // returned.
        if (ids.Length != 3) return null;
        var bus = Convert.ToUInt32(ids[0], 16);
        var info = new HidDeviceInfo {
            Path = NativeStringReader.ReadString(LibudevLoader.GetDevnode(device)),
            VendorId = (ushort)Convert.ToUInt32(ids[1], 16),
            ProductId = (ushort)Convert.ToUInt32(ids[2], 16),
            ProductName = NativeStringReader.ReadString(LibudevLoader.GetPropertyValue(hid, "HID_NAME")),
            SerialNumber = NativeStringReader.ReadString(LibudevLoader.GetPropertyValue(hid, "HID_UNIQ")),
            Manufacturer = string.Empty,
            InterfaceNumber = -1,
            Bus = bus == BusUsb ? HidBusType.HID_API_BUS_USB : (bus == BusBluetooth ? HidBusType.HID_API_BUS_BLUETOOTH : HidBusType.HID_API_BUS_UNKNOWN)
        };
        // Only USB devices are searched for a usb_device ancestor. For other buses, Manufacturer
        // stays empty, Version stays 0 and InterfaceNumber stays -1.
        var usbDevice = bus == BusUsb ? LibudevLoader.FindAncestor(device, "usb", "usb_device") : IntPtr.Zero;
        if (usbDevice != IntPtr.Zero) {
            info.Manufacturer = NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(usbDevice, "manufacturer"));
            // The USB product string replaces the name taken from HID_NAME.
            info.ProductName = NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(usbDevice, "product"));
            info.Version = ParseHex(NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(usbDevice, "bcdDevice")), 0);
            var usbInterface = LibudevLoader.FindAncestor(device, "usb", "usb_interface");
            if (usbInterface != IntPtr.Zero) info.InterfaceNumber = ParseHex(NativeStringReader.ReadString(LibudevLoader.GetSysattrValue(usbInterface, "bInterfaceNumber")), -1);
        }
        // usage page and usage of the first collection, from the report descriptor
        var file = new DeviceFile();
        // The node is opened only long enough to fetch the descriptor; if opening fails, UsagePage
        // and Usage stay 0.
        if (file.Open(info.Path, DeviceFile.AccessMode.Read, DeviceFile.BlockingMode.Blocking)) {
            HidrawIoctl.ReportDescriptor descriptor;
            DescriptorInfo lengths;
            // Only the usage results of Parse are kept here; the report lengths are discarded.
            if (GetReportDescriptor(file.Handle, out descriptor) >= 0) Parse(&descriptor.Payload.Value, descriptor.Size, out lengths, out info.UsagePage, out info.Usage);
            file.Close();
        }
        return info;
    }

    private static ushort ParseHex(string text, int fallback) {
        // Text is parsed as base 16, so "0110" gives 272; empty or null text gives the fallback.
        return (ushort)(string.IsNullOrEmpty(text) ? fallback : Convert.ToInt32(text, 16));
    }

    // HIDIOCGRDESCSIZE, then HIDIOCGRDESC
    public static unsafe int GetReportDescriptor(int fd, out HidrawIoctl.ReportDescriptor descriptor) {
        // The first ioctl fills Size, and the second copies that many descriptor bytes into the
        // same struct.
        descriptor = HidrawIoctl.ReportDescriptor.Empty();
        // fixed pins the out struct so native code can write into it.
        fixed (HidrawIoctl.ReportDescriptor* slot = &descriptor) {
            int result = LibcIoctl.IoctlPointer(fd, HidrawIoctl.ReportDescriptorSizeRequest, &slot->Size);
            // A negative result from the size request is passed back, and the descriptor request
            // is not made.
            if (result < 0) return result;
            return LibcIoctl.IoctlPointer(fd, HidrawIoctl.ReportDescriptorRequest, slot);
        }
    }

    public static unsafe int ParseDescriptor(byte* data, uint size, out DescriptorInfo info) {
        ushort usagePage, usage;
        return Parse(data, size, out info, out usagePage, out usage);
    }

    // Walks the short items of a HID report descriptor: sums Report Size * Report Count per report id
    // for each Input, Output and Feature main item, and keeps the usage of the first collection.
    private static unsafe int Parse(byte* data, uint size, out DescriptorInfo info, out ushort firstUsagePage, out ushort firstUsage) {
        info = default(DescriptorInfo);
        firstUsagePage = firstUsage = 0;
        // Bit totals are indexed by main item kind (0 input, 1 output, 2 feature) and by report
        // id; reportId is masked to one byte, so it stays within 0–255.
        var bits = new int[3, 256];
        var stack = new System.Collections.Generic.Stack<int[]>();
        int usagePage = 0, reportSize = 0, reportCount = 0, reportId = 0;
        // -1 means no Usage item since the last main item. Otherwise the page sits in the high 16
        // bits and the usage id in the low 16 bits.
        long usage = -1;
        bool usesIds = false, collectionSeen = false;
        uint i = 0;
        while (i < size) {
            int prefix = data[i];
            if (prefix == 0xFE) { // long item: prefix, data size, tag, data
                // A long item is skipped whole: three header bytes plus the count in its data-size
                // byte, which must be in bounds.
                if (i + 1 >= size) return -1;
                i += 3u + data[i + 1];
                continue;
            }
            // The low two bits give the data size, with 3 meaning 4 bytes. For example, prefix
            // 0x75 has one data byte and tag 0x74, Report Size.
            int length = (prefix & 3) == 3 ? 4 : prefix & 3;
            // A truncated item makes the whole parse fail with -1.
            if (i + 1 + length > size) return -1;
            uint value = 0;
            // Item data is little-endian: bytes 0x34 0x12 give 0x1234.
            for (int b = 0; b < length; b++) value |= (uint)data[i + 1 + b] << (8 * b);
            i += 1u + (uint)length;
            int tag = prefix & 0xFC;
            switch (tag) {
                case 0x04: usagePage = (int)value; break; // Usage Page
                case 0x74: reportSize = (int)value; break; // Report Size
                // Any Report ID item makes every computed length include a leading id byte.
                case 0x84: reportId = (int)(value & 0xFF); usesIds = true; break; // Report ID
                case 0x94: reportCount = (int)value; break; // Report Count
                // Only the global items this parser tracks are saved. Pop restores them, and an
                // unmatched Pop fails the parse.
                case 0xA4: stack.Push(new[] {usagePage, reportSize, reportCount, reportId}); break; // Push
                case 0xB4: // Pop
                    if (stack.Count == 0) return -1;
                    var g = stack.Pop();
                    usagePage = g[0]; reportSize = g[1]; reportCount = g[2]; reportId = g[3];
                    break;
                case 0x08: // Usage (4 bytes: page in the high half)
                    // Only the first Usage before a main item is kept. A 4-byte usage carries its
                    // own page, while shorter ones take the current Usage Page: page 1 with usage
                    // 5 gives 0x00010005.
                    if (usage < 0) usage = length == 4 ? value : ((long)usagePage << 16) | (value & 0xFFFF);
                    break;
                // Each main item adds Report Size × Report Count bits to the current report id;
                // size 8 with count 6 adds 48 bits.
                case 0x80: bits[0, reportId] += reportSize * reportCount; break; // Input
                case 0x90: bits[1, reportId] += reportSize * reportCount; break; // Output
                case 0xB0: bits[2, reportId] += reportSize * reportCount; break; // Feature
                case 0xA0: // Collection
                    // The usage of the first collection that has a Usage before it is the one
                    // returned.
                    if (!collectionSeen && usage >= 0) {
                        collectionSeen = true;
                        firstUsagePage = (ushort)(usage >> 16);
                        firstUsage = (ushort)usage;
                    }
                    break;
            }
            // Main items have bits 2–3 clear, so after any of them the pending usage is dropped.
            if ((prefix & 0x0C) == 0) usage = -1; // a main item ends the local items
        }
        var lengths = new uint[3];
        for (int t = 0; t < 3; t++) {
            for (int id = 0; id < 256; id++) {
                if (bits[t, id] == 0) continue;
                // Each kind's length is its largest report in bytes, rounded up, plus one id byte
                // when ids are used; 48 bits in report 1 with ids gives 7.
                lengths[t] = Math.Max(lengths[t], (uint)((bits[t, id] + 7) / 8 + (usesIds ? 1 : 0)));
            }
        }
        info.InputReportLength = lengths[0];
        info.OutputReportLength = lengths[1];
        info.FeatureReportLength = lengths[2];
        return 0;
    }
}
