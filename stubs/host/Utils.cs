// Stand-in of the host input library (Rewired.Utils, Rewired.Utils.Classes.Data): the tools src/ calls.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Rewired.Data.Mapping;
using Rewired.Platforms;

namespace Rewired.Utils {

    public static class MathTools {
        public static float Abs(float value) { return value < 0f ? -value : value; }
        public static int Abs(int value) { return value < 0 ? -value : value; }
        public static int Sign(int value) { return value > 0 ? 1 : (value < 0 ? -1 : 0); }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }
        public static long Clamp(long value, long min, long max) { return value < min ? min : (value > max ? max : value); }
        public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
        public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
        public static bool Approximately(float a, float b) { return Abs(a - b) < Math.Max(1E-06f * Math.Max(Abs(a), Abs(b)), float.Epsilon * 8f); }

        /// <summary>Maps value from [oldMin, oldMax] linearly onto [newMin, newMax].</summary>
        public static float ValueInNewRange(float value, float oldMin, float oldMax, float newMin, float newMax) {
            if (oldMax == oldMin) return newMin;
            return (value - oldMin) / (oldMax - oldMin) * (newMax - newMin) + newMin;
        }
    }

    public static class MiscTools {
        public static Guid CreateGuidHashSHA1(string text) { return ToGuid(SHA1.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty))); }
        public static Guid CreateGuidHashSHA256(string text) { return ToGuid(SHA256.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty))); }

        private static Guid ToGuid(byte[] hash) {
            byte[] b = new byte[16];
            Array.Copy(hash, b, 16);
            return new Guid(b);
        }

        public static void Swap<T>(ref T a, ref T b) { T t = a; a = b; b = t; }
    }

    public static class ArrayTools {
        public static void Fill<T>(T[] array, T value) {
            if (array == null) return;
            for (int i = 0; i < array.Length; i++) array[i] = value;
        }
    }

    public static class InputTools {
        /// <summary>A hardware identifier string without white space.</summary>
        public static string FormatHardwareIdentifierString(string text) {
            if (text == null) return string.Empty;
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text) if (!char.IsWhiteSpace(c)) sb.Append(c);
            return sb.ToString();
        }

        /// <summary>
        /// Whether a hat direction of an unknown controller is read, and as which hat type. The
        /// stand-in forces no hat to four ways: every direction is read and the type is left.
        /// </summary>
        public static bool HandleForced4WayHatsOnUnknownControllers(int directionIndex, ref HatType hatType) {
            return true;
        }
    }

    public static class StringTools {
        /// <summary>A device string without control characters and outer white space.</summary>
        public static string SanitizeDeviceString(string text) {
            if (text == null) return null;
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text) if (!char.IsControl(c)) sb.Append(c);
            return sb.ToString().Trim();
        }
    }

    public static class SystemInfo {
        public static bool is64Bit { get { return IntPtr.Size == 8; } }
    }

    /// <summary>The Unity player's platform; a host (the tests) sets it.</summary>
    public static class UnityTools {
        public static Platform platform = Platform.LinuxPlayer;
        public static bool isEditor;
        public static EditorPlatform editorPlatform = EditorPlatform.None;

        /// <summary>The operating system the code runs on: the editor's in the editor, else the player's.</summary>
        public static Platform effectivePlatform {
            get {
                if (isEditor) {
                    switch (editorPlatform) {
                        case EditorPlatform.Windows: return Platform.Windows;
                        case EditorPlatform.OSX: return Platform.OSX;
                        case EditorPlatform.Linux: return Platform.Linux;
                        default: return Platform.Unknown;
                    }
                }
                return platform == Platform.LinuxPlayer ? Platform.Linux : platform;
            }
        }
    }
}

namespace Rewired.Utils.Classes.Data {

    public class ADictionary<TKey, TValue> : Dictionary<TKey, TValue> { }

    /// <summary>A block of native memory, zero-filled when allocated.</summary>
    public class NativeBuffer : IDisposable {
        private IntPtr pointer;
        private int length;

        public NativeBuffer(int length) {
            Allocate(length);
        }

        ~NativeBuffer() { Free(); }

        public int Length { get { return length; } }
        public IntPtr Pointer { get { return pointer; } }

        public byte this[int index] {
            get { Check(index, 1); return Marshal.ReadByte(pointer, index); }
            set { Check(index, 1); Marshal.WriteByte(pointer, index, value); }
        }

        public static explicit operator IntPtr(NativeBuffer buffer) {
            return buffer == null ? IntPtr.Zero : buffer.pointer;
        }

        /// <summary>Reallocates to newLength bytes, keeping the old bytes if asked; new bytes are zero.</summary>
        public bool Resize(int newLength, bool keepContents) {
            if (newLength < 0) return false;
            IntPtr old = pointer;
            int oldLength = length;
            pointer = IntPtr.Zero;
            Allocate(newLength);
            if (keepContents && old != IntPtr.Zero) {
                unsafe { Buffer.MemoryCopy((void*)old, (void*)pointer, newLength, Math.Min(oldLength, newLength)); }
            }
            if (old != IntPtr.Zero) Marshal.FreeHGlobal(old);
            return true;
        }

        public void Write(ushort value, int offset) { Check(offset, 2); Marshal.WriteInt16(pointer, offset, unchecked((short)value)); }
        public void Write(short value, int offset) { Check(offset, 2); Marshal.WriteInt16(pointer, offset, value); }
        public short ReadShort(int offset) { Check(offset, 2); return Marshal.ReadInt16(pointer, offset); }

        /// <summary>Copies count bytes from source (sourceLength bytes long) at sourceOffset to this buffer at offset.</summary>
        public void Write(IntPtr source, int sourceLength, int count, int sourceOffset, int offset) {
            if (source == IntPtr.Zero) throw new ArgumentNullException("source");
            if (count < 0 || sourceOffset < 0 || sourceOffset + count > sourceLength) throw new ArgumentOutOfRangeException("count");
            Check(offset, count);
            unsafe { Buffer.MemoryCopy((byte*)source + sourceOffset, (byte*)pointer + offset, length - offset, count); }
        }

        public void Dispose() {
            Free();
            GC.SuppressFinalize(this);
        }

        private void Allocate(int newLength) {
            pointer = Marshal.AllocHGlobal(Math.Max(newLength, 1));
            length = newLength;
            unsafe { new Span<byte>((void*)pointer, Math.Max(newLength, 1)).Clear(); }
        }

        private void Free() {
            if (pointer != IntPtr.Zero) {
                Marshal.FreeHGlobal(pointer);
                pointer = IntPtr.Zero;
                length = 0;
            }
        }

        private void Check(int offset, int count) {
            if (pointer == IntPtr.Zero) throw new ObjectDisposedException("NativeBuffer");
            if (offset < 0 || count < 0 || offset + count > length) throw new ArgumentOutOfRangeException("offset");
        }
    }
}
