using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using TubeInterop;
using Microsoft.Win32.SafeHandles;

namespace JalbeNix.Serialization.IO // 2013 05 30
{
	/// <summary>
	/// Write-only stream that copies caller bytes into a locked, page-aligned buffer and writes it
	/// to an unbuffered handle only in whole QueueSize blocks; Dispose pads the tail and trims the
	/// file back to Position.
	/// </summary>
	public class UnbufferedFileWriteStream : Stream
	{
		/// <summary>
		/// Cluster size per path root, filled once per root and shared by all instances; read and
		/// written only under s_ClusterSizeLock.
		/// </summary>
		static Dictionary<string, uint> clusterSize = new Dictionary<string, uint>();
		static object s_ClusterSizeLock = new object();

		// FILE_FLAG_NO_BUFFERING, which has no FileOptions member
		private const FileOptions FileFlagNoBuffering = (FileOptions)0x20000000;

		/// <summary>
		/// Forces synchronous unbuffered writes whatever options the caller passes;
		/// numberOfHardwareBuffers sets how many hardware-sized blocks the queue holds.
		/// </summary>
		public static Stream OpenSequentialStream(string path, int numberOfHardwareBuffers, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share, System.IO.FileOptions options)
		{
			// this is a minimum.
			if (numberOfHardwareBuffers < 1) throw new ArgumentException("numberOfHardwareBuffers must be greater than zero", "numberOfHardwareBuffers");

			// writes are synchronous, and go straight to disk without the system cache
			options &= ~FileOptions.Asynchronous;

			// Off Windows there is no kernel32: a plain FileStream with a buffer of the queue's size.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				return new FileStream(path, mode, access, share, numberOfHardwareBuffers * 4096, options);
			}

			// An unbuffered handle accepts only sector-aligned sizes and buffers, which is why
			// every write goes through the aligned queue.
			options |= FileFlagNoBuffering;

			uint HardwareBufferSize = 4096;

			// The key is the root of the full path, so relative paths on one drive share a cache
			// entry.
			string driveLetter = Path.GetPathRoot(Path.GetFullPath(path));

			if (string.IsNullOrWhiteSpace(driveLetter))
			{
				throw new ArgumentException(string.Format("Cant determine path root volumen for parameter 'path' with value of {0}", path));
			}

			lock (s_ClusterSizeLock)
			{
				if (!clusterSize.ContainsKey(driveLetter))
				{
					uint sectorsPerCluster, bytesPerSector, featureCNT, clusters;

					// API error checking here 
					if (!Kernel32.GetDiskFreeSpace(driveLetter, out sectorsPerCluster, out bytesPerSector, out featureCNT, out clusters))
					{
						int lastWin32Error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
						throw new System.IO.IOException(GetMessage(lastWin32Error), MakeHrFromErrorCode(lastWin32Error));
					}

					// Cluster size is bytes per sector times sectors per cluster, e.g. 512 * 8 =
					// 4096; it is a multiple of the sector size, so writes of that size stay
					// aligned.
					featureCNT = bytesPerSector * sectorsPerCluster;
					clusterSize.Add(driveLetter, featureCNT);
				}

				HardwareBufferSize = clusterSize[driveLetter];
			}

			// CreateFile HANDLE
			var handle = Kernel32.CreateFile(path, access, share, 0, mode, (int)options, IntPtr.Zero);

			// Both zero and -1 are treated as a failed open.
			if (handle.ToInt64() == 0 || handle.ToInt64() == -1)
			{
				int lastWin32Error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
				throw new System.IO.IOException(GetMessage(lastWin32Error), MakeHrFromErrorCode(lastWin32Error));
			}

			// The initializer runs after the constructor, so QueueSize is computed from the field
			// default of 4096; the count is scaled so QueueSize stays a multiple of the cluster size.
			UnbufferedFileWriteStream unbufferedFileWriteStream = new UnbufferedFileWriteStream(handle, numberOfHardwareBuffers * Math.Max(1, (int)HardwareBufferSize / 4096))
			{
				filePath = path,
				HardwareBufferSize = (int)HardwareBufferSize
			};

