/*
 * Turns raw HID input reports into numbers. HidSampleReader copies its byte range out of each
 * matching report and has a callback turn it into floats. It then pushes them to a
 * LoopSyncController, whose per-update-loop LoopSyncBuffers sum the values and log each push until
 * that loop's OnUpdate flushes them into Values and History. IntegerInputReader instead builds one
 * little-endian integer from its byte range.
 */
using System;

internal class HidSampleReader : HidSensorBase {
    public double LastUpdateTime;

    public readonly float[] OutputValues;

    public readonly int ValueCount;

    /// <summary>
    /// Scratch copy of this element's bytes, handed to the converter on each matching report.
    /// </summary>
    readonly byte[] rawBytes;

    /// <summary>
    /// Filled by the converter or PushValues, then pushed and mirrored into OutputValues.
    /// </summary>
    readonly float[] workValues;

    readonly int byteCount;

    readonly int dataOffset;

    readonly Action<byte[], float[]> converter;

    readonly Func<float> timestampProvider;

    /// <summary>
    /// Per-loop result published by the last Flush of the controller's active slot, i.e. the sum of
    /// pushes since that loop's previous flush, unlike OutputValues which holds only the latest
    /// push.
    /// </summary>
    public float[] SmoothedValues {
        get{{
            return (syncController as LoopSyncController).Values;
        }}
    }

    public Rewired.Utils.Classes.Data.RingBuffer<Sample> SampleHistory {
        get{{
            return (syncController as LoopSyncController).History;
        }}
    }

    public HidSampleReader(Rewired.Config.UpdateLoopSetting updateLoopSetting, byte id, HidInputElement.HIDInfo info, int valueCount, int historySize, Action<byte[], float[]> converter, Func<float> timestampProvider) : base(new LoopSyncController(updateLoopSetting, valueCount, historySize), id, info) {
        ValueCount = valueCount;
        this.converter = converter;
        this.timestampProvider = timestampProvider;

        // Rounds the bit size up to whole bytes, e.g. 12 bits gives (12 + 7) / 8 = 2; a zero or
        // negative size copies nothing.
        byteCount = info.bitSize > 0 ? (info.bitSize + 8 - 1) / 8 : 0;
        dataOffset = info.dataIndex;
        rawBytes = new byte[byteCount];
        workValues = new float[valueCount];
        OutputValues = new float[valueCount];
    }

    public override void ProcessReport(Rewired.Utils.Classes.Data.NativeBuffer buffer, double time) {
        if(buffer == null) {
            return;
        }

        // Byte 0 carries the report id; reports for other ids are ignored and leave LastUpdateTime
        // unchanged.
        if(buffer[0] != reportId) {
            return;
        }

        LastUpdateTime = time;

        int i;

        float timestamp;

        for(i = 0;
        (i < byteCount);
        i++) {
            rawBytes[i] = buffer[(dataOffset + i)];
        }

        // With no converter, workValues keeps whatever it held from the previous push.
        if(converter != null)
            converter(rawBytes, workValues);

        // Samples get timestamp 0 when no provider was given.
        timestamp = timestampProvider != null ? timestampProvider() : 0f;

        (syncController as LoopSyncController).Push(workValues, timestamp);

        int j;

        for(j = 0;
        (j < ValueCount);
        j++) {
            OutputValues[j] = workValues[j];
        }

    }

    /// <summary>
    /// Feeds values without a report; values must hold at least ValueCount entries.
    /// </summary>
    public void PushValues(float[] values, double time) {
        LastUpdateTime = time;

        float timestamp = timestampProvider != null ? timestampProvider() : 0f;

        int i;

        for(i = 0;
        (i != ValueCount);
        i++) {
            workValues[i] = values[i];
        }
        (syncController as LoopSyncController).Push(workValues, timestamp);

        for(i = 0;
        (i < ValueCount);
        i++) {
            OutputValues[i] = workValues[i];
        }
    }

    /// <summary>
    /// Keeps one LoopSyncBuffer per slot created by InitializeSlots, so each update loop sees every
    /// push since its own last flush.
    /// </summary>
    internal class LoopSyncController : HidSensorBase.LoopSyncBase {
        int valueCount;

