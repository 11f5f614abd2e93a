// Stand-in of the host input library's types around its HID drivers (Rewired.HID.Drivers.IControllerDriver,
// Rewired.OutputReport, the HID input element bases HidInputElement / HidSensorBase and the element types of
// HIDDeviceDriver's arrays, Rewired.Utils ThreadHelper / RingBuffer / ObjectPool / CollectionTools) and of
// UnityEngine.Vector3: only the members src/ calls. Not the host itself; written from the callers.
// Internal, because they are built into one assembly with the plug-in's own internal HidSampleReader /
// IntegerInputReader, which derive from them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Rewired;
using Rewired.Config;
using Rewired.Utils.Classes.Data;

namespace Rewired.HID.Drivers {

    /// <summary>A driver the host runs for a controller.</summary>
    public interface IControllerDriver { }
}

namespace Rewired {

    /// <summary>An output report for a HID device: length bytes at data.</summary>
    public struct OutputReport {
        public bool isValid;
        public IntPtr data;
        public int length;
    }
}

namespace Rewired.Utils {

    public static class CollectionTools {

        /// <summary>Returns every item of the ring to the pool and empties the ring.</summary>
        public static void Clear<T>(Rewired.Utils.Classes.Utility.ObjectPool<T> pool, RingBuffer<T> ring) {
            while (ring.Count > 0) pool.Return(ring.Dequeue());
        }

        /// <summary>Adds item to the ring; an item pushed out of a full ring goes back to the pool and sets dropped.</summary>
        public static void Enqueue<T>(Rewired.Utils.Classes.Utility.ObjectPool<T> pool, RingBuffer<T> ring, T item, ref bool dropped) {
            T pushedOut;
            if (!ring.Enqueue(item, out pushedOut)) return;
            pool.Return(pushedOut);
            dropped = true;
        }
    }
}

namespace Rewired.Utils.Classes.Data {

    /// <summary>A fixed-capacity queue; [0] is the oldest item. A full ring drops its oldest item.</summary>
    public class RingBuffer<T> {
        private readonly T[] items;
        private int start;
        private int count;

        public RingBuffer(int capacity) {
            items = new T[capacity];
        }

        public int Count { get { return count; } }

        public T this[int index] {
            get {
                if (index < 0 || index >= count) throw new ArgumentOutOfRangeException("index");
                return items[(start + index) % items.Length];
            }
        }

        /// <summary>Adds item at the end; returns true with pushedOut set if an item did not fit (the oldest, or item itself at capacity 0).</summary>
        internal bool Enqueue(T item, out T pushedOut) {
            pushedOut = default(T);
            if (items.Length == 0) {
                pushedOut = item;
                return true;
            }
            bool full = count == items.Length;
            if (full) {
                pushedOut = items[start];
                start = (start + 1) % items.Length;
                count--;
            }
            items[(start + count) % items.Length] = item;
            count++;
            return full;
        }

        internal T Dequeue() {
            if (count == 0) throw new InvalidOperationException("The ring is empty.");
            T item = items[start];
            items[start] = default(T);
            start = (start + 1) % items.Length;
            count--;
            return item;
        }
    }
}

namespace Rewired.Utils.Classes.Utility {

    /// <summary>Keeps up to capacity returned objects for reuse; makes new ones with the factory when empty.</summary>
    public class ObjectPool<T> {
        private readonly Stack<T> pool;
        private readonly int capacity;
        private readonly Func<T> factory;
        private readonly Action<T> onReturn;

        public ObjectPool(int capacity, Func<T> factory, Action<T> onReturn) {
            this.capacity = capacity;
            this.factory = factory;
            this.onReturn = onReturn;
            pool = new Stack<T>(capacity > 0 ? capacity : 0);
        }

        public T Get() {
            return pool.Count > 0 ? pool.Pop() : factory();
        }

