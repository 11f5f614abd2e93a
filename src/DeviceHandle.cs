/*
 * Wraps one Linux input-event device as a joystick. Initialize allocates native buffers, then
 * ReadCapabilities queries the device's key, absolute and relative capability bitmaps through
 * ioctl calls and builds button, axis and hat objects in a fixed order that sets their indices.
 * Code-keyed lookup dictionaries are built only when the device is supported and has inputs. Each
 * frame, Update tags buttons with the loop, polls events and, if a rumble level was set since the
 * last frame, uploads and plays the effect once; UpdateFinished then resets per-frame button
 * state.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Data;
using Rewired.HID;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;

internal partial class DeviceHandle : DeviceMatcher, IDisposable, HidJoystick, JoystickBase
{
	private int instanceId;

	private bool isSupported;

	private int buttonCount;

	private int axisCount;

	private int hatCount;

	private int keyInputCount;

	private HidAxis[] axes;

	private ButtonInput[] buttons;

	private AxisAngleSource[] hats;

	private EmptyKeyInput emptyKeyInput;

	private Dictionary<int, HidAxis> axesByCode;

	private Dictionary<int, ButtonInput> buttonsByCode;

	private Dictionary<int, AxisAngleSource> hatsByCode;

	private bool hasPressedInput;

	/// <summary>
	/// Reused for every absolute-axis query: each read overwrites its contents, so values must be
	/// taken before the next read.
	/// </summary>
	private NativeRecordHandle recordHandle;

	/// <summary>
	/// Key-state bitmap of 768 bytes, one bit per key code, refilled by ReadKeyState and decoded by
	/// GetKeyState.
	/// </summary>
	private NativeBuffer keyStateBuffer;

	private NativeStructLayouts.NativeRecord[] records;

	private int recordsSize;

	private int recordSize;

	private NativeBuffer eventBuffer;

	/// <summary>
	/// Holds the pending levels of both rumble motors; created only when the device reports
	/// vibration.
	/// </summary>
	private InputReportBuffer reportBuffer;

	private static int nextInstanceId;

	private bool disposed;

	/// <summary>
	/// True only when capability reading succeeded and at least one button, axis or hat was found;
	/// Initialize stops before building lookups when this is false.
	/// </summary>
	public bool CanVibrate
	{
		get
		{
			if (!isSupported)
			{
				return false;
			}
			if (HasInputs)
			{
				return true;
			}
			return false;
		}
	}

	public int ButtonCount => buttonCount;

	public int AxisCount => axisCount;

	public int HatCount => hatCount;

	public override DeviceKind Kind => DeviceKind.Hid;

	/// <summary>
	/// Post-increments, so the first handle gets 0, the next 1, and so on.
	/// </summary>
	private static int NextInstanceId => nextInstanceId++;

	public DeviceHandle(DeviceInfo deviceInfo)
		: base(deviceInfo)
	{
		instanceId = NextInstanceId;
	}

	protected override void Initialize()
	{
		// These buffers must exist before ReadCapabilities, which fills keyStateBuffer and reads
		// axis info into recordHandle.
		recordHandle = new NativeRecordHandle();
		keyStateBuffer = new NativeBuffer(768);
		records = new NativeStructLayouts.NativeRecord[32];
		// Total bytes for the 32-record array, which is the record size times 32.
		recordsSize = records.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeStructLayouts.NativeRecord));
		recordSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeStructLayouts.NativeRecord));
		ReadCapabilities();
		if (!CanVibrate)
		{
			return;
		}
		if (buttonCount > 0)
		{
			buttonsByCode = new Dictionary<int, ButtonInput>();
			int i = 0;
			while (i < buttonCount)
			{
				buttonsByCode.Add(buttons[i].KeyCode, buttons[i]);
				i++;
			}
		}
		if (axisCount > 0)
		{
			axesByCode = new Dictionary<int, HidAxis>();
			int i = 0;
			while (i < axisCount)
			{
				axesByCode.Add(axes[i].KeyCode, axes[i]);
				i++;
			}
		}
		if (hatCount > 0)
		{
			hatsByCode = new Dictionary<int, AxisAngleSource>();
			int i = 0;
			while (i < hatCount)
			{
				hatsByCode.Add(hats[i].KeyCode, hats[i]);
				i++;
			}
		}
		// eventBuffer is sized for exactly one record, the single event PlayEffect writes.
		if (HasVibration)
		{
			reportBuffer = new InputReportBuffer();
			eventBuffer = new NativeBuffer(System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeStructLayouts.NativeRecord)));
		}
	}

	public override void Update(UpdateLoopType updateLoop)
	{
		int i = 0;
		while (i < buttonCount)
		{
			buttons[i].SetUpdateLoop2(updateLoop);
			i++;
		}
		// Rumble is sent after polling and at most once per update, however many SetVibration or
		// SetRumble calls came before; the flag is cleared even when SendVibration skips because
		// the device is not engaged.
		PollEvents();
		if (isActive)
		{
			SendVibration();
			isActive = false;
		}
	}

	public override void UpdateFinished()
	{
		int i = 0;
		while (i < buttonCount)
		{
			buttons[i].ResetFrame();
			i++;
		}
	}

	/// <summary>
	/// Indexes outside 0 to VibrationMotorCount-1 are ignored, and only motors 0 and 1 map to a
	/// level; other valid indexes still set the send flag.
	/// </summary>
	public override void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors)
	{
		if (motorIndex < 0 || motorIndex >= VibrationMotorCount)
		{
			return;
		}
		if (!HasVibration)
		{
			return;
		}
		if (stopOtherMotors)
		{
			reportBuffer.SecondaryCode = 0;
			reportBuffer.PrimaryCode = 0;
		}
		// The level is clamped to 0..1 and scaled to the full ushort range, so 0.5 becomes 32767.5
		// and truncates to 32767, and 2.0 becomes 65535.
		ushort vibrationMotorSpeed = (ushort)(MathTools.Clamp01(motorLevel) * 65535f);
		switch (motorIndex)
		{
		case 0:
			reportBuffer.PrimaryCode = vibrationMotorSpeed;
			break;
		case 1:
			reportBuffer.SecondaryCode = vibrationMotorSpeed;
			break;
		}
		isActive = true;
	}

	public void SetRumble(float secondaryLevel, float primaryLevel)
	{
		if (!HasVibration)
		{
			return;
		}
		// Unlike SetVibration, both motors are always overwritten, so StopVibration passes zero
		// for both.
		reportBuffer.PrimaryCode = (ushort)(MathTools.Clamp01(primaryLevel) * 65535f);
		reportBuffer.SecondaryCode = (ushort)(MathTools.Clamp01(secondaryLevel) * 65535f);
		isActive = true;
	}

	public override void StopVibration()
	{
		SetRumble(0f, 0f);
	}

	private void SendVibration()
	{
		if (!IsEngaged)
		{
			return;
		}
		// The effect is uploaded before the play request so the play event refers to the current
		// levels.
		UploadEffect(reportBuffer);
		PlayEffect(reportBuffer);
	}

	private void UploadEffect(HeaderBuffer buffer)
	{
		if (buffer != null)
		{
			NativeApi.IoCtl(Handle, (ulong)NativeStructLayouts.GetNativeHeaderSize(), buffer);
		}
	}

	private void PlayEffect(HeaderBuffer buffer)
	{
		// Three values are written back to back from the configured data offset: a 2-byte code, a
		// 2-byte value taken from the buffer, and then 1; the whole buffer is then written to the
		// device handle.
		int num = BufferConfig.NativeHandle.DataOffset;
		eventBuffer.Write((ushort)21, num);
		num += 2;
		eventBuffer.Write((ushort)buffer.Value, num);
		num += 2;
		eventBuffer.Write(1, num);
		int num2 = NativeFileWriter.Write(Handle, eventBuffer, eventBuffer.Length);
	}

	public int InstanceId => instanceId;

	public bool HasInputs
	{
		get
		{
			if (buttonCount > 0)
			{
				return true;
			}
			if (axisCount > 0)
			{
				return true;
			}
			if (hatCount > 0)
			{
				return true;
			}
			return false;
		}
	}

	public InputSource SourceKind => InputSource.HID;

	/// <summary>
	/// Latched: once any axis, button or hat is seen down, later reads return true without
	/// scanning. Axes are checked before buttons and hats.
	/// </summary>
	public bool HasPressedButton
	{
		get
		{
			if (hasPressedInput)
			{
				return true;
			}
			for (int i = 0; i < axisCount; i++)
			{
				if (axes[i].IsDown)
				{
					hasPressedInput = true;
					return true;
				}
			}
			for (int i = 0; i < buttonCount; i++)
			{
				if (buttons[i].IsDown)
				{
					hasPressedInput = true;
					return true;
				}
			}
			for (int i = 0; i < hatCount; i++)
			{
				if (hats[i].IsDown)
				{
					hasPressedInput = true;
					return true;
				}
			}
			return false;
		}
	}

	public float GetAxisValue(int index)
	{
		// Out-of-range axis indexes read as 0, the same as a centred axis.
		if (!(index >= 0) || index >= axisCount)
		{
			return 0f;
		}
		return axes[index].NormalizedValue;
	}

	public int GetAxisRawValue(int index)
	{
		if (index < 0 || index >= axisCount)
		{
			return 0;
		}
		return axes[index].Value;
	}

	public bool GetButtonValue(int index)
	{
		if (index < 0 || index >= buttonCount)
		{
			return false;
		}
		return buttons[index].IsPressed;
	}

	public int GetHatValue(int index)
	{
		// Out-of-range hat indexes return -1, outside the range of valid angles.
		if (!(index >= 0) || index >= hatCount)
		{
			return -1;
		}
		return hats[index].AngleCentidegrees;
	}

	private void ReadCapabilities()
	{
		// Sizes the three capability bitmaps in native longs, enough for key codes up to 767,
		// absolute codes up to 63 and relative codes up to 15.
		int keyLongCount = HidDescriptorUtil.GetLongCount(767);
		int absLongCount = HidDescriptorUtil.GetLongCount(63);
		int relLongCount = HidDescriptorUtil.GetLongCount(15);
		int keyBitsSize = keyLongCount * HidDescriptorUtil.LongSize;
		int absBitsSize = absLongCount * HidDescriptorUtil.LongSize;
		int relBitsSize = relLongCount * HidDescriptorUtil.LongSize;
		IntPtr keyBits = System.Runtime.InteropServices.Marshal.AllocHGlobal(keyBitsSize);
		IntPtr absBits = System.Runtime.InteropServices.Marshal.AllocHGlobal(absBitsSize);
		IntPtr relBits = System.Runtime.InteropServices.Marshal.AllocHGlobal(relBitsSize);
		List<HidAxis> list = new List<HidAxis>();
		List<ButtonInput> list2 = new List<ButtonInput>();
		List<AxisAngleSource> list3 = new List<AxisAngleSource>();
		ReadKeyState(keyStateBuffer);
		// The unmanaged bitmaps are freed in finally even if an ioctl throws; if any query fails,
		// the lists stay empty, all counts end as zero and isSupported stays false.
		try
		{
			if (NativeApi.IoCtl(Handle, (ulong)NativeStructLayouts.GetNativeOffsetAt(1, keyBitsSize), keyBits) >= 0 && NativeApi.IoCtl(Handle, (ulong)NativeStructLayouts.GetNativeOffsetAt(3, absBitsSize), absBits) >= 0 && NativeApi.IoCtl(Handle, (ulong)NativeStructLayouts.GetNativeOffsetAt(2, relBitsSize), relBits) >= 0)
			{
				// Buttons are added in three passes, codes 288 to 767, then 256 to 287, then 0 to
				// 255, so list order sets button indexes. For example, codes 288, 300 and 256
				// become indexes 0, 1 and 2.
				for (int code = 288; code <= 767; code++)
				{
					if (HidDescriptorUtil.TestBit(code, keyBits))
					{
						list2.Add(new ButtonInput(code, GetKeyState(code, keyStateBuffer)));
					}
				}
				for (int code = 256; code < 288; code++)
				{
					if (HidDescriptorUtil.TestBit(code, keyBits))
					{
						list2.Add(new ButtonInput(code, GetKeyState(code, keyStateBuffer)));
					}
				}
				for (int code = 0; code < 256; code++)
				{
					if (HidDescriptorUtil.TestBit(code, keyBits))
					{
						list2.Add(new ButtonInput(code, GetKeyState(code, keyStateBuffer)));
					}
				}
				for (int code = 0; code <= 46; code++)
				{
					// Jumping to 23 and continuing lets the loop increment to 24, so codes 16
					// through 23 are skipped here and are read only as hat pairs below.
					if (code == 16)
					{
						code = 23;
						continue;
					}
					if (HidDescriptorUtil.TestBit(code, absBits) && TryReadAbsInfo(code, recordHandle))
					{
						list.Add(HidAxis.CreateAbsolute(code, (NativeRecord)recordHandle));
					}
				}
				for (int code = 0; code <= 15; code++)
				{
					if (HidDescriptorUtil.TestBit(code, relBits))
					{
						list.Add(CreateRelativeAxis(code));
					}
				}
				// Hats are read as the pairs (16,17), (18,19), (20,21) and (22,23). A pair is used
				// if either bit is set and both info reads succeed, and the X record is taken
				// before the shared handle is overwritten by the Y read.
				for (int code = 16; code <= 23; code += 2)
				{
					if (!HidDescriptorUtil.TestBit(code, absBits) && !HidDescriptorUtil.TestBit(code + 1, absBits))
					{
						continue;
					}
					if (!TryReadAbsInfo(code, recordHandle))
					{
						continue;
					}
					NativeRecord xRecord = new NativeRecord((IntPtr)recordHandle);
					if (TryReadAbsInfo(code + 1, recordHandle))
					{
						list3.Add(new AxisAngleSource(code, code + 1, xRecord, (NativeRecord)recordHandle));
					}
				}
				// An empty key input is created only when relative code 0 or 1 is present, which
				// makes keyInputCount 1.
				if (HidDescriptorUtil.TestBit(0, relBits) || HidDescriptorUtil.TestBit(1, relBits))
				{
					emptyKeyInput = new EmptyKeyInput();
				}
				isSupported = true;
			}
		}
		finally
		{
			if (keyBits != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(keyBits);
			}
			if (absBits != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(absBits);
			}
			if (relBits != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(relBits);
			}
		}
		buttons = list2.ToArray();
		axes = list.ToArray();
		hats = list3.ToArray();
		buttonCount = buttons.Length;
		axisCount = axes.Length;
		hatCount = hats.Length;
		keyInputCount = ((emptyKeyInput != null) ? 1 : 0);
	}

	private void ReadState()
	{
		double realTime = ReInput.realTime;
		int i;
		// Only absolute axes are refreshed here; relative axes are not read through this path.
		for (i = 0; i < axisCount; i++)
		{
			if (axes[i].Info.IsAbsolute && TryReadAbsInfo(axes[i].KeyCode, recordHandle))
			{
				recordHandle.Refresh();
				axes[i].ApplyValue(recordHandle.Version, realTime);
			}
		}
		for (int hat = 0; hat < hatCount; hat++)
		{
			if (TryReadAbsInfo(hats[hat].KeyCode, recordHandle))
			{
				recordHandle.Refresh();
				hats[hat].SampleAxis(recordHandle.Version, 0, realTime);
			}
			// TryReadAbsInfo has already refreshed the handle, so the Y sample reads the newly
			// fetched record.
			if (TryReadAbsInfo(hats[hat].KeyCodeY, recordHandle))
			{
				hats[hat].SampleAxis(recordHandle.Version, 1, realTime);
			}
		}
		ReadKeyState(keyStateBuffer);
		for (i = 0; i < buttonCount; i++)
		{
			buttons[i].ApplyValue(GetKeyState(buttons[i].KeyCode, keyStateBuffer), realTime);
		}
	}

	private bool TryReadAbsInfo(int code, NativeRecordHandle handle)
	{
		int num = NativeApi.IoCtl(Handle, (ulong)NativeStructLayouts.GetNativeStructSize(code), handle);
		// The handle is refreshed even when the ioctl fails, so callers must check the return
		// value before using its contents.
		handle.Refresh();
		return num >= 0;
	}

	private bool ReadKeyState(NativeBuffer buffer)
	{
		int num = NativeApi.IoCtl(Handle, (ulong)NativeStructLayouts.GetNativeOffset(buffer.Length), buffer);
		if (num < 0)
		{
			return false;
		}
		return true;
	}

	private int GetKeyState(int code, NativeBuffer buffer)
	{
		// Code 304 maps to byte 38, bit 0, and gives 1 only if that bit is set in the last
		// key-state read.
		int index = code / 8;
		int num = code % 8;
		if ((buffer[index] & (1 << num)) > 0)
		{
			return 1;
		}
		return 0;
	}

	private HidAxis CreateRelativeAxis(int i)
	{
		// Listed special devices get a relative axis converted to absolute, using the device's
		// min, max, default and event timeout; all others get a plain relative axis.
		if (SpecialDevices.RequiresRelativeToAbsoluteAxisConversion((ushort)ProductId, (ushort)VendorId, null) && i >= 0 && i <= 15)
		{
			float relativeToAbsoluteAxisEventTimeout = SpecialDevices.GetRelativeToAbsoluteAxisEventTimeout((ushort)ProductId, (ushort)VendorId, null);
			SpecialDevices.GetRelativeAxisRanges((ushort)ProductId, (ushort)VendorId, out var min, out var max, out var defaultValue);
			return HidAxis.CreateRelativeToAbsolute(i, new RangeLimits(min, max, defaultValue, relativeToAbsoluteAxisEventTimeout));
		}
		return HidAxis.CreateRelative(i);
	}

	~DeviceHandle()
	{
		Dispose(false);
	}

	protected override void Dispose(bool disposing)
	{
		// Guards against a second dispose from both an explicit Dispose and the finalizer.
		if (disposed)
		{
			return;
		}
		base.Dispose(disposing);
		disposed = true;
	}

	public static bool IsSupportedDevice(ushort c, ushort d)
	{
		return SpecialDevices.IsSupportedSpecialDevice(c, d, null);
	}
}
