/*
 * Stores variable-length byte blocks back to back in one CircularBuffer and keeps a FIFO queue of
 * pooled QueuedChunk records, one per block, holding its offset, length, enqueue token and an
 * optional attached object. Every enqueue overload funnels into TryEnqueuePointer, and every peek
 * or dequeue overload funnels into PeekPointer or DequeuePointer. Those ask the ring buffer
 * whether the front record's offset and token are still valid, and quietly drop records whose
 * bytes have since been overwritten. Dropped, cleared or rejected records hand their attached
 * object to the optional callback and go back to the pool. SwapContents exchanges the buffer, pool
 * and queue between two instances, while each keeps its own callback.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Utils;
using Rewired.Utils.Classes.Utility;

/// <summary>
/// A high-speed ring buffer implementation.
/// </summary>
internal class ByteStreamQueue : IDisposable
{
    #region Private Members

    /// <summary>
    /// Indicates whether or not this object has been disposed.
    /// </summary>
    bool _isDisposed;

    // NOTE: We use object pools to avoid a lot of GC calls.

    /// <summary>
    /// Holds our primary ring buffer that everything reads from and writes to.
    /// </summary>
    CircularBuffer _ringBuffer;

    /// <summary>
    /// The pool of <see cref="QueuedChunk"/> objects that we pull out of to avoid a bunch of memory allocations while we're working.
    /// </summary>
    ObjectPool<QueuedChunk> _streamMetadataPool;

    /// <summary>
    /// The actual backing store of our ordered queue.
    /// </summary>
    Queue<QueuedChunk> _streamMetadataOrder;

    /// <summary>
    /// A delegate that can be set to execute whenever stream metadata is discarded.
    /// </summary>
    Action<object> _objectDequeuedDelegate;

    #endregion Private Members

    #region Properties

    /// <summary>
    /// Whether or not there is valid data to read.
    /// </summary>
    public bool HasData
    {
        // This is not a pure read: finding the first valid record discards stale front records, so
        // a call can fire the discard callback and shrink the queue.
        get { return CheckHasData(); }
    }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Initializes the ring buffer object.
    /// </summary>
    /// <param name="capacity">
    /// The maximum number of bytes that can be written to this buffer when allocated.
    /// </param>
    /// <param name="poolCapacity">
    /// The maximum number of objects to store in the internal object pool.
    /// </param>
    /// <param name="objectDequeuedDelegate">
    /// An optional delegate that will execute whenever stream metadata is discarded, receiving the metadata payload.
    /// </param>
    public ByteStreamQueue(int capacity, int poolCapacity, Action<object> objectDequeuedDelegate = null)
    {
        // Only capacity is checked here; poolCapacity is also used as the queue's initial
        // capacity, where a negative value makes Queue<T> throw.
        if (capacity <= 0)
            throw new ArgumentOutOfRangeException("capacity");

        _ringBuffer = new CircularBuffer(capacity);
        // Chunks come from the pool through the parameterless QueuedChunk constructor. The second
        // lambda, ClearPayload, nulls only the attached object, so a reused chunk keeps its old
        // numeric fields until Assign overwrites them in TryEnqueuePointer.
        _streamMetadataPool = new ObjectPool<QueuedChunk>(poolCapacity, () => new QueuedChunk(), i => i.ClearPayload());
        // Holds one record per enqueued block in enqueue order; poolCapacity only sets its initial
        // storage, and it still grows if more blocks are outstanding.
        _streamMetadataOrder = new Queue<QueuedChunk>(poolCapacity);
        // May be null, in which case PopMetadata skips the callback entirely.
        _objectDequeuedDelegate = objectDequeuedDelegate;
    }

    #endregion Constructors

    #region Enqueuing

    /// <summary>
    /// Enqueues data bytes with optional associated metadata within the ring buffer stream.
    /// </summary>
    /// <param name="dataBuffer">
    /// The input buffer that has the data that you want to enqueue.
    /// </param>
    /// <param name="dataLength">
    /// The number of bytes from the input buffer that should be saved to the ring buffer for future reading via dequeue or peek.
    /// </param>
    /// <param name="metadata">
    /// Optional metadata to save alongside the data within the ring buffer.
    /// </param>
    /// <returns>
    /// True if the operation was successful, false if something went wrong.
    /// </returns>
    public unsafe bool TryEnqueuePointer(byte* dataBuffer, int dataLength, object metadata)
    {
        // A null pointer or a non-positive length is rejected before the ring buffer is touched,
        // so no pool object is taken for it. The array and IntPtr overloads rely on this check for
        // zero or negative lengths.
        if (dataBuffer == null || dataLength <= 0)
            return false;

        // Try to enqueue the data directly. If the data could not be entirely enqueued,
        // no metadata entry is made and we fail.

        int writtenBufferIndex;
        uint enqueueCounter;
        // The requested length is passed both as the source size and as the count to write. The
        // call reports how many bytes were written, plus the start index and enqueue counter that
        // later validate the block. Any short write leaves the block unrecorded, so a reader never
        // sees a partial block. For example, a 40-byte write that reports 32 written returns false
        // and leaves the metadata queue unchanged.
        if (_ringBuffer.Write(dataBuffer, dataLength, dataLength, out writtenBufferIndex, out enqueueCounter) < dataLength)
            return false;

        // Create a new metadata object from the pool and setup the basic metadata for this entry.

        var m = _streamMetadataPool.Get();
        // Offset and Token are the pair later handed to IsVersionValid, and Length tells readers
        // how many bytes to copy back. The record is then queued behind all earlier ones, which is
        // the order PeekMetadata and DequeueMetadata walk.
        m.Assign(writtenBufferIndex, dataLength, enqueueCounter, metadata);

        // We can now push metadata for this entry to the queue for future peeking.

        _streamMetadataOrder.Enqueue(m);

        return true;
    }

    /// <summary>
    /// See <see cref="TryEnqueuePointer(byte*, int, object)"/>.
    /// </summary>
    /// <param name="dataBuffer">See <see cref="TryEnqueuePointer(byte*, int, object)"/>.</param>
    /// <param name="dataLength">See <see cref="TryEnqueuePointer(byte*, int, object)"/>.</param>
    /// <returns>See <see cref="TryEnqueuePointer(byte*, int, object)"/>.</returns>
    public unsafe bool TryEnqueuePointerNoState(byte* dataBuffer, int dataLength)
    {
        // Same as the pointer overload but with no attached object, so PopMetadata never calls the
        // callback for this block.
        return TryEnqueuePointer(dataBuffer, dataLength, null);
    }

    /// <summary>
    /// Enqueues data bytes with optional associated metadata within the ring buffer stream.
    /// </summary>
    /// <param name="dataBuffer">
    /// The input buffer that has the data that you want to enqueue in <see cref="IntPtr"/> format.
    /// </param>
    /// <param name="dataLength">
    /// The number of bytes from the input buffer that should be saved to the ring buffer for future reading via dequeue or peek.
    /// </param>
    /// <param name="metadata">
    /// Optional metadata to save alongside the data within the ring buffer.
    /// </param>
    /// <returns>
    /// True if the operation was successful, false if something went wrong.
    /// </returns>
    public unsafe bool TryEnqueueIntPtr(IntPtr dataBuffer, int dataLength, object metadata)
    {
        // IntPtr.Zero is screened here before the cast, matching the null-pointer check in
        // TryEnqueuePointer.
        if (dataBuffer == IntPtr.Zero || dataLength <= 0)
            return false;
        return TryEnqueuePointer((byte*)dataBuffer, dataLength, metadata);
    }

    /// <summary>
    /// See <see cref="TryEnqueueIntPtr(IntPtr, int, object)"/>.
    /// </summary>
    /// <param name="dataBuffer">See <see cref="TryEnqueueIntPtr(IntPtr, int, object)"/>.</param>
    /// <param name="dataLength">See <see cref="TryEnqueueIntPtr(IntPtr, int, object)"/>.</param>
    /// <returns>See <see cref="TryEnqueueIntPtr(IntPtr, int, object)"/>.</returns>
    public bool TryEnqueueIntPtrNoState(IntPtr dataBuffer, int dataLength)
    {
        return TryEnqueueIntPtr(dataBuffer, dataLength, null);
    }

    /// <summary>
    /// Enqueues data bytes with optional associated metadata within the ring buffer stream.
    /// </summary>
    /// <param name="dataBuffer">
    /// The input buffer that has the data bytes that you want to enqueue.
    /// </param>
    /// <param name="dataLength">
    /// The number of data bytes in <paramref name="dataBuffer"/> to enqueue.
    /// </param>
    /// <param name="metadata">
    /// Optional metadata to save alongside the data within the ring buffer.
    /// </param>
    /// <param name="dataOffset">The offset in <paramref name="dataBuffer"/> at which the data starts.</param>
    /// <remarks>See <see cref="TryEnqueuePointer(byte*, int, object)"/>.</remarks>
    public unsafe bool TryEnqueueArray(byte[] dataBuffer, int dataLength, object metadata, int dataOffset = 0)
    {
        // The first test also rejects a null array. A negative dataLength passes these checks and
        // is rejected later by TryEnqueuePointer.
        if (dataBuffer == null || dataLength > dataBuffer.Length)
            return false;
        // A negative offset is clamped to 0 rather than rejected, so the block is then taken from
        // the start of the array.
        if (dataOffset < 0)
            dataOffset = 0;
        // Keeps the copied range inside the array. With a 10-byte array, offset 4 and length 6 end
        // exactly at index 10 and pass, while offset 5 and length 6 need 11 bytes and return
        // false.
        if (dataOffset + dataLength > dataBuffer.Length)
            return false;

        // Pins the array so the garbage collector cannot move it during the copy. For an empty
        // array the fixed pointer is null, and TryEnqueuePointer returns false.
        fixed (byte* p = dataBuffer)
        {
            // Shift the pointer to accommodate the data offset
            byte* ptr = p + dataOffset;

            // Enqueue the data at the offset
            return TryEnqueuePointer(ptr, dataLength, metadata);
        }
    }

    /// <summary>
    /// See <see cref="TryEnqueueArray(byte[], int, object, int)"/>.
    /// </summary>
    /// <param name="dataBuffer">See <see cref="TryEnqueueArray(byte[], int, object, int)"/>.</param>
    /// <param name="dataLength">See <see cref="TryEnqueueArray(byte[], int, object, int)"/>.</param>
    /// <param name="dataOffset">See <see cref="TryEnqueueArray(byte[], int, object, int)"/>.</param>
    /// <returns>See <see cref="TryEnqueueArray(byte[], int, object, int)"/>.</returns>
    public bool TryEnqueueArrayNoState(byte[] dataBuffer, int dataLength, int dataOffset = 0)
    {
        // Enqueues with no attached object, using the same offset clamping and bounds checks.
        return TryEnqueueArray(dataBuffer, dataLength, null, dataOffset);
    }

    #endregion Enqueuing

    #region Reading

    /// <summary>
    /// Performs a peek operation to obtain data from the ring buffer but does not remove it (still allowing it to be peeked again if desired).
    /// </summary>
    /// <param name="dataBuffer">
    /// The destination pointer to write the raw data from the queue.
    /// </param>
    /// <param name="dataBufferLength">
    /// The number of bytes to write into the output buffer.
    /// To safely know how large your destination buffer must be, call 
    /// <see cref="PeekDataLength"/> first to obtain the correct buffer length.
    /// </param>
    /// <param name="metadata">
    /// The metadata object saved from when the data was enqueued.
    /// If there was no metadata object, this will be null.
    /// </param>
    /// <returns>
    /// The number of bytes written to the output buffer. If the value is -1, there was no data
    /// to read or something went wrong (e.g. buffer too small).
    /// </returns>
    public unsafe int PeekPointer(byte* dataBuffer, int dataBufferLength, out object metadata)
    {
        // A destination of zero or fewer bytes can never hold a block, because every stored block
        // has a positive length.
        if (dataBuffer == null || dataBufferLength <= 0)
        {
            metadata = null;
            return -1;
        }
        // Skips and discards any stale front records. The record returned stays at the front of
        // the queue, so a later peek or dequeue sees the same block.
        var m = PeekMetadata();
        // No valid record is left: either the queue is empty or every remaining block has been
        // overwritten.
        if (m == null)
        {
            metadata = null;
            return -1;
        }
        // A peek never copies part of a block. If the destination is smaller than the block,
        // nothing is copied. Unlike DequeuePointer, the record stays queued, so the caller can
        // retry with a buffer sized from PeekDataLength.
        if (dataBufferLength < m.Length)
        {
            Logger.LogError("The buffer is too small to hold the data. Call PeekDataLength before calling Peek to get the data length.", true);
            metadata = null;
            return -1;
        }
        // Copies m.Length bytes starting at the block's stored offset. Any count other than
        // exactly that many is treated as a failed read.
        int readCount = _ringBuffer.Peek(dataBuffer, dataBufferLength, m.Length, m.Offset);
        if (readCount != m.Length)
        {
            Logger.LogError("Failure reading data from buffer!", true);
            metadata = null;
            return -1;
        }
        // The attached object is returned only after a full, successful copy; every failure path
        // sets it to null.
        metadata = m.Payload;
        return readCount;
    }

    /// <summary>
    /// Performs a peek operation to obtain data from the ring buffer but does not remove it (still allowing it to be peeked again if desired).
    /// </summary>
    /// <param name="dataBuffer">
    /// The destination pointer to write the raw data from the queue.
    /// </param>
    /// <param name="dataBufferLength">
    /// The number of bytes to write into the output buffer.
    /// To safely know how large your destination buffer must be, call 
    /// <see cref="PeekDataLength"/> first to obtain the correct buffer length.
    /// </param>
    /// <returns>
    /// The number of bytes written to the output buffer. If the value is -1, there was no data
    /// to read or something went wrong (e.g. buffer too small).
    /// </returns>
    public unsafe int PeekPointerNoState(byte* dataBuffer, int dataBufferLength)
    {
        object metadata;
        // The attached object is thrown away here. The return value, and the side effect of
        // dropping stale records, match PeekPointer.
        return PeekPointer(dataBuffer, dataBufferLength, out metadata);
    }

    /// <summary>
    /// Performs a peek operation to obtain data from the ring buffer but does not remove it (still allowing it to be peeked again if desired).
    /// </summary>
    /// <param name="dataBuffer">
    /// The destination pointer to write the raw data from the queue in <see cref="IntPtr"/> format.
    /// </param>
    /// <param name="dataBufferLength">A
    /// The number of bytes to write into the output buffer.
    /// To safely know how large your destination buffer must be, call 
    /// <see cref="PeekDataLength"/> first to obtain the correct buffer length.
    /// </param>
    /// <param name="metadata">
    /// The metadata object saved from when the data was enqueued.
    /// If there was no metadata object, this will be null.
    /// </param>
    /// <returns>
    /// The number of bytes written to the output buffer. If the value is -1, there was no data
    /// to read or something went wrong (e.g. buffer too small).
    /// </returns>
    public unsafe int PeekIntPtr(IntPtr dataBuffer, int dataBufferLength, out object metadata)
    {
        // Same screening as PeekPointer, applied before the IntPtr cast.
        if (dataBuffer == IntPtr.Zero || dataBufferLength <= 0)
        {
            metadata = null;
            return -1;
        }
        return PeekPointer((byte*)dataBuffer, dataBufferLength, out metadata);
    }

    /// <summary>
    /// Performs a peek operation to obtain data from the ring buffer but does not remove it (still allowing it to be peeked again if desired).
    /// </summary>
    /// <param name="dataBuffer">
    /// The destination pointer to write the raw data from the queue in <see cref="IntPtr"/> format.
    /// </param>
    /// <param name="dataBufferLength">A
    /// The number of bytes to write into the output buffer.
    /// To safely know how large your destination buffer must be, call 
    /// <see cref="PeekDataLength"/> first to obtain the correct buffer length.
    /// </param>
    /// <returns>
    /// The number of bytes written to the output buffer. If the value is -1, there was no data
    /// to read or something went wrong (e.g. buffer too small).
    /// </returns>
    public int PeekIntPtrNoState(IntPtr dataBuffer, int dataBufferLength)
    {
        object metadata;
        return PeekIntPtr(dataBuffer, dataBufferLength, out metadata);
    }

    /// <summary>
    /// Performs a peek operation to obtain data from the ring buffer but does not remove it (still allowing it to be peeked again if desired).
    /// </summary>
    /// <param name="dataBuffer">
    /// The destination buffer to write the raw data from the queue.
    /// </param>
    /// <param name="metadata">
    /// The metadata object saved from when the data was enqueued.
    /// If there was no metadata object, this will be null.
    /// </param>
    /// <returns>
    /// The number of bytes written to the output buffer. If the value is -1, there was no data
    /// to read or something went wrong (e.g. buffer too small).
    /// </returns>
    public unsafe int PeekArray(byte[] dataBuffer, out object metadata)
    {
        // The whole array length is used as the destination size, so the array must be at least as
        // long as the next block. The return value tells how many leading bytes were filled.
        if (dataBuffer == null || dataBuffer.Length == 0)
        {
            metadata = null;
            return -1;
        }
        // The pinned pointer is valid only for the duration of the single PeekPointer call.
        fixed (byte* ptr = dataBuffer)
            return PeekPointer(ptr, dataBuffer.Length, out metadata);
    }

    /// <summary>
    /// Performs a peek operation to obtain data from the ring buffer but does not remove it (still allowing it to be peeked again if desired).
    /// </summary>
    /// <param name="dataBuffer">
    /// The destination buffer to write the raw data from the queue.
    /// </param>
    /// <returns>
    /// The number of bytes written to the output buffer. If the value is -1, there was no data
    /// to read or something went wrong (e.g. buffer too small).
    /// </returns>
    public int PeekArrayNoState(byte[] dataBuffer)
    {
        object metadata;
        return PeekArray(dataBuffer, out metadata);
    }

    /// <summary>
    /// Performs a peek operation and returns the length of the data stored within the ring buffer.
    /// </summary>
    /// <returns>
    /// The length of the next data entry within the buffer. If -1, the ring buffer is empty or
    /// there is no data to read.
    /// </returns>
    public int PeekDataLength()
    {
        // Returns the exact buffer size a peek or dequeue needs. Like HasData, it discards stale
        // front records on the way.
        var m = PeekMetadata();
        // -1 can mean "empty" because every stored length is positive.
        return (m == null) ? -1 : m.Length;
    }

    /// <summary>
    /// Performs a dequeue operation to obtain data from the ring buffer and removes it from the buffer.
    /// </summary>
    /// <param name="dataBuffer">
    /// The destination pointer to write the raw data from the queue.
    /// </param>
    /// <param name="dataBufferLength">
    /// The number of bytes to write into the output buffer.
    /// To safely know how large your destination buffer must be, call 
    /// <see cref="PeekDataLength"/> first to obtain the correct buffer length.
    /// </param>
    /// <param name="metadata">
    /// The metadata object saved from when the data was enqueued.
    /// If there was no metadata object, this will be null.
    /// </param>
    /// <returns>
    /// The number of bytes written to the output buffer. If the value is -1, there was no data
    /// to read or something went wrong (e.g. buffer too small).
    /// </returns>
    public unsafe int DequeuePointer(byte* dataBuffer, int dataBufferLength, out object metadata)
    {
        // This is checked before DequeueMetadata, so a bad destination does not cost the caller
        // the front block.
        if (dataBuffer == null || dataBufferLength <= 0)
        {
            metadata = null;
            return -1;
        }

        // Try to dequeue metadata. If there's none at all, it's highly possible that is because this is a ring buffer and
        // we're actually past the throwaway point with not enough space to fit data which is otherwise *technically* valid.
        // We should pop the stream metadata queue and see if it can be read. If it can't, we can return -1.

        var m = DequeueMetadata();
        // From here on the record is out of the queue, so every exit below returns it to the pool
        // through PopMetadata.
        if (m == null)
        {
            metadata = null;
            return -1;
        }

        // Unlike PeekPointer, a too-small destination costs the block. The record is already
        // dequeued, and PopMetadata with the default throwAway passes its attached object to the
        // discard callback. The bytes can no longer be reached through this queue, so call
        // PeekDataLength first to size the buffer.
        if (dataBufferLength < m.Length)
        {
            Logger.LogError("The buffer is too small to hold the data. Call PeekDataLength before calling Dequeue to get the data length.", true);
            metadata = null;
            PopMetadata(m);
            return -1;
        }

        // Bytes are copied out with the ring buffer's Peek at the stored offset; a dequeue removes
        // only the metadata record.
        int readCount = _ringBuffer.Peek(dataBuffer, dataBufferLength, m.Length, m.Offset);
        if (readCount != m.Length)
        {
            Logger.LogError("Failure reading data from buffer!", true);
            metadata = null;
            // A failed read is handled as a discarded block, so its attached object goes to the
            // callback.
            PopMetadata(m);
            return -1;
        }
        // The payload is read before the chunk goes back to the pool. Once returned, the chunk can
        // be handed out again by Get and overwritten by Assign.
        metadata = m.Payload;
        // throwAway is false because the attached object has gone to the caller, so a successful
        // dequeue never invokes the discard callback.
        PopMetadata(m, false);
        return readCount;
    }

    /// <summary>
    /// Performs a dequeue operation to obtain data from the ring buffer and removes it from the buffer.
    /// </summary>
    /// <param name="dataBuffer">
    /// The destination pointer to write the raw data from the queue.
    /// </param>
    /// <param name="dataBufferLength">
    /// The number of bytes to write into the output buffer.
    /// To safely know how large your destination buffer must be, call 
    /// <see cref="PeekDataLength"/> first to obtain the correct buffer length.
    /// </param>
    /// <returns>
    /// The number of bytes written to the output buffer. If the value is -1, there was no data
    /// to read or something went wrong (e.g. buffer too small).
    /// </returns>
    public unsafe int DequeuePointerNoState(byte* dataBuffer, int dataBufferLength)
    {
        object metadata;
        return DequeuePointer(dataBuffer, dataBufferLength, out metadata);
    }

    /// <summary>
    /// Performs a dequeue operation to obtain data from the ring buffer and removes it from the buffer.
    /// </summary>
    /// <param name="dataBuffer">
    /// The destination pointer to write the raw data from the queue in <see cref="IntPtr"/> format.
    /// </param>
    /// <param name="dataBufferLength">
    /// The number of bytes to write into the output buffer.
    /// To safely know how large your destination buffer must be, call 
    /// <see cref="PeekDataLength"/> first to obtain the correct buffer length.
    /// </param>
    /// <param name="metadata">
    /// The metadata object saved from when the data was enqueued.
    /// If there was no metadata object, this will be null.
    /// </param>
    /// <returns>
    /// The number of bytes written to the output buffer. If the value is -1, there was no data
    /// to read or something went wrong (e.g. buffer too small).
    /// </returns>
    public unsafe int DequeueIntPtr(IntPtr dataBuffer, int dataBufferLength, out object metadata)
    {
        // Same screening as DequeuePointer, applied before the IntPtr cast.
        if (dataBuffer == IntPtr.Zero || dataBufferLength <= 0)
        {
            metadata = null;
            return -1;
        }

        return DequeuePointer((byte*)dataBuffer, dataBufferLength, out metadata);
    }

    /// <summary>
    /// Performs a dequeue operation to obtain data from the ring buffer and removes it from the buffer.
    /// </summary>
    /// <param name="dataBuffer">
    /// The destination pointer to write the raw data from the queue in <see cref="IntPtr"/> format.
    /// </param>
    /// <param name="dataBufferLength">
    /// The number of bytes to write into the output buffer.
    /// To safely know how large your destination buffer must be, call 
    /// <see cref="PeekDataLength"/> first to obtain the correct buffer length.
    /// </param>
    /// <returns>
    /// The number of bytes written to the output buffer. If the value is -1, there was no data
    /// to read or something went wrong (e.g. buffer too small).
    /// </returns>
    public int DequeueIntPtrNoState(IntPtr dataBuffer, int dataBufferLength)
    {
        object metadata;
        return DequeueIntPtr(dataBuffer, dataBufferLength, out metadata);
    }

    /// <summary>
    /// Performs a dequeue operation to obtain data from the ring buffer and removes it from the buffer.
    /// </summary>
    /// <param name="dataBuffer">
    /// The destination buffer to write the raw data from the queue.
    /// </param>
    /// <param name="metadata">
    /// The metadata object saved from when the data was enqueued.
    /// If there was no metadata object, this will be null.
    /// </param>
    /// <returns>
    /// The number of bytes written to the output buffer. If the value is -1, there was no data
    /// to read or something went wrong (e.g. buffer too small).
    /// </returns>
    public unsafe int DequeueArray(byte[] dataBuffer, out object metadata)
    {
        // Uses the full array length as the destination size. If the array is shorter than the
        // next block, that block is discarded, as in DequeuePointer.
        if (dataBuffer == null || dataBuffer.Length == 0)
        {
            metadata = null;
            return -1;
        }
        fixed (byte* ptr = dataBuffer)
            return DequeuePointer(ptr, dataBuffer.Length, out metadata);
    }

    /// <summary>
    /// Performs a dequeue operation to obtain data from the ring buffer and removes it from the buffer.
    /// </summary>
    /// <param name="dataBuffer">
    /// The destination buffer to write the raw data from the queue.
    /// </param>
    /// <returns>
    /// The number of bytes written to the output buffer. If the value is -1, there was no data
    /// to read or something went wrong (e.g. buffer too small).
    /// </returns>
    public int DequeueArrayNoState(byte[] dataBuffer)
    {
        object metadata;
        return DequeueArray(dataBuffer, out metadata);
    }

    #endregion Reading

    #region Manipulation

    /// <summary>
    /// Clears all pending data in the ring buffer.
    /// </summary>
    public void Clear()
    {
        // The ring buffer is emptied first. Every queued record is then dequeued and returned
        // through PopMetadata with throwAway left true. As a result, the callback receives each
        // pending attached object, whether or not its bytes were still valid.
        _ringBuffer.Clear();
        while (_streamMetadataOrder.Count > 0)
            PopMetadata(_streamMetadataOrder.Dequeue());
    }

    #endregion Manipulation

    #region Helper Methods

    /// <summary>
    /// Peeks at the next available unflattened metadata.
    /// </summary>
    /// <returns>
    /// The next <see cref="QueuedChunk"/> in the queue, null if there is no data to read,
    /// or if there is no valid next metadata.
    /// </returns>
    QueuedChunk PeekMetadata()
    {
        // Walks the front of the queue. A record whose offset and token fail IsVersionValid
        // points at overwritten bytes, so it is dequeued and discarded with the callback, and the
        // loop tries the next one. Because records are in enqueue order, the first valid one is
        // the oldest readable block still queued.
        while (_streamMetadataOrder.Count > 0)
        {
            var m = _streamMetadataOrder.Peek();
            // The valid record is only peeked, not dequeued, so it stays at the front.
            if (_ringBuffer.IsVersionValid(m.Offset, m.Token))
                return m;
            // Dequeue removes the same record that Peek just returned.
            PopMetadata(_streamMetadataOrder.Dequeue());
        }
        return null;
    }

    /// <summary>
    /// Peeks at the next available unflattened metadata.
    /// </summary>
    /// <returns>
    /// The next <see cref="QueuedChunk"/> in the queue and removes it from the queue.  null if there is no data to read,
    /// or if there is no valid next metadata.
    /// </returns>
    QueuedChunk DequeueMetadata()
    {
        // Same walk as PeekMetadata, except each record is dequeued before it is checked. The
        // valid record returned is therefore no longer in the queue, and the caller is responsible
        // for returning it to the pool.
        while (_streamMetadataOrder.Count > 0)
        {
            var m = _streamMetadataOrder.Dequeue();
            if (_ringBuffer.IsVersionValid(m.Offset, m.Token))
                return m;
            // Stale records are discarded with the callback, just as in PeekMetadata.
            PopMetadata(m);
        }
        return null;
    }

    /// <summary>
    /// Checks whether there is valid metadata to read.
    /// </summary>
    /// <returns>True if there is valid data to read, false otherwise.</returns>
    bool CheckHasData()
    {
        // Relies on PeekMetadata, so checking for data also prunes stale records.
        return PeekMetadata() != null;
    }

    /// <summary>
    /// Pops a metadata value from flattening and pushes it back to the object pool.
    /// </summary>
    /// <param name="metadata">The metadata to flatten.</param>
    /// <param name="throwAway">Whether or not the metadata is discarded (discarded metadata is pushed out the delegate).</param>
    void PopMetadata(QueuedChunk metadata, bool throwAway = true)
    {
        // A null record is ignored, so no callback fires and nothing goes back to the pool.
        if (metadata == null)
            return;
        // The callback fires only for discards that carry a non-null attached object, so blocks
        // enqueued through the NoState overloads never trigger it.
        if (throwAway && _objectDequeuedDelegate != null && metadata.Payload != null)
            _objectDequeuedDelegate(metadata.Payload);
        // Every record goes back to the pool, whether it was discarded or handed to the caller.
        _streamMetadataPool.Return(metadata);
    }

    #endregion Helper Methods

    #region IDisposable Members

    /// <summary>
    /// Implements the <see cref="IDisposable"/> model.
    /// </summary>
    public void Dispose()
    {
        // Releases the ring buffer and pending records, then suppresses the finalizer because its
        // work is already done.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Implements the finalizer on the object.
    /// </summary>
    ~ByteStreamQueue()
    {
        // The finalizer passes false, so it only marks the object disposed; it does not call
        // Clear, the callback or the ring buffer's Dispose.
        Dispose(false);
    }

    /// <summary>
    /// Implements the <see cref="IDisposable"/> model.
    /// </summary>
    protected void Dispose(bool disposing)
    {
        // Makes every Dispose call after the first a no-op.
        if (_isDisposed)
            return;

        // If we're actually disposing (not finalizing) then let's... well, dispose. :)

        if (disposing)
        {
            // Clear runs before the ring buffer is disposed, so pending attached objects still
            // reach the discard callback during Dispose.
            Clear();
            if (_ringBuffer != null)
                _ringBuffer.Dispose();
        }
        _isDisposed = true;
    }

    #endregion IDisposable Members

    #region Swapping

    /// <summary>
    /// Swaps two ring buffer contents.
    /// </summary>
    /// <param name="l">The left buffer.</param>
    /// <param name="r">The right buffer.</param>
    /// <returns>True if successful, false otherwise.</returns>
    public static bool SwapContents(ByteStreamQueue l, ByteStreamQueue r)
    {
        // Nothing is swapped when either side is null. Passing the same instance for both swaps
        // each field with itself, which leaves it unchanged.
        if (l == null || r == null)
            return false;
        // The buffer, its pool and its metadata queue move together. Queued records hold offsets
        // and tokens that only the ring buffer they were written into can validate.
        MiscTools.Swap(ref l._ringBuffer, ref r._ringBuffer);
        MiscTools.Swap(ref l._streamMetadataPool, ref r._streamMetadataPool);
        MiscTools.Swap(ref l._streamMetadataOrder, ref r._streamMetadataOrder);
        // The discard callback and the disposed flag are not swapped. Each instance therefore
        // keeps its own callback, which now reports discards from the other instance's former
        // contents.
        return true;
    }

    #endregion Swapping

    /// <summary>
    /// The per-write metadata class used as a container for metadata that the user wants to save
    /// alongside the writes to the buffer.
    /// </summary>
    class QueuedChunk
    {
        /// <summary>
        /// The write index inside the buffer.
        /// </summary>
        public int Offset;

        /// <summary>
        /// The length of data committed to the buffer for this stream metadata entry.
        /// </summary>
        public int Length;

        /// <summary>
        /// The enqueue counter for this entry.
        /// </summary>
        public uint Token;

        /// <summary>
        /// User metadata to save.
        /// </summary>
        public object Payload;

        /// <summary>
        /// Initializes a stream metadata object.
        /// </summary>
        public QueuedChunk()
        {
        }

        /// <summary>
        /// Initializes or replaces stream object metadata.
        /// </summary>
        /// <param name="writeIndex">The write index inside the buffer.</param>
        /// <param name="length">The length of the data.</param>
        /// <param name="enqueueCounter">The enqueue counter for this entry.</param>
        /// <param name="metadata">User metadata to save.</param>
        public void Assign(int writeIndex, int length, uint enqueueCounter, object metadata)
        {
            // Overwrites every field, so a reused pooled chunk carries no values from its previous
            // block.
            Offset = writeIndex;
            Length = length;
            Token = enqueueCounter;
            Payload = metadata;
        }

        /// <summary>
        /// Despawns the object for pool return.
        /// </summary>
        public void ClearPayload()
        {
            // Called through the pool lambda set up in the constructor.
            Payload = null;
        }
    }
}
