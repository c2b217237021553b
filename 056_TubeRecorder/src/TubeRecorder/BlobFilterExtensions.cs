/*
 * Writes the blobs found by a blob filter into a byte ring buffer, one entry per blob made of a
 * header, its run-length blocks and reserved pixel space. Blobs that are invalid, have no pixels
 * or lie in lanes in waste mode are rolled back, and a full buffer stops the write for the
 * remaining blobs. Each written blob gets a background task that copies its pixels, finishes its
 * header and records defect areas under a lock shared by that call's tasks. Every blob releases
 * the inner result's counter once, by whichever path it takes. A merge task waits on that counter
 * and then fills and releases the returned result, so callers must wait on CompletelyWritten
 * before reading DefectAreas.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;

using Native;

using NLog;

using JalbeNix.Lanes;
using JalbeNix.ServiceRegistry;

using TubeContracts.Configuration;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;

using TubeSpeedAlgorithms;

using TubeSystem;

namespace TubeRecorder
{
    public static class BlobFilterExtensions
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        private static IDefectViewEnhancementSettings s_DefectViewEnhancementSettings;

        /// <summary>
        /// Returns as soon as the headers and run-length data are written; flags stays null unless
        /// at least one blob passes the validity and waste checks.
        /// </summary>
        public static DefectStreamInfo WriteDefectsToMemoryStream(this nqBlobFilter filters, List<BlobInfo> blobs, int regX, IExclusiveNativeSnapshotBuffer aLiveOriginal,
                                                                  IExclusiveNativeBuffer aFeatureMapByte, ByteRingBuffer dest, WasteOperationControl wasteStates, ILane[] lanes,
                                                                  bool wasteProcessingEnabled, int currentRepeatIndex, out FlagedMasks<nqDefectBlobFlags> flags)
        {
            // One partition only, so results always holds a single inner result.
            const int separateTasksForBlobFilter = 1;
            flags = null;
            // The counter of 1 is released by the merge task once every blob task has finished; -1
            // marks the start position as not yet set.
            var result = new DefectStreamInfo(-1, 1, dest);

            DefectStreamInfo[] results = new DefectStreamInfo[separateTasksForBlobFilter];

            // Since the blob filter is found after writing a block of data to the ring-buffer, we set the starting position
            // of this write operation manually so that all overlapping blobs are also written. Otherwise, the
            // current write operation would trigger the start and write pos of all merged blobs, which, however, would
            // yield and incorrect start and end positions for the remaining overlapping defects.
            long startWritePos = dest.WritePos;
            // startWritePos becomes streamStart, the base from which each DefectArea's
            // BlobHeaderOffset is measured.
            results[0] = WriteDefectsToMemoryStream(blobs, filters, regX, aLiveOriginal, aFeatureMapByte, dest, startWritePos, wasteStates,
                                                    lanes, wasteProcessingEnabled, currentRepeatIndex, ref flags);

            if (result.StartPos < 0)
            {
                result.StartPos = results[0].StartPos;
            }

            result.Size += results[0].Size;
            result.IgnoredBlobs += results[0].IgnoredBlobs;
            result.WrittenBlobs += results[0].WrittenBlobs;

            // Runs after the return, so DefectAreas stays null on the returned result until this
            // task has set it.
            Task.Run(() =>
                     {
                         if (DefectViewEnhancementSettings != null && DefectViewEnhancementSettings.GenerateDebugDefectAreaImages)
                         {
                             aLiveOriginal.ToBitmap().Save(Path.Combine(Directories.PathDebugDefectAreas,
                                                                        $"{currentRepeatIndex}.png"));
                         }

                         foreach (DefectStreamInfo item in results)
                         {
                             // Blocks until every per-blob task and every skipped blob has
                             // released the inner counter.
                             item.CompletelyWritten.WaitOne();
                             result.HasLargeDefect |= item.HasLargeDefect;
                             // Each area is re-added through Add, which recounts the areas that
                             // intersect no data-bearing area.
                             result.DefectAreaList.AddRange(item.DefectAreaList);

                             result.BlobHeaderOffsets.AddRange(item.BlobHeaderOffsets);
                         }

                         result.DefectAreas = new List<DefectArea>();
                         // Reading DefectAreas merges intersecting data-bearing areas into unions,
                         // so copying it into a list runs that merge once.
                         result.DefectAreas.AddRange(result.DefectAreaList.DefectAreas);
                         // Drops the working list, leaving only the merged DefectAreas.
                         result.DefectAreaList = null;
                         result.CompletelyWritten.Release();
                     });
            return result;
        }

        private static TubeContracts.Configuration.IDefectViewEnhancementSettings DefectViewEnhancementSettings
        {
            get
            {
                // Cached after the first lookup that yields settings of the right type; a null
                // result is looked up again on the next access.
                return s_DefectViewEnhancementSettings
                    ?? (s_DefectViewEnhancementSettings = ServiceExtensions.Settings[SettingsType.DefectViewEnhancement]
                                                              as IDefectViewEnhancementSettings);
            }
        }

        /// <summary>
        /// The result starts at the current write position, and its counter equals the filter's
        /// blob count so that each blob releases it once.
        /// </summary>
        private static DefectStreamInfo WriteDefectsToMemoryStream(List<BlobInfo> blobs, nqBlobFilter filter, int regX, IExclusiveNativeSnapshotBuffer aLiveOriginal,
                                                                   IExclusiveNativeBuffer aFeatureMapByte, ByteRingBuffer dest, long streamStart, WasteOperationControl wasteStates,
                                                                   ILane[] lanes, bool wasteProcessingEnabled, int currentRepeatIndex, ref FlagedMasks<nqDefectBlobFlags> flags)
        {
            long size = 0;
            // Created on the first blob that is kept and assigned to the out parameter at the same
            // time, so callers see null when every blob was skipped.
            FlagedMasks<nqDefectBlobFlags> localFlags = flags;

            // Blob numbers are 1-based for the filter, and blobs is indexed with blobNumber - 1,
            // so it must hold at least blobCount entries.
            int blobCount = filter.GetBlobCount();
            var result = new DefectStreamInfo(dest.WritePos, blobCount, dest);

            // Shared by all pixel tasks of this call to guard result.DefectAreaList.
            var defectAreasLock = new object();

            for (int blobNumber = 1; blobNumber <= blobCount; blobNumber++)
            {
                BlobInfo blobInfo = blobs[blobNumber - 1];
                // Rollback point that discards this blob's header and any data written after it.
                long headerOffset = dest.WritePos;
                RingBufferStructWriter<DefectHeaderV3> header = dest.GetWritePtr<DefectHeaderV3>();

                // A null writer means the header no longer fits in the ring buffer.
                if (header == null) //ring buffer overflow
                {
                    log.Warn("Rollmap RingBuffer is full. Skipping from blob {0}/{1} of repeat {2}.", blobNumber, blobCount, currentRepeatIndex);
                    // Releases once for each blob not yet handled, e.g. blobCount 10 at blobNumber
                    // 7 gives 4 releases and adds 4 ignored blobs.
                    for (int location = blobNumber; location <= blobCount; location++)
                    {
                        result.CompletelyWritten.Release();
                    }

                    // Only this partial entry is discarded; the commit keeps the blobs written
                    // before it.
                    dest.RollbackTo(headerOffset);
                    dest.Commit();
                    result.Size = dest.CalculateSize(result.StartPos, dest.WritePos);
                    result.IgnoredBlobs += blobCount - blobNumber + 1;
                    return result;
                }

                // Reuses the same header slot for the next blob while blobs are invalid or have no
                // pixels, advancing blobNumber inside the loop.
                while (!headerStruct(ref header.Data, blobInfo))
                {
                    result.CompletelyWritten.Release();
                    blobNumber++;
                    result.IgnoredBlobs++;
                    // Every remaining blob was invalid, so the reserved header is given back.
                    if (blobNumber > blobCount)
                    {
                        dest.RollbackTo(headerOffset);
                        dest.Commit();
                        result.Size = dest.CalculateSize(result.StartPos, dest.WritePos);
                        return result;
                    }

                    blobInfo = blobs[blobNumber - 1];
                }

                // A null lane array turns off the waste check entirely.
                if (lanes == null || !IsWaste(wasteStates, lanes, wasteProcessingEnabled, ref header.Data))
                {
                    if (localFlags == null)
                    {
                        flags = localFlags = new FlagedMasks<nqDefectBlobFlags>();
                    }

                    // The run-length data follows the header directly, and rlePos lets its written
                    // range be fetched as block pointers.
                    long rlePos = dest.WritePos;
                    int blocks = filter.ExtractRLECompressedHeaders(blobNumber, dest, ref size);
                    IRingBufferBlockPtrs rle = dest.AllocatedBlocks(rlePos, size);
                    // Reserves 3 bytes per defect pixel, e.g. 100 pixels take 300 bytes.
                    IRingBufferBlockPtrs pixels = dest.AllocateBlocks(header.Data.NumberOfDefectPixels * 3);

                    // No room for pixels: the rollback removes both the header and the run-length
                    // data, and the loop moves on to the next blob.
                    if (pixels == null)
                    {
                        dest.RollbackTo(headerOffset);
                        result.CompletelyWritten.Release();
                        result.IgnoredBlobs++;
                        log.Warn("Missed to write blob data to RLE buffer since ring buffer is full.");
                        continue;
                    }

                    // Only blobs that are kept get a header offset; these offsets are later read
                    // back to decode defect pixels.
                    result.BlobHeaderOffsets.Add(headerOffset);
                    result.WrittenBlobs++;
                    header.Data.SizeOfRLEBlocks = (int)size;
                    header.Data.NumberOfRLEBlocks = blocks;
                    header.Data.DefectFlags |= LaneErrorSizeCalculator.GetDefectSize(filter, header.Data.NumberOfDefectPixels, blobNumber);

                    // Pixel copying runs concurrently while the loop keeps writing later blobs, so
                    // each task only fills the blocks reserved for it here.
                    ExtractLivePixels(regX, (ExclusiveNativeSnapshotBuffer)aLiveOriginal, (ExclusiveNativeBuffer)aFeatureMapByte, dest, streamStart, currentRepeatIndex, localFlags, result,
                        header, blobInfo, defectAreasLock, blobNumber, headerOffset, rle, pixels);
                }
                else //blob is in a waste lane so we skip this blob
                {
                    // Waste-lane blob: the header is removed and the blob counts as ignored.
                    dest.RollbackTo(headerOffset);
                    result.CompletelyWritten.Release();
                    result.IgnoredBlobs++;
                }
            }

            // The commit happens before the tasks have finished, and their header changes arrive
            // only through Flush.
            dest.Commit();
            // Size is the distance in the ring buffer from the start position to the current write
            // position.
            result.Size = dest.CalculateSize(result.StartPos, dest.WritePos);
            return result;
        }

        /// <summary>
        /// Per-blob task that sets masks and pixel counts, copies pixels and records defect areas;
        /// its finally block always flushes the header and releases the counter, even if an
        /// exception is thrown.
        /// </summary>
        private static void ExtractLivePixels(int regX, ExclusiveNativeSnapshotBuffer aLiveOriginal, ExclusiveNativeBuffer aFeatureMapByte, ByteRingBuffer dest, 
            long streamStart, int currentRepeatIndex, FlagedMasks<nqDefectBlobFlags> flags, 
            DefectStreamInfo result, RingBufferStructWriter<DefectHeaderV3> header, BlobInfo blobInfo, object defectAreasLock, int blobNumber, long startPos, IRingBufferBlockPtrs rle, IRingBufferBlockPtrs pixels)
        {
            Task.Run(() =>
                     {
                         LaneImageMask onlyImageMask = MaskExtensions.ImageMaskFromRectangle(header.Data.Rect);
                         header.Data.LaneMask = onlyImageMask.LaneMask;
                         header.Data.ImageMask = (byte)onlyImageMask.ImageMask;

                         try
                         {
                             // The header keeps Right and Bottom, which lie past the blob, so 1 is
                             // subtracted to pass the last column and row, e.g. Left 10 and width
                             // 5 give x2 15 and a last column of 14.
                             nqBlobFilter.ExtractBlobDefectCompressed(rle, aFeatureMapByte, aLiveOriginal, regX,
                                 pixels, header.Data.x1, header.Data.y1, header.Data.x2 - 1, header.Data.y2 - 1, header.Data.NumberOfRLEBlocks, ref header.Data.NumberOfDefectPixelsStructured);

                             if (header.Data.NumberOfDefectPixelsStructured > 0)
                             {
                                 header.Data.DefectFlags |= nqDefectBlobFlags.dbfHasLivePixels; // do not remove. It needs to be nqDefectBlobFlag.LiveData to enable tube playback!
                                 blobInfo.DefectFlags |= (int)nqDefectBlobFlags.dbfHasLivePixels;
                             }

                             // Unstructured pixels only set the flag when a feature map was
                             // supplied.
                             if (aFeatureMapByte != null && header.Data.NumberOfDefectPixelsUnstructured > 0)
                             {
                                 header.Data.DefectFlags |= nqDefectBlobFlags.NoPixelData; // do not remove. It needs to be nqDefectBlobFlag.Grey to enable StructureView!
                                 blobInfo.DefectFlags |= (int)nqDefectBlobFlags.NoPixelData;
                             }

                             if (DefectViewEnhancementSettings != null)
                             {
                                 Rectangle rect = header.Data.Rect;
                                 if (DefectViewEnhancementSettings.IsEnhanceableRect(ref rect))
                                 {
                                     DefectViewEnhancementSettings.EnhanceRect(ref rect);
                                     // Clips the enlarged rectangle against the live image at
                                     // offset regX and skips it when nothing remains.
                                     if (aLiveOriginal.GetValidIntersection(ref rect, regX))
                                     {
                                         bool generateDebugImage = DefectViewEnhancementSettings.GenerateDebugDefectAreaImages;
                                         lock (defectAreasLock)
                                         {
                                             // Up to NumberOfBlobsToEnhancePerBlobFilter
                                             // non-intersecting areas keep pixel data (HasData
                                             // true). Beyond that limit, only blobs whose flags
                                             // match StoreDefectBordersFor are kept, as borders
                                             // without data.
                                             if (result.DefectAreaList.CountNotIntersecting 
                                                 < DefectViewEnhancementSettings.NumberOfBlobsToEnhancePerBlobFilter)
                                             {
                                                 var defectArea = new DefectArea()
                                                 {
                                                     EnhancedRect = rect,
                                                     BlobHeaderOffset = dest.CalculateSize(streamStart, startPos),
                                                     Header = header.Data,
                                                     HasData = true
                                                 };

                                                 result.DefectAreaList.Add(defectArea);
                                             }
                                             else if ((header.Data.DefectFlags & DefectViewEnhancementSettings.StoreDefectBordersFor)
                                                      != default)
                                             {
                                                 var defectArea = new DefectArea()
                                                 {
                                                     EnhancedRect = rect,
                                                     BlobHeaderOffset = dest.CalculateSize(streamStart, startPos),
                                                     Header = header.Data,
                                                     HasData = false
                                                 };

                                                 result.DefectAreaList.Add(defectArea);
                                             }
                                             else
                                             {
                                                 // No area was stored for this blob, so no debug
                                                 // image is written.
                                                 generateDebugImage = false;
                                             }
                                         }

                                         if (generateDebugImage)
                                         {
                                             var fileName = $"{currentRepeatIndex}.{blobNumber}.{rect.Left},{rect.Top},{rect.Width},{rect.Height}.png";
                                             // A 4-byte-per-pixel buffer sized to the clipped
                                             // rectangle.
                                             var aDebug = new ExclusiveNativeBuffer("ExtractLivePixels", rect.Width, rect.Height, 
                                                                                     4, false, false, true)
                                                          {
                                                              ColumnsInUse = rect.Width,
                                                              RowsInUse = rect.Height
                                                          };

                                             // Moves the rectangle into source coordinates by regX
                                             // before the live pixels are copied.
                                             rect.Offset(regX, 0);
                                             aLiveOriginal.GetRectangle(rect, aDebug.MemoryPtr);
                                             aDebug.ToBitmap().Save(Path.Combine(Directories.PathDebugDefectAreas, fileName));
                                         }
                                     }
                                 }
                                 else
                                 {
                                     // A rectangle that cannot be enhanced is still kept as a
                                     // border-only area when its flags match, and the defect is
                                     // marked as large either way.
                                     if ((header.Data.DefectFlags & DefectViewEnhancementSettings.StoreDefectBordersFor)
                                         != default)
                                     {
                                         DefectViewEnhancementSettings.EnhanceRect(ref rect);
                                         if (aLiveOriginal.GetValidIntersection(ref rect, regX))
                                         {
                                             var defectArea = new DefectArea()
                                             {
                                                 EnhancedRect = rect,
                                                 BlobHeaderOffset = dest.CalculateSize(streamStart, startPos),
                                                 Header = header.Data,
                                                 HasData = false
                                             };

                                             lock (defectAreasLock)
                                             {
                                                 result.DefectAreaList.Add(defectArea);
                                             }
                                         }
                                     }

                                     result.HasLargeDefect = true;
                                 }
                             }
                         }
                         finally
                         {
                             // Done in finally so that the shared flags, the flushed header and
                             // the counter are handled even when extraction throws.
                             flags.Or(header.Data.DefectFlags, onlyImageMask);
                             header.Flush();
                             // Releases this blob's share of the inner counter that the merge task
                             // waits on.
                             result.CompletelyWritten.Release();
                         }
                     });
        }

        /// <summary>
        /// Accepts only valid blobs with at least one defect pixel. Coordinates are stored as
        /// ushort, so they must lie between 0 and 65535.
        /// </summary>
        internal static bool headerStruct(ref DefectHeaderV3 headerStruct, BlobInfo blob)
        {
            if (blob.Valid && blob.DefectPixels > 0)
            {
                headerStruct.DefectFlags = (nqDefectBlobFlags)((int)nqDefectBlobFlags.dbfHeaderNotV0 | blob.DefectFlags);
                headerStruct.x1 = (ushort)(blob.Rect.Left);
                headerStruct.y1 = (ushort)(blob.Rect.Top);
                headerStruct.x2 = (ushort)(blob.Rect.Right);
                headerStruct.y2 = (ushort)(blob.Rect.Bottom);
                headerStruct.NumberOfDefectPixels = blob.DefectPixels;
                headerStruct.Version = 3;
                // HeaderSize records the marshalled size of the header struct.
                headerStruct.HeaderSize = (byte)Marshal.SizeOf(typeof(DefectHeaderV3));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps the blob's x1 to x2 span onto a lane range and asks the waste control whether those
        /// lanes are in waste mode.
        /// </summary>
        private static bool IsWaste(WasteOperationControl wasteStates, ILane[] lanes, bool wasteProcessingEnabled, ref DefectHeaderV3 header)
        {
            if (!wasteProcessingEnabled)
            {
                return false;
            }

            lanes.GetLaneRange(header.x1, header.x2, out int firstLane, out int lastLane);
            // A null waste control counts as not waste.
            return wasteStates?.InWasteMode(firstLane, lastLane) == true;
        }
    }
}