			// create the file stream 
			return unbufferedFileWriteStream;
		}

		public string FilePath { get { return filePath; } }

		private IntPtr fileHandle;

		public readonly int QueueSize;
		private UIntPtr queuePtr;
		private int queueBytesWritten = 0;
		private int queueBytesCount = 0;
		private long queueBytesTotal = 0;

		private string filePath;
		
		/// <summary>
		/// Used as the padding granularity in Dispose; the padding math needs a power of two.
		/// </summary>
		int HardwareBufferSize = 4096;

		private UnbufferedFileWriteStream(IntPtr fileHandle, int numberOfHardwareBuffers)
		{
			// the queue size
			this.QueueSize = numberOfHardwareBuffers * this.HardwareBufferSize;
			this.fileHandle = fileHandle;

			// allocate and lock the aligned buffer
			queuePtr = Kernel32.VirtualAlloc(UIntPtr.Zero, (UIntPtr)QueueSize, Kernel32.AllocationType.COMMIT | Kernel32.AllocationType.RESERVE, Kernel32.MemoryProtection.READWRITE);
			Kernel32.VirtualLock(queuePtr, (UIntPtr)QueueSize); // Force it into physical memory
			queueBytesCount = 0;
		}

		#region error handling
		private static string GetMessage(int errorCode) 
		{
			System.Text.StringBuilder messageBuffer = new System.Text.StringBuilder(512);
			if (Kernel32.FormatMessage((uint)(Kernel32.FormatMessageFlags.IGNORE_INSERTS | Kernel32.FormatMessageFlags.FROM_SYSTEM | Kernel32.FormatMessageFlags.ARGUMENT_ARRAY), new HandleRef(null, IntPtr.Zero), errorCode, 0, messageBuffer, messageBuffer.Capacity, IntPtr.Zero) != 0)
			{
				return messageBuffer.ToString();
			}
			return "Unknown Error";
		}

		private static int MakeHrFromErrorCode(int errorCode) 
		{
			// Builds a Win32-facility HRESULT (0x80070000 | code), e.g. error 5 gives 0x80070005.
			return (-2147024896 | errorCode);
		}
		#endregion

		/// <summary>
		/// Bytes stay in the queue until it is full; only full QueueSize blocks reach the disk
		/// here, the remainder waits for Dispose.
		/// </summary>
		public override unsafe void Write(byte[] array, int offset, int nNumberOfBytesToWrite) 
		{
			// can write non-aligned memory with this, thanks to a local aligned buffer & memcpy
			// we write chunks until we reach the nNumberOfBytesToWrite threshold

			if (array.Length == 0 || nNumberOfBytesToWrite == 0)
			{
				// A zero count returns before the range check, so an invalid offset is not
				// reported then.
				return;
			}

			// sanity check
			if (offset + nNumberOfBytesToWrite > array.Length)
			{
				throw new ArgumentException("offset + count > array.Length");
			}

			// pin the handle
			fixed (byte* pArray = array) 
			{
				// cursor into the source buffer
				byte* pSrc = pArray + offset;

				// continue memcpy/write until all the bytes are written
				while (nNumberOfBytesToWrite > 0)
				{
					// calculate how many bytes we can write to the queue. It either fills the queue to the brim or finishes nNumberOfBytesToWrite to get to 0. 
					// queueBytesCount = bytes in current queue
					int writeSize = Math.Min(nNumberOfBytesToWrite, QueueSize - queueBytesCount);

					// copy that amount to the queue
					Buffer.MemoryCopy(pSrc, (void*)((long)queuePtr + queueBytesCount), writeSize, writeSize);
					// advance the counters
					queueBytesCount += writeSize;
					// Counts every accepted byte; Position and the final file length come from
					// this.
					queueBytesTotal += writeSize;
					// advance the pointer
					pSrc += writeSize;
					// reflect how many are left to write
					nNumberOfBytesToWrite -= writeSize;
					// A failed or short write throws with the queue still full, so the queued data
					// is not written again.
					if (queueBytesCount == QueueSize) 
					{
						// flush!
						uint actuallyWritten;
						bool bWriteSuccess = Kernel32.WriteFile(fileHandle, queuePtr, (uint)QueueSize, out actuallyWritten, IntPtr.Zero);
						if (!bWriteSuccess || (ulong)QueueSize != actuallyWritten) 
						{
							int lastError = Marshal.GetLastWin32Error();
							throw new System.IO.IOException(GetMessage(lastError), MakeHrFromErrorCode(lastError));
						}
						// since we know we cannot write duplicates, we can reset to 0
						queueBytesCount = 0;
						// keep track of how many bytes written, so in close we can figure out the amount of padding+size to adjust with
						queueBytesWritten += QueueSize;
					}
				}
			}
		}