        public void Return(T item) {
            if (onReturn != null) onReturn(item);
            if (pool.Count < capacity) pool.Push(item);
        }
    }

    /// <summary>
    /// A background thread that raises ThreadUpdateEvent at a fixed rate. With a timeout, the thread ends by
    /// itself when ResetTimeout was not called for that many milliseconds; Start runs it again.
    /// </summary>
    public sealed class ThreadHelper : IDisposable {
        private readonly int frameRate;
        private readonly int timeoutMs;
        private readonly object sync = new object();
        private Thread thread;
        private volatile int generation;
        private volatile bool running;
        private volatile bool started;
        private long lastResetMs;

        public event Action ThreadUpdateEvent;
        public event Action ThreadStartedEvent;
        public event Action ThreadPreStopEvent;

        public bool isRunning { get { return running; } }

        private ThreadHelper(int frameRate, int timeoutMs) {
            this.frameRate = frameRate > 0 ? frameRate : 1;
            this.timeoutMs = timeoutMs;
        }

        /// <summary>A thread updating frameRate times a second; timeoutMs &lt;= 0 means no timeout.</summary>
        public static ThreadHelper CreateFixedTimeStep(int frameRate, int timeoutMs) {
            return new ThreadHelper(frameRate, timeoutMs);
        }

        public void Start(bool waitUntilStarted) {
            lock (sync) {
                if (running) return;
                running = true;
                started = false;
                int myGeneration = ++generation;
                ResetTimeout();
                thread = new Thread(() => Run(myGeneration));
                thread.IsBackground = true;
                thread.Name = "ThreadHelper";
                thread.Start();
            }
            if (waitUntilStarted) SpinWait.SpinUntil(() => started || !running);
        }

        /// <summary>Ends the thread after its current update; waits for it if asked (not from the thread itself).</summary>
        public void Stop(bool waitUntilStopped) {
            Thread t;
            lock (sync) {
                if (!running) return;
                generation++;
                running = false;
                t = thread;
            }
            if (waitUntilStopped && t != null && t != Thread.CurrentThread) t.Join();
        }

        public void ResetTimeout() {
            Interlocked.Exchange(ref lastResetMs, Environment.TickCount64);
        }

        public void Dispose() {
            Stop(true);
        }

        private void Run(int myGeneration) {
            Action handler = ThreadStartedEvent;
            if (handler != null) handler();
            started = true;
            Stopwatch clock = Stopwatch.StartNew();
            long step = Stopwatch.Frequency / frameRate;
            long next = 0;
            while (generation == myGeneration) {
                if (timeoutMs > 0 && Environment.TickCount64 - Interlocked.Read(ref lastResetMs) > timeoutMs) break;
                handler = ThreadUpdateEvent;
                if (handler != null) handler();
                next += step;
                long wait = next - clock.ElapsedTicks;
                if (wait > 0) Thread.Sleep((int)(wait * 1000 / Stopwatch.Frequency));
                else next = clock.ElapsedTicks;
            }
            handler = ThreadPreStopEvent;
            if (handler != null) handler();
            lock (sync) {
                if (generation == myGeneration) running = false; // timed out (Stop already cleared it)
            }
        }
    }
}

namespace UnityEngine {

    public struct Vector3 {
        public float x;
        public float y;
        public float z;

        public float this[int index] {
            get {
                switch (index) {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    default: throw new IndexOutOfRangeException("Invalid Vector3 index.");
                }
            }
            set {
                switch (index) {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Vector3 index.");
                }
            }
        }

        public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
    }
}

/// <summary>An element of a HID input report: the report it comes in and where its value sits.</summary>
internal abstract class HidInputElement {
    protected readonly byte reportId;
    public readonly HIDInfo usage;

    /// <summary>The id of the report the element comes in.</summary>
    public byte axisIndex { get { return reportId; } }

    protected HidInputElement(byte reportId, HIDInfo usage) {
        this.reportId = reportId;
        this.usage = usage;
    }