        int historySize;

        public float[] Values {
            get{{
                return (activeSlot as LoopSyncBuffer).Values;
            }}
        }

        public Rewired.Utils.Classes.Data.RingBuffer<Sample> History {
            get{{
                return (activeSlot as LoopSyncBuffer).History;
            }}
        }

        public LoopSyncController(Rewired.Config.UpdateLoopSetting updateLoopSetting, int valueCount, int historySize) {
            this.valueCount = valueCount;

            this.historySize = historySize;

            InitializeSlots(updateLoopSetting, CreateSlot);
        }

        /// <summary>
        /// Runs the base handling first, then publishes the active slot's pending sums and history.
        /// </summary>
        public override void OnUpdate(Rewired.UpdateLoopType updateLoop) {
            base.OnUpdate(updateLoop);

            (activeSlot as LoopSyncBuffer).Flush();
        }

        /// <summary>
        /// Every slot accumulates the same push, not just the active one.
        /// </summary>
        public void Push(float[] values, float timestamp) {
            int i;

            for(i = 0;
            (i < slots.Length);
            i++) {
                (slots[i] as LoopSyncBuffer).Accumulate(values, timestamp);
            }
        }
        HidSensorBase.LoopSyncSlot CreateSlot(Rewired.UpdateLoopType updateLoop) { return new LoopSyncBuffer(updateLoop, valueCount, historySize); }
    }

    /// <summary>
    /// Double-buffers one loop's data: Accumulate writes the pending side and Flush copies it to
    /// the public Values and History.
    /// </summary>
    internal class LoopSyncBuffer : HidSensorBase.LoopSyncSlot {
        float[] pendingValues;

        public float[] Values;

        public Rewired.Utils.Classes.Data.RingBuffer<Sample> History;

        Rewired.Utils.Classes.Data.RingBuffer<Sample> pendingHistory;

        Rewired.Utils.Classes.Utility.ObjectPool<Sample> samplePool;

        public LoopSyncBuffer(Rewired.UpdateLoopType updateLoop, int valueCount, int historySize) : base(updateLoop) {
            Values = new float[valueCount];
            pendingValues = new float[valueCount];
            History = new Rewired.Utils.Classes.Data.RingBuffer<Sample>(historySize);
            pendingHistory = new Rewired.Utils.Classes.Data.RingBuffer<Sample>(historySize);
            samplePool = new Rewired.Utils.Classes.Utility.ObjectPool<Sample>(historySize, SampleFactoryCache.factory ?? (SampleFactoryCache.factory = new Func<Sample>(SampleFactoryCache.Instance.CreateSample)), (Action<Sample>)null);
        }

        /// <summary>
        /// Publishes sums, not averages: pushes of 1.0 and 2.0 since the last flush give Values
        /// 3.0, and a loop with no pushes gets 0.
        /// </summary>
        public void Flush() {
            int i;

            bool dropped = false;

            i = 0;
            for(;
            (i < pendingValues.Length);
            i = i + 1) {
                Values[i] = pendingValues[i];

                pendingValues[i] = 0f;
            }

            // History is emptied before refilling, so it shows only the samples pushed since the
            // previous flush.
            Rewired.Utils.CollectionTools.Clear<Sample>(samplePool, History);

            {

                i = pendingHistory.Count;

                int j;

                for(j = 0;
                (j < i);
                j = j + 1) {

                    // Copies into pooled samples so clearing pendingHistory afterwards leaves
                    // History's entries intact.
                    Sample sample = samplePool.Get();

                    sample.CopyFrom(pendingHistory[j]);

                    Rewired.Utils.CollectionTools.Enqueue<Sample>(samplePool, History, sample, ref dropped);
                }
            }

            Rewired.Utils.CollectionTools.Clear<Sample>(samplePool, pendingHistory);
        }

        /// <summary>
        /// values must have at least as many entries as this buffer's value count.
        /// </summary>
        public void Accumulate(float[] values, float timestamp) {
            Sample sample;

            bool dropped = false;

            int i = 0;
            for(;
            (i < pendingValues.Length);
            i = i + 1) {

                pendingValues[i] += values[i];
            }

            sample = samplePool.Get();

            sample.Set(values, timestamp);

            Rewired.Utils.CollectionTools.Enqueue<Sample>(samplePool, pendingHistory, sample, ref dropped);

        }

