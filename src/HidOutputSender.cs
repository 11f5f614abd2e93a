using System;
using Rewired;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;
using Rewired.Utils.Classes.Utility;

/// <summary>
/// Queues HID output reports and sends them from a background thread instead of
/// the caller's thread, so blocking or failing HID writes do not hold up the caller.
/// </summary>
internal sealed class HidOutputSender : IDisposable {
    private const bool FORCE_PARSER_ROUTE_FOR_ALL_DEVICES = false;

    // ThreadHelper constants.
    private const int THREAD_TARGET_FRAME_RATE = 100;
    private const int THREAD_TIMEOUT_MS = 10000;
    private ThreadHelper _thread;

    // Double-buffer state.
    private ReportBuffer _inputBuffer;
    private ReportBuffer _outputBuffer;

    // Platform state flags.
    private bool _stopped = false;
    private bool _platformInitialized = false;

    // Synchronization.
    private readonly object _syncRoot = new object();

    private WriteReportHandler _writeReport;  // send-path delegate
    private bool disposed;

    public HidOutputSender(WriteReportHandler writeReportDelegate) {
        if (writeReportDelegate == null) throw new ArgumentNullException("writeReportDelegate");
        _writeReport = writeReportDelegate;
        _inputBuffer = new ReportBuffer();
        _outputBuffer = new ReportBuffer();
    }

    public void Write(OutputReport reportData, int timeoutMs) {
        lock (_syncRoot) {
            if (disposed) return;
            if (!reportData.isValid) return;
            if (!EnsureInitialized()) return;
            lock (_inputBuffer) {
                _inputBuffer.Store(ref reportData, timeoutMs);
            }
        }
    }

    public void ClearBuffers() {
        if (_inputBuffer == null) {
            if (_outputBuffer != null) {
                lock (_outputBuffer) {
                    _outputBuffer.Clear();
                }
            }
            return;
        }
        if (_outputBuffer != null) {
            lock (_inputBuffer) {
                lock (_outputBuffer) {
                    _inputBuffer.Clear();
                    _outputBuffer.Clear();
                }
            }
        } else {
            lock (_inputBuffer) {
                _inputBuffer.Clear();
            }
        }
    }

    /// <summary>
    /// Ensures the background thread is running. Returns false if the thread could not be started.
    /// </summary>
    private bool EnsureInitialized() {
        if (_stopped) return false;
        if (!StartThread()) return false;
        if (_platformInitialized) return true;
        _platformInitialized = true;
        return true;
    }

    /// <summary>
    /// Starts or resumes the background write thread. Uses a fixed-timestep helper
    /// targeting <see cref="THREAD_TARGET_FRAME_RATE"/> with a work timeout of
    /// <see cref="THREAD_TIMEOUT_MS"/> ms. Returns false if thread creation fails.
    /// </summary>
    private bool StartThread() {
        if (_stopped) return false;
        if (this._thread == null) {
            try {
                this._thread = ThreadHelper.CreateFixedTimeStep(THREAD_TARGET_FRAME_RATE, THREAD_TIMEOUT_MS);
                this._thread.ThreadUpdateEvent += OnThreadUpdate;
                this._thread.ThreadStartedEvent += OnThreadStarted;
                this._thread.ThreadPreStopEvent += OnThreadStopping;
                this._thread.Start(false);
                return true;
            } catch (Exception e) {
                Logger.LogError("Exception occurred while creating thread!\n" + e.ToString(), true);
                if (this._thread != null) this._thread.Stop(false);
                _stopped = true;
                return false;
            }
        } else {
            if (!this._thread.isRunning) {
                this._thread.Start(false);
            } else {
                this._thread.ResetTimeout();
            }
            return true;
        }
    }

    /// <summary>
    /// Swaps input and output buffers under locking so the background thread always
    /// works on the most recently queued report.
    /// </summary>
    private void SwitchBuffers() {
        lock (_inputBuffer) {
            lock (_outputBuffer) {
                MiscTools.Swap(ref _inputBuffer, ref _outputBuffer);
            }
        }
    }

    private void OnThreadStarted() {
    }

    private void OnThreadStopping() {
    }

    /// <summary>
    /// Called by ThreadHelper at the target frame rate. Swaps buffers and sends
    /// the pending report through the injected write delegate.
    /// </summary>
    private void OnThreadUpdate() {
        SwitchBuffers();

        lock (_outputBuffer) {
            if (!_outputBuffer.HasPendingReport) return;
            try {
                var entry = _outputBuffer.TakePending();
                _writeReport(entry.Report, entry.TimeoutMs);
            } catch (Exception e) {
                Logger.LogError("An exception occurred while sending HID output report.\nMessage: " + e.Message, true);
            }
        }
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~HidOutputSender() {
        Dispose(false);
    }

    private void Dispose(bool disposing) {
        if (disposed) return;
        lock (_syncRoot) {
            if (disposing) {
                ClearBuffers();
                if (this._thread != null) this._thread.Dispose();
                if (_inputBuffer != null) _inputBuffer.Dispose();
                if (_outputBuffer != null) _outputBuffer.Dispose();
            }
            disposed = true;
        }
    }

    /// <summary>
    /// Buffer storing one queued report and its timeout value.
    /// </summary>
    private class ReportBuffer : IDisposable {
        private bool _full = false;
        private PendingReport _entry;
        private NativeBuffer _reportBuffer;
        private int _timeoutMs;
        private bool disposed = false;

        public bool HasPendingReport {
            get { return _full; }
        }

        public ReportBuffer() {
            _reportBuffer = new NativeBuffer(0);
        }

        /// <summary>
        /// Copies the caller's bytes into this entry's own buffer
        /// so the buffer can be safely swapped without sharing.
        /// </summary>
        public void Store(ref OutputReport report, int timeoutMs) {
            _full = false;
            if (!report.isValid) return;
            _entry = new PendingReport();
            _entry.Report = report;
            _entry.TimeoutMs = timeoutMs;
            if (_reportBuffer.Length < report.length) {
                if (!_reportBuffer.Resize(report.length, false)) return;
            }
            try {
                _reportBuffer.Write(report.data, report.length, report.length, 0, 0);
            } catch {
                return;
            }
            _entry.Report.data = _reportBuffer.Pointer;
            _entry.Report.length = report.length;
            _timeoutMs = timeoutMs;
            _full = true;
        }

        public PendingReport TakePending() {
            if (!_full) return default(PendingReport);
            _full = false;
            return _entry;
        }

        public PendingReport PeekPending() {
            if (!_full) return default(PendingReport);
            return _entry;
        }

        public void Clear() {
            _entry = default(PendingReport);
            _full = false;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ReportBuffer() {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing) {
            if (disposed) return;
            if (disposing) {
                if (_reportBuffer != null) _reportBuffer.Dispose();
            }
            disposed = true;
        }

        public struct PendingReport {
            public OutputReport Report;
            public int TimeoutMs;
        }
    }

    /// <summary>delegate signature for the send path</summary>
    public delegate bool WriteReportHandler(OutputReport report, int timeoutMs);
}
