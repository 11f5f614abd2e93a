using System;
using Rewired;
using Rewired.Utils.Classes.Data;
using Rewired.Utils.Classes.Utility;

/// <summary>
/// Reads the input reports of a hidraw node on a background thread, pollRate times a second, and queues
/// them with the time they were read. Update() hands the queued reports to OnDataReceived on the calling
/// (main) thread.
/// </summary>
internal sealed class InputReportReader : IDisposable {
    private const int QueuedReportCount = 64;

    private readonly string devicePath;
    private readonly int inputReportLength;
    private readonly uint pollRate;
    private readonly DeviceFile hidraw = new DeviceFile();
    private readonly ByteStreamQueue reports;
    private readonly NativeBuffer readBuffer;
    private readonly NativeBuffer dispatchBuffer;
    private ThreadHelper thread;
    private bool disposed;

    public delegate void ReportHandler(IntPtr buffer, int bytesRead, double time);

    public event ReportHandler OnDataReceived;

    public bool IsRunning { get { return thread != null && thread.isRunning; } }

    public InputReportReader(string devicePath, int inputReportLength, string serialNumber, uint pollRate) {
        this.devicePath = devicePath;
        this.inputReportLength = inputReportLength;
        this.pollRate = pollRate;
        reports = new ByteStreamQueue(inputReportLength * QueuedReportCount, QueuedReportCount);
        readBuffer = new NativeBuffer(inputReportLength);
        dispatchBuffer = new NativeBuffer(inputReportLength);
    }

    public bool Start() {
        if (disposed) return false;
        if (IsRunning) return true;
        if (!hidraw.Open(devicePath, DeviceFile.AccessMode.Read, DeviceFile.BlockingMode.NonBlockingRequired)) return false;
        if (thread == null) {
            thread = ThreadHelper.CreateFixedTimeStep((int)pollRate, 0);
            thread.ThreadUpdateEvent += ReadReports;
        }
        thread.Start(false);
        return true;
    }

    public void Stop() {
        if (thread != null) thread.Stop(true);
        hidraw.Close();
    }

    // Hands the queued reports, oldest first, to OnDataReceived.
    public void Update() {
        while (true) {
            int bytesRead;
            object time;
            lock (reports) {
                bytesRead = reports.DequeueIntPtr(dispatchBuffer.Pointer, dispatchBuffer.Length, out time);
            }
            if (bytesRead <= 0) return;
            ReportHandler handler = OnDataReceived;
            if (handler != null) handler(dispatchBuffer.Pointer, bytesRead, (double)time);
        }
    }

    // Reader thread: takes every report the node has ready (the node is non-blocking).
    private void ReadReports() {
        while (true) {
            int bytesRead = hidraw.ReadBytes(readBuffer.Pointer, readBuffer.Length);
            if (bytesRead <= 0) return;
            lock (reports) {
                reports.TryEnqueueIntPtr(readBuffer.Pointer, bytesRead, ReInput.realTime);
            }
        }
    }

    public void Dispose() {
        if (disposed) return;
        Stop();
        if (thread != null) thread.Dispose();
        hidraw.Dispose();
        reports.Dispose();
        readBuffer.Dispose();
        dispatchBuffer.Dispose();
        disposed = true;
    }
}