		#region Non-Supported Methods
		public override IAsyncResult BeginWrite(byte[] array, int offset, int numBytes, AsyncCallback userCallback, object stateObject)
		{
			throw new NotSupportedException("Method IAsyncResult BeginWrite(byte[] array, int offset, int numBytes, AsyncCallback userCallback, object stateObject) is not supported by this implementation.");
		}

		public override IAsyncResult BeginRead(byte[] array, int offset, int numBytes, AsyncCallback userCallback, object stateObject)
		{
			throw new NotSupportedException("Method  IAsyncResult BeginRead(byte[] array, int offset, int numBytes, AsyncCallback userCallback, object stateObject) is not supported by this implementation.");
		}

		public override void EndWrite(IAsyncResult asyncResult)
		{
			throw new NotSupportedException("Method void EndWrite(IAsyncResult asyncResult) is not supported by this implementation.");
		}

		public override int EndRead(IAsyncResult asyncResult)
		{
			throw new NotSupportedException("Method int EndRead(IAsyncResult asyncResult) is not supported by this implementation.");
		}

		/// <summary>
		/// Nothing can be forced out early because partial blocks cannot be written unbuffered;
		/// data reaches disk only on a full queue or in Dispose.
		/// </summary>
		public override void Flush()
		{
			// no-op!
		}

		public override System.Threading.Tasks.Task FlushAsync(System.Threading.CancellationToken cancellationToken)
		{
			throw new NotSupportedException("Method Task FlushAsync(CancellationToken cancellationToken) is not supported by this implementation.");
		}

		public override void WriteByte(byte value)
		{
			throw new NotSupportedException("Method void WriteByte(byte value) is not supported by this implementation.");
		}