        /// <summary>
        /// Clears the published values and both histories.
        /// </summary>
        public override void ResetState() {
            System.Array.Clear(Values, 0, Values.Length);

            Rewired.Utils.CollectionTools.Clear<Sample>(samplePool, pendingHistory);

            Rewired.Utils.CollectionTools.Clear<Sample>(samplePool, History);
        }
        /// <summary>
        /// Caches one delegate to the factory so later buffers reuse it instead of creating a new
        /// one.
        /// </summary>
        [Serializable]
        sealed class SampleFactoryCache {
            public static Func<Sample> factory;
            public static readonly SampleFactoryCache Instance = new SampleFactoryCache();
            internal Sample CreateSample() {
                return new Sample();
            }
        }
    }

    public class Sample {
        public UnityEngine.Vector3 Position;

        public float Timestamp;

        public Sample() { }

        public Sample(float[] values, float timestamp) {
            Set(values, timestamp);
        }

        /// <summary>
        /// Fills at most x, y and z; with only two values z keeps its earlier content, which for a
        /// pooled sample comes from its previous use.
        /// </summary>
        public void Set(float[] values, float timestamp) {
            for(int count = Rewired.Utils.MathTools.Min(values.Length, 3), i=0;
            (i < count);
            i++) {
                Position[i] = values[i];
            }

            Timestamp = timestamp;
        }

        /// <summary>
        /// Copies position and timestamp.
        /// </summary>
        public void CopyFrom(Sample other) {
            Position = other.Position;

            Timestamp = other.Timestamp;
        }

        public void CopyValuesFrom(Sample other) {
            Position = other.Position;

            Timestamp = other.Timestamp;
        }

        /// <summary>
        /// Unity's Vector3 == is approximate, so positions differing by a tiny amount still count
        /// as equal; timestamps must match exactly.
        /// </summary>
        public bool IsEqualTo(Sample other) {
            return Timestamp == other.Timestamp && Position == other.Position;
        }

        public void Reset() {
            Position.x = 0;

            Position.y = 0;

            Position.z = 0;

            Timestamp = 0f;
        }
    }
}
internal class IntegerInputReader : HidInputElement {
    public int Value;

    public double LastUpdateTime;

    public readonly int ByteCount;

    public readonly int DataOffset;

    public readonly ValueSource Source;

    Func<int, int> converter;

    public IntegerInputReader(byte id, HidInputElement.HIDInfo info, ValueSource source) : base(id, info) {
        Source = source;

        // Same byte rounding as HidSampleReader; zero bytes leaves Value at 0.
        ByteCount = info.bitSize > 0 ? (info.bitSize + 8 - 1) / 8 : 0;
        DataOffset = info.dataIndex;
    }

    public IntegerInputReader(byte id, HidInputElement.HIDInfo info, Func<int, int> converter) : this(id, info, ValueSource.Custom) {
        this.converter = converter;
    }

    public override void ProcessReport(Rewired.Utils.Classes.Data.NativeBuffer buffer, double time) {
        if(buffer == null) {
            return;
        }

        if(buffer[0] != reportId) {
            return;
        }

        LastUpdateTime = time;

        // A single byte is read as unsigned 0 to 255.
        if(ByteCount == 1) {
            Value = buffer[DataOffset];
        }
        else {
            Value = 0;

            int i = 0;
            for(i = 0;
            (i < ByteCount);
            i++) {
                // Little-endian assembly: bytes 0x34, 0x12 give 0x1234 = 4660, and two bytes 0xFF,
                // 0xFF give 65535 since no sign is extended.
                Value |= (buffer[(DataOffset + i)] << (8 * i));
            }

        }

        // The converter only runs for the Custom source; a Custom reader built without one keeps
        // the raw value.
        if(Source == ValueSource.Custom && converter != null)
        Value = converter(Value);
    }

    public enum ValueSource { 
        Default = 0,

        Custom = 1, 
    }
}