    /// <summary>Reads the element's value from a report (buffer[0] is the report id).</summary>
    public abstract void ProcessReport(NativeBuffer buffer, double time);

    /// <summary>A report descriptor's description of a field: usage, byte offset in the report, size, ranges, unit.</summary>
    public struct HIDInfo {
        public ushort usagePage;
        public ushort usage;
        public int dataIndex;
        public int bitSize;
        public int logicalMin;
        public int logicalMax;
        public int physicalMin;
        public int physicalMax;
        public uint units;
        public uint unitsExp;
    }
}

/// <summary>A sensor element whose values are kept per update loop.</summary>
internal abstract class HidSensorBase : HidInputElement {
    protected readonly LoopSyncBase syncController;

    protected HidSensorBase(LoopSyncBase syncController, byte reportId, HIDInfo usage) : base(reportId, usage) {
        this.syncController = syncController;
    }

    /// <summary>Starts an update of the given loop: that loop's values become the current ones.</summary>
    public void Update(UpdateLoopType updateLoop) {
        syncController.OnUpdate(updateLoop);
    }

    /// <summary>One slot of state per update loop the host runs.</summary>
    public abstract class LoopSyncBase {
        protected LoopSyncSlot[] slots;
        protected LoopSyncSlot activeSlot;

        protected void InitializeSlots(UpdateLoopSetting updateLoopSetting, Func<UpdateLoopType, LoopSyncSlot> createSlot) {
            List<LoopSyncSlot> list = new List<LoopSyncSlot>();
            foreach (UpdateLoopType loop in new[] { UpdateLoopType.Update, UpdateLoopType.FixedUpdate, UpdateLoopType.OnGUI }) {
                if (((int)updateLoopSetting & (1 << (int)loop)) != 0) list.Add(createSlot(loop));
            }
            if (list.Count == 0) list.Add(createSlot(UpdateLoopType.Update));
            slots = list.ToArray();
            activeSlot = slots[0];
        }

        public virtual void OnUpdate(UpdateLoopType updateLoop) {
            for (int i = 0; i < slots.Length; i++) {
                if (slots[i].updateLoop == updateLoop) activeSlot = slots[i];
            }
        }
    }

    public abstract class LoopSyncSlot {
        public readonly UpdateLoopType updateLoop;

        protected LoopSyncSlot(UpdateLoopType updateLoop) {
            this.updateLoop = updateLoop;
        }

        public abstract void ResetState();
    }
}

/// <summary>An axis of a HID driver: its raw value, read little-endian from the report.</summary>
internal sealed class HidAxisSource : HidInputElement {
    public int rawValue;

    public HidAxisSource(byte reportId, HIDInfo usage) : base(reportId, usage) { }

    public override void ProcessReport(NativeBuffer buffer, double time) {
        if (buffer[0] != reportId) return;
        int byteCount = (usage.bitSize + 7) / 8;
        int value = 0;
        for (int i = 0; i < byteCount; i++) value |= buffer[usage.dataIndex + i] << (8 * i);
        if (usage.bitSize < 32) value &= (1 << usage.bitSize) - 1;
        rawValue = value;
    }
}

/// <summary>A button of a HID driver: pressed in the last report, and that report's time.</summary>
internal sealed class HidButtonData {
    public bool engagedThisUpdate;
    public double engagedThisFrame;
}

/// <summary>An accelerometer of a HID driver: samples kept per update loop.</summary>
internal sealed class HidAccelerometer : HidSampleReader {
    public HidAccelerometer(UpdateLoopSetting updateLoopSetting, byte reportId, HIDInfo usage, Action<byte[], float[]> converter, Func<float> timestampProvider)
        : base(updateLoopSetting, reportId, usage, 3, 8, converter, timestampProvider) { }
}

/// <summary>A touchpad of a HID driver.</summary>
internal sealed class HidTouchpad { }