		public override System.Threading.Tasks.Task WriteAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken)
		{
			throw new NotSupportedException("Method Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) is not supported by this implementation.");
		}

		public override System.Threading.Tasks.Task<int> ReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken)
		{
			throw new NotSupportedException("Method Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) is not supported by this implementation.");
		}

		public override System.Threading.Tasks.Task CopyToAsync(System.IO.Stream destination, int bufferSize, System.Threading.CancellationToken cancellationToken)
		{
			throw new NotSupportedException("Method Task CopyToAsync(Stream destination, int bufferSize, CancellationToken cancellationToken) is not supported by this implementation.");
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new NotSupportedException("Method long Seek(long offset, SeekOrigin origin) is not supported by this implementation.");
		}

		public override long Position 
		{
			get 
			{
				// Reports bytes accepted, including those still waiting in the queue.
				return queueBytesTotal;
			}
			set 
			{
				throw new NotSupportedException("Property method long Position.set is not supported by this implementation.");
			}
		}

		public override int Read(byte[] array, int offset, int count) 
		{
			throw new NotSupportedException("Method int Read(byte[] array, int offset, int count) is not supported by this implementation.");
		}

		public override int ReadByte()
		{
			throw new NotSupportedException("Method int ReadByte() is not supported by this implementation.");
		}

		public override bool CanRead
		{
			get { return false; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override long Length
		{
			get { throw new NotSupportedException("Property method long Length.get is not supported by this implementation."); }
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("Method void SetLength(long value) is not supported by this implementation.");
		}

		/// <summary>
		/// Guards against writing the tail and freeing the buffer twice when Dispose is called
		/// again.
		/// </summary>
		bool IsClosed = false;
		protected override void Dispose(bool disposing) 
		{
			// to close the buffered write stream, all we need to do is make sure we:
			// write any extra bytes that we have that are not in N sized blocks the disk writes.
			// account for that with SetEndOfFile to get back to the proper size of the file, 
			// the non-last portions of the write have been flushed during write, so we are ready to close the file handle

			// if queueBytesTotal > queueBytesWritten, then we have bytes left to flush in the buffer that arent sized write-compatible, we have to pad that and tell windows to truncate the difference
			// if not, we're done with the file, we're write-compatible

			if (!IsClosed) 
			{
				// pad the last write to HardwareBufferSize. We dont ever want to write a smaller buffer, we need to hit disk write-boundaries.

				// if we have any extra stuff to write, pad out the queue
				// else, we dont even flush the last write because its already flushed
				int toWrite = queueBytesTotal > queueBytesWritten ? (queueBytesCount | HardwareBufferSize - 1) + 1 : 0;

				// the padding to truncate off again, so the file ends at queueBytesTotal
				int resizeBytes = queueBytesTotal > queueBytesWritten ? toWrite - queueBytesCount : 0;

				// The bytes past queueBytesCount in the queue are leftovers from earlier blocks
				// and only serve as padding.
				if (toWrite > 0)
				{
					uint actuallyWritten;
					bool bWriteSuccess = Kernel32.WriteFile(fileHandle, queuePtr, (uint)toWrite, out actuallyWritten, IntPtr.Zero);

					if (!bWriteSuccess || (ulong)toWrite != actuallyWritten)
					{
						int lastError = Marshal.GetLastWin32Error();
						throw new System.IO.IOException(GetMessage(lastError), MakeHrFromErrorCode(lastError));
					}
				}

				// we will seek in the second CreateFile
				Kernel32.SetEndOfFile(fileHandle);

				// Close the handle opened in the constructor to the file
				Kernel32.CloseHandle(fileHandle);
				// Set before the buffer is freed and the file reopened, so a failure after this
				// point is not retried on a later Dispose.
				IsClosed = true;

				// Release and unlock the buffer
				if (queuePtr != (UIntPtr)0)
				{
					Kernel32.VirtualUnlock(queuePtr, (UIntPtr)QueueSize);
					Kernel32.VirtualFree(queuePtr, (UIntPtr)0, Kernel32.FreeType.RELEASE);
					queuePtr = (UIntPtr)0;
				}

				// reopen the file without the unbuffered flag to truncate the padding, since an unbuffered handle only writes whole sectors
				if (resizeBytes > 0)
				{
					// A second, normally buffered handle is needed because the unbuffered one was
					// closed and cannot end the file mid-sector.
					var flSuccess = Kernel32.CreateFile(filePath, Kernel32.EFileAccess.GenericWrite, Kernel32.EFileShare.Write, IntPtr.Zero, Kernel32.ECreationDisposition.OpenExisting, Kernel32.EFileAttributes.Normal, IntPtr.Zero);
					if (flSuccess.IsInvalid)
					{
						int lastError = Marshal.GetLastWin32Error();
						throw new System.IO.IOException(GetMessage(lastError), MakeHrFromErrorCode(lastError));
					}

					long resizer = -resizeBytes;
					long plHighPart;

					// Moves back from the end by the padding length so SetEndOfFile cuts the file
					// at the true data length.
					Kernel32.SetFilePointerEx(flSuccess, resizer, out plHighPart, Kernel32.MoveMethod.End);

					if (!Kernel32.SetEndOfFile(flSuccess))
					{
						int lastError = Marshal.GetLastWin32Error();
						throw new System.IO.IOException(GetMessage(lastError), MakeHrFromErrorCode(lastError));
					}

					// close it
					flSuccess.Close();
				}
			}

			base.Dispose(disposing);
		}
		#endregion
	}
}
