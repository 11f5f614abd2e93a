/*
 * Computes native field offsets and struct sizes by passing fixed numeric arguments to NativeApi
 * methods, and declares plain structs for the native layouts those values describe.
 */
using System;
using System.Runtime.InteropServices;

internal static class NativeStructLayouts
{
	public static long GetNativeOffset(int fieldIndex)
	{
		return NativeApi.jpmlCABxjvQnniOTXNRJCdjdUqR(2u, 69, 24, fieldIndex);
	}

	public static long GetNativeOffsetAt(int slot, int fieldIndex)
	{
		// Slots follow field-offset index 32: slot 3 passes 35.
		return NativeApi.jpmlCABxjvQnniOTXNRJCdjdUqR(2u, 69, 32 + slot, fieldIndex);
	}

	public static long GetNativeStructSize(int slot)
	{
		// Passes the marshalled size of NativeDescriptor, six ints, so 24 bytes.
		return NativeApi.JbXhCbTliLsyhNeBaNxVscHQVJL(69, 64 + slot, Marshal.SizeOf(typeof(NativeDescriptor)));
	}

	public static long GetNativeHeaderSize()
	{
		// The expected header size depends on the process bitness: 44 bytes on 32-bit, 48 on
		// 64-bit.
		return NativeApi.jpmlCABxjvQnniOTXNRJCdjdUqR(1u, 69, 128, NativeHeader.PlatformHeaderSize);
	}

	public static long GetFixedFieldSize()
	{
		return NativeApi.JbXhCbTliLsyhNeBaNxVscHQVJL(69, 132, 4);
	}

	public struct NativeHeader
	{
		public ushort Flags;

		public short Offset;

		public ushort Length;

		public NativeSize Identity;

		public NativeVersion Version;

		public static int PlatformHeaderSize => (!Rewired.Utils.SystemInfo.is64Bit) ? 44 : 48;
	}

	public struct NativeVersion
	{
		public ushort Major;

		public ushort Minor;
	}

	public struct NativeDescriptor
	{
		public int Size;

		public int Flags;

		public int Reserved;

		public int Alignment;

		public int Capacity;

		public int Timeout;
	}

	public struct NativeRecord
	{
		public BufferConfig.NativeHandle Owner;

		public ushort Flags;

		public ushort Index;

		public int Size;
	}

	public struct NativeSize
	{
		public ushort Width;

		public ushort Height;
	}
}
