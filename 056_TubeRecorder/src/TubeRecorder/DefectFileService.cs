/*
 * Keeps a roll's defect storage file and a companion event file in step with an in-memory defect
 * and bookmark model, and routes every public call either straight to its private counterpart or
 * through an async event queue. Initialize must run first: it resolves the services and settings,
 * decides from the licences whether data may be stored, and creates the model and performance
 * measures. OpenDefectStorageFileWrite opens both files, and the Add, Remove and Reset calls then
 * change the file or the model and set m_invalidated. Flush saves headers and event data once the
 * configured interval has passed, and Close saves a final time and releases both files.
 */
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeRecorder.DefectFile;
using TubeSystem.Objects;
using TubeSystem.Objects.Bookmarks;

namespace TubeRecorder
{
    public class DefectFileService : IInitializableService
    {
        public ServiceType ServiceType => ServiceType.DefectFile;

        /// <summary>
        /// Null until OpenDefectStorageFileWrite runs, and null again after Close.
        /// </summary>
        public nqDefectFile DefectFile => m_defectFile;
        public DefectsData DefectsData => m_defectsData;
        /// <summary>
        /// Created in Initialize with a ring buffer of RLEBufferSize bytes backed by a file in the
        /// temp directory; it is not read or written anywhere in this class.
        /// </summary>
        public ByteRingBuffer DefectDataBuffer;

        /// <summary>
        /// False while no file is open, so callers need not check IsFileOpen first.
        /// </summary>
        public bool HasReferenceImage => m_defectFile != null ? m_defectFile.NumberOfReferenceEntries > 0 : false;
        public bool IsFileOpen => m_defectFile != null;

        private readonly long RLEBufferSize = 1L << 30; // 1024 MiB

        private nqDefectFile m_defectFile;
        private IRollSettings m_RollSettings;
        private IRollMapSettings m_RollMapSettings;
        private ILaneService m_LaneService;
        private ILicenseService m_LicenseService;
        private IPharmaService m_PharmaService;
        private IAsyncEventQueueService m_AsyncEventQueueService;
        private DefectsData m_defectsData;
        /// <summary>
        /// Dirty flag set by each mutating call and cleared by FlushInternal, so a flush writes
        /// nothing when no change has happened since the last save.
        /// </summary>
        private bool m_invalidated = false;
        /// <summary>
        /// Decided once in Initialize from the licences; when false, Save writes neither headers
        /// nor event data.
        /// </summary>
        private bool m_storeDefectsData;
        private string m_eventFilePath;
        /// <summary>
        /// Set when the object is created, so the first timed flush waits a full interval after
        /// construction rather than running at once.
        /// </summary>
        private DateTime m_lastFlush = DateTime.Now;
        /// <summary>
        /// Flush interval in seconds taken from the roll map settings: negative turns timed
        /// flushing off, zero saves on every Flush that has pending changes.
        /// </summary>
        private int m_FlushInterval;
        private FileStream m_eventFile;
        /// <summary>
        /// Read on each call by Exec and ExecWait, so a change to AsyncRollmapWriting affects every
        /// call made after it, while calls already queued stay queued.
        /// </summary>
        private bool m_Async;

        /// <summary>
        /// True only once every dependency resolved in Initialize is non-null; a caller that sees
        /// false can call Initialize again to retry.
        /// </summary>
        public bool Initialized =>
            m_RollSettings != null &&
            m_LicenseService != null &&
            m_RollMapSettings != null &&
            m_performanceMonitoring != null &&
            m_LaneService != null &&
            m_PharmaService != null &&
            m_AsyncEventQueueService != null;

        private PerformanceMonitoring.PerformanceMonitoringService m_performanceMonitoring;

        private PerformanceMonitoring.IMeasure
            m_defectEntryWriteMeasure,
            m_defectEntryWrittenBytes,
            m_defectHeaderWriteMeasure,
            m_defectHeaderWrittenBytes;

        public DefectFileService()
        {
            this.Register();
        }
        /// <summary>
        /// Erzeugt eine Fehlerdatei mit der maximalen Anzahl an Einträgen aus den Rolleneinstellungen.
        /// </summary>
        /// <remarks>
        /// API
        /// </remarks>
        /// <param name="defectFilm"></param>
        public void OpenDefectStorageFileWrite(string defectFilm)
        {
            // Runs through ExecWait, so in async mode the open is queued like the other calls and
            // is not run directly on the calling thread.
            ExecWait(() =>
            {
                // The name is split from its extension and folder, and the nqDefectFile builds its
                // own file names from these parts.
                string filename = Path.GetFileNameWithoutExtension(defectFilm);
                string dir = Path.GetDirectoryName(defectFilm);
                Directory.CreateDirectory(dir); // ensure directory even if it already exists.

                // The capacity is the roll's maximum number of defect storage entries, and the
                // file gets one lane column per lane reported by the lane service.
                m_defectFile = new nqDefectFile(
                    dir,
                    filename,
                    (uint)m_RollSettings.MaxDefectStorageEntriesPerRoll,
                    (uint)m_LaneService.LaneCount,
                    0, 0, null);
                // The event file sits next to the defect file under the same base name, with the
                // extension changed to .tbp.
                m_eventFilePath = Path.Combine(m_defectFile.FilePath, Path.ChangeExtension(m_defectFile.FileName, ".tbp"));
                // FileMode.Create truncates any existing event file, so data from an earlier run
                // under the same name is overwritten.
                m_eventFile = new FileStream(m_eventFilePath, FileMode.Create);
            });
        }
        /// <summary>
        /// Schließt den Fehlerspeicher.
        /// </summary>
        /// <remarks>
        /// API
        /// </remarks>
        public void Close()
        {
            ExecWait(() =>
            {
                CloseInternal();
            });
        }
        /// <summary>
        /// Speichert Header und Bookmarks.
        /// </summary>
        private void Save()
        {
            // Does nothing while no file is open or while the licences do not allow storing defect
            // data.
            if (m_defectFile != null && m_storeDefectsData)
            {
                m_defectHeaderWriteMeasure.StartMeasure();
                // Byte count is the header update size plus the size of the whole event file
                // rewritten by SaveData; both are timed together as one header write.
                long written = m_defectFile.UpdateHeaders() + SaveData();
                m_defectHeaderWriteMeasure.StopMeasure();
                m_defectHeaderWrittenBytes.AddMeasure(written);
            }
        }
        /// <summary>
        /// Flusht den Defektfilefuffer auf die Festplatte.
        /// </summary>
        public void Flush()
        {
            Exec(() =>
            {
                FlushInternal();
            });
        }

        private long SaveData()
        {
            // Rewinds and writes the complete model every time instead of appending, so the event
            // file always holds one full snapshot.
            m_eventFile.Position = 0;
            m_defectsData.SaveData(m_eventFile);
            // Cuts off the remains of a longer earlier snapshot; for example, if the file held
            // 1000 bytes and the new data is 800, its length becomes 800.
            if (m_eventFile.Length > m_eventFile.Position) m_eventFile.SetLength(m_eventFile.Position);
            m_eventFile.FlushAsync();
            // After the truncation Position equals the snapshot length, and that value is returned
            // as the number of bytes written.
            return m_eventFile.Position;
        }
        /// <summary>
        /// Bereinigt die Bookmarks und Error-Positions, incase of RMI (Reel Manual Inspect)
        /// </summary>
        /// <param name="repeat"></param>
        public void ResetToRepeat(int repeat)
        {
            Exec(() =>
            {
                ResetToRepeatInternal(repeat);
            });
        }
        /// <summary>
        /// Setzt eine Referenzposition in den Fehlerspeicher.
        /// </summary>
        /// <param name="aCurrentProcessedLine"></param>
        /// <param name="aCurrentRepeatNumber"></param>
        /// <param name="aRegQualityReference"></param>
        /// <param name="aReferenceBuffer"></param>
        /// <param name="aReferenceProcessedLine"></param>
        /// <param name="aReferenceRepeatNumber"></param>
        /// <param name="aTotalNumberOfUsedPixels"></param>
        /// <remarks>
        /// API
        /// </remarks>
        public void AddReferenceEntry(ulong aCurrentProcessedLine, ulong aCurrentRepeatNumber,
           double aRegQualityReference, IExclusiveNativeBuffer aReferenceBuffer, ulong aReferenceProcessedLine,
            ulong aReferenceRepeatNumber, uint aTotalNumberOfUsedPixels)
        {
            Exec(() =>
            {
                AddReferenceEntryInternal(aCurrentProcessedLine, aCurrentRepeatNumber, aRegQualityReference, aReferenceBuffer, aReferenceProcessedLine,
            aReferenceRepeatNumber, aTotalNumberOfUsedPixels);
            });
        }
        /// <summary>
        /// Setzt eine Fehlerposition in den Fehlerspeicher.
        /// </summary>
        /// <param name="aCurrentProcessedLine"></param>
        /// <param name="aCurrentRepeatNumber"></param>
        /// <param name="aNotInspectedRepeatCount"></param>
        /// <param name="aRegX"></param>
        /// <param name="aRegY"></param>
        /// <param name="aRegQualityDefect"></param>
        /// <param name="aLiveOriginal"></param>
        /// <param name="sizes"></param>
        /// <param name="rectanglesToStore"></param>
        /// <param name="type"></param>
        /// <param name="blobData"></param>
        /// <param name="inspectionResult"></param>
        /// <remarks>
        /// API
        /// </remarks>
        public void AddInspectionEntry(ulong aCurrentProcessedLine, ulong aCurrentRepeatNumber,
            int aNotInspectedRepeatCount, int aRegX, int aRegY, double aRegQualityDefect,
            IExclusiveNativeSnapshotBuffer aLiveOriginal, ILaneDefectSizeClassification sizes, IEnumerable<DefectAreaHeaderV3> rectanglesToStore,
            InspectionDefectType type, IDefectStreamInfo blobData, IInspectionResult inspectionResult, ILaneImageDefectMatrix defectMatrix)
        {
            Exec(() =>
            {
                AddInspectionEntryInternal(aCurrentProcessedLine, aCurrentRepeatNumber, aNotInspectedRepeatCount, aRegX, aRegY,
            aRegQualityDefect, aLiveOriginal, sizes, rectanglesToStore, type, blobData,
            inspectionResult, defectMatrix);
            });
        }
        /// <summary>
        /// Setzt ein Lane-Inspection Bookmark in den Fehlerspeicher.
        /// </summary>
        /// <param name="laneNumber"></param>
        /// <param name="enabled"></param>
        /// <remarks>
        /// API
        /// </remarks>
        public void AddLaneInspectionBookmark(int laneNumber, bool enabled)
        {
            Exec(() =>
            {
                AddLaneInspectionBookmarkInternal(laneNumber, enabled);
            });
        }
        /// <summary>
        /// Setzt einen hinzugefügten Eintrag ins DefectFile
        /// </summary>
        /// <param name="bookmark"></param>
        public void AddBookmark(ICustomizableBookmark bookmark)
        {
            Exec(() =>
            {
                AddBookmarkInternal(bookmark);
            });
        }

        /// <summary>
        /// liest alle Bookmarks an einer Laufnummere aus.
        /// </summary>
        /// <param name="repeatIndex"></param>
        /// <returns></returns>
        public ICustomizableBookmark[] GetBookmarks(int repeatIndex)
        {
            // Filled inside the action; in async mode it holds the bookmarks only if ExecWait
            // returns after the queued action has run.
            ICustomizableBookmark[] result = null;
            ExecWait(() =>
            {
                result = GetBookmarksInternal(repeatIndex);
            });
            return result;
        }
        /// <summary>
        /// Entfernt ein Bookmark aus dem DefectFile.
        /// </summary>
        /// <param name="bookmark"></param>
        public void RemoveBookmark(ICustomizableBookmark bookmark)
        {
            Exec(() =>
            {
                // Identifies the bookmark to remove by its repeat index and type, not by object
                // reference.
                RemoveBookmarkInternal(bookmark.RepeatIndex, bookmark.Type);
            });
        }
        /// <summary>
        /// Setzt einen Inspektionsfehler ins DefectFile
        /// </summary>
        /// <param name="laneNumber"></param>
        /// <param name="laneWasteState"></param>
        /// <param name="errorSize"></param>
        /// <param name="defectMatrix"></param>
        public void AddInspectionDefect(int laneNumber, WasteState laneWasteState, LaneDefectSize errorSize, ILaneImageDefectMatrix defectMatrix, bool suppressNotifyUpdate = false)
        {
                Exec(() =>
                {
                    AddInspectionDefectInternal(laneNumber, laneWasteState, errorSize, defectMatrix, suppressNotifyUpdate);
                });
        }
        /// <summary>
        /// Setzt einen Featurefehler in das DefectFile.
        /// </summary>
        /// <param name="defectTypes"></param>
        /// <param name="defectMatrix"></param>
        public void AddFeatureDefectsOnCurrentPosition(InspectionDefectType defectTypes, ILaneImageDefectMatrix defectMatrix)
        {
            Exec(() =>
            {
                AddFeatureDefectsInternal(defectTypes, defectMatrix);
            });
        }
        /// <summary>
        /// Setzt einen Webfehler (Kantenspitzen) in das Defectfile.
        /// </summary>
        /// <param name="webWaste"></param>
        public void AddWebWaste(WasteState webWaste)
        {
            Exec(() =>
            {
                AddWebWasteInternal(webWaste);
            });
        }
        /// <summary>
        /// Setzt eine Inspektionsbookmarks ein. Mit on = false wird zusätzlich der Waste aller Lanes beendet.
        /// </summary>
        /// <param name="repeatNumber"></param>
        /// <param name="on"></param>
        /// <remarks>
        /// API
        /// </remarks>
        public void AddNewInspectionBookmark(double repeatNumber, bool on)
        {
            Exec(() =>
            {
                AddNewInspectionBookmarkInternal(repeatNumber, on);
            });
        }
        /// <summary>
        /// Aktualisiert alle errors (Fehler ala Messer und Webfehler) die noch seit der letzten Aktualisierung gefunden wurden.
        /// </summary>
        public void UpdateAllToMaximum()
        {
            Exec(() =>
            {
                UpdateAllToMaximumInternal();
            });
        }
        /// <summary>
        /// Aktualisiert alle errors an der aktuellen Live-Position.
        /// </summary>
        public void LivePositionIncrementToMaximum()
        {
            Exec(() =>
            {
                LivePositionIncrementToMaximumInternal();
            });
        }
        /// <summary>
        /// Liest die Wastebit an einer bestimmen Laufnummer aus.
        /// </summary>
        /// <param name="defectPosition"></param>
        /// <returns></returns>
        public uint GetWasteMask(double defectPosition)
        {
            return Exec(() =>
            {
                return GetWasteMaskInternal(defectPosition);
            });
        }
        /// <summary>
        /// Gibt letzten Eintrag bzw Position zurück.
        /// </summary>
        /// <returns></returns>
        public LaneError GetLastError()
        {
            return Exec(() =>
            {
                return GetLastErrorInternal();
            });
        }

        public void Initialize()
        {
            // Skips the whole setup when everything is already resolved, so repeated calls do not
            // subscribe to settings changes a second time or rebuild the model.
            if (Initialized) return;

            m_LicenseService = ServiceExtensions.Services[ServiceType.License] as ILicenseService;
            m_RollSettings = ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;
            m_RollMapSettings = ServiceExtensions.Settings[SettingsType.RollMap] as IRollMapSettings;
            m_performanceMonitoring = ServiceExtensions.Services[ServiceType.PerformanceMonitoring] as PerformanceMonitoring.PerformanceMonitoringService;
            m_LaneService = ServiceExtensions.Services[ServiceType.Lane] as ILaneService;
            m_PharmaService = ServiceExtensions.Services[ServiceType.Pharma] as IPharmaService;
            m_AsyncEventQueueService = ServiceExtensions.Services[ServiceType.AsyncEventQueue] as IAsyncEventQueueService;

            // When any dependency is missing, nothing below is created and Initialized stays
            // false.
            if (Initialized)
            {
                DefectDataBuffer = new ByteRingBuffer(RLEBufferSize, Path.Combine(Directories.PathTemp, "BlobRestore.buf"));
                // Data is stored with the roll map licence, or with the machine vision package
                // licence when IsQLinkRewinder returns false.
                m_storeDefectsData = m_LicenseService.IsLicenseFeatureEnabled(Licenses.RollmapLicense) || (m_LicenseService.IsLicenseFeatureEnabled(Licenses.MachineVisionPackageLicense) &&
                    !m_LicenseService.IsQLinkRewinder());
                m_defectsData = new DefectsData();


                // Subscribes before the first read so that later changes to the interval or the
                // async flag update the cached fields.
                m_RollMapSettings.PropertyChanged += OnRollMapSettingsChanged;
                m_FlushInterval = m_RollMapSettings.FlushIntervalSeconds;
                m_Async = m_RollMapSettings.AsyncRollmapWriting;

                //using PerformanceMonitoring System
                m_defectEntryWriteMeasure = m_performanceMonitoring.GetMeasure(
                    PerformanceMonitoring.MeasureType.AverageTimer,
                    "RollmapDefectEntry Write time",
                    unit: "µs",
                    scaling: 1000000d // seconds -> µs
                    ,
                    help: null,
                    parent: "Rollmap Processing");
                m_defectHeaderWriteMeasure = m_performanceMonitoring.GetMeasure(
                        PerformanceMonitoring.MeasureType.AverageTimer,
                        "RollmapDefectHeader Write time",
                        unit: "µs",
                        scaling: 1000000 // seconds -> µs
                        ,
                        help: null,
                        parent: "Rollmap Processing");
                // Counts bytes per second, and its parent is the entry write timer measure.
                m_defectEntryWrittenBytes = m_performanceMonitoring.GetMeasure(
                        PerformanceMonitoring.MeasureType.RateOfCountsPerSecond,
                        "RollmapDefectEntry Written",
                        unit: "b/s",
                        scaling: 1, // bytes -> bytes
                        help: null,
                        parent: "RollmapDefectEntry Write time");
                m_defectHeaderWrittenBytes = m_performanceMonitoring.GetMeasure(
                        PerformanceMonitoring.MeasureType.RateOfCountsPerSecond,
                        "RollmapDefectHeader Written",
                        unit: "b/s",
                        scaling: 1, // bytes -> bytes
                        help: null,
                        parent: "RollmapDefectHeader Write time");
            }
        }

        /// <summary>
        /// Copies only the two settings this class caches; other property changes are ignored.
        /// </summary>
        private void OnRollMapSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IRollMapSettings.FlushIntervalSeconds):
                    m_FlushInterval = m_RollMapSettings.FlushIntervalSeconds;
                    break;
                case nameof(IRollMapSettings.AsyncRollmapWriting):
                    m_Async = m_RollMapSettings.AsyncRollmapWriting;
                    break;
            }
        }

        /// <summary>
        /// Fire-and-forget path: in async mode the action is only enqueued and the caller goes on
        /// at once; otherwise it runs on the calling thread.
        /// </summary>
        private void Exec(Action a)
        {
            if (m_Async)
            {
                m_AsyncEventQueueService.Enqueue(a);
            }
            else
            {
                a();
            }
        }
        /// <summary>
        /// Same routing as Exec, but the async path uses EnqueueWait, which the open, close and
        /// bookmark query calls use.
        /// </summary>
        private void ExecWait(Action a)
        {
            if (m_Async)
            {
                m_AsyncEventQueueService.EnqueueWait(a);
            }
            else
            {
                a();
            }
        }
        /// <summary>
        /// The result comes back through the captured res; if the queued function has not run by
        /// the time EnqueueWait returns, the caller gets default(T).
        /// </summary>
        private T Exec<T>(Func<T> f)
        {
            if (m_Async)
            {
                T res = default(T);
                m_AsyncEventQueueService.EnqueueWait(() => { res = f(); });
                return res;
            }
            else
            {
                return f();
            }
        }



        private void CloseInternal()
        {
            // Saves while both files are still open, because SaveData writes through m_eventFile.
            Save();
            if (m_defectFile != null)
            {
                m_eventFile.Close();
                m_eventFile.Dispose();
                m_defectFile?.Dispose();
                m_defectFile = null;

            }
            m_eventFilePath = null;
            // The in-memory model is cleared even when no file was open, so the next roll starts
            // from empty data.
            m_defectsData.Clear();
        }

        private void FlushInternal()
        {
            // Returns early when there are no pending changes, when the interval is negative, or
            // when a positive interval has not yet passed. For example, with an interval of 5 s
            // and the last flush at time t, a call at t+3 returns and a call at t+5 saves.
            if (!m_invalidated ||
                m_FlushInterval < 0 ||
                m_FlushInterval > 0 && m_lastFlush.AddSeconds(m_FlushInterval) > DateTime.Now)
            {
                return;
            }
            // Timestamp and flag are reset before saving, so changes made while the save runs mark
            // the data dirty again for the next flush.
            m_lastFlush = DateTime.Now;
            m_invalidated = false;
            Save();
        }

        private void ResetToRepeatInternal(int repeat)
        {
            // The file and the model are rewound to the same repeat so that their entries stay
            // aligned.
            m_defectFile.ResetToRepeat(repeat);
            m_defectsData.ResetTo(repeat);
        }

        private void AddReferenceEntryInternal(ulong aCurrentProcessedLine, ulong aCurrentRepeatNumber,
            double aRegQualityReference, IExclusiveNativeBuffer aReferenceBuffer, ulong aReferenceProcessedLine,
            ulong aReferenceRepeatNumber, uint aTotalNumberOfUsedPixels)
        {
            if (IsFileOpen)
            {
                if (m_defectFile.DefectFileCreateReferenceEntry(aCurrentProcessedLine, aCurrentRepeatNumber, aRegQualityReference,
                    aReferenceBuffer, aReferenceProcessedLine, aReferenceRepeatNumber, aTotalNumberOfUsedPixels))
                {
                    // The bookmark is added through the public AddBookmark, which passes through
                    // Exec again, and only when the file reports that the reference entry was
                    // created.
                    AddBookmark(CustomizableBookmarkFactory.Create(CustomizableBookmarkType.ReferenceImage, (int)aCurrentRepeatNumber));
                }
                m_invalidated = true;
            }
        }

        private void AddInspectionEntryInternal(ulong aCurrentProcessedLine, ulong aCurrentRepeatNumber,
            int aNotInspectedRepeatCount, int aRegX, int aRegY, double aRegQualityDefect,
            IExclusiveNativeSnapshotBuffer aLiveOriginal, ILaneDefectSizeClassification sizes, IEnumerable<DefectAreaHeaderV3> rectanglesToStore,
            InspectionDefectType type, IDefectStreamInfo blobData, IInspectionResult inspectionResult, ILaneImageDefectMatrix defectMatrix)
        {
            m_defectEntryWriteMeasure.StartMeasure();
            // Returns the number of bytes written for this entry, which is added to the
            // written-bytes rate measure.
            long written = m_defectFile.DefectFileCreateInspectionEntry(aCurrentProcessedLine, aCurrentRepeatNumber, aNotInspectedRepeatCount,
                aRegX, aRegY, aRegQualityDefect, aLiveOriginal, sizes, rectanglesToStore, type, blobData, inspectionResult, defectMatrix);
            m_invalidated = true;
            m_defectEntryWriteMeasure.StopMeasure();
            m_defectEntryWrittenBytes.AddMeasure(written);
        }

        private void AddLaneInspectionBookmarkInternal(int laneNumber, bool enabled)
        {
            if (enabled)
            {
                m_defectsData.rmwAddLaneInspectionEnabledBookmarkOnCurrentPosition(laneNumber);
            }
            else
            {
                m_defectsData.rmwAddLaneInspectionDisabledBookmarkOnCurrentPosition(laneNumber);
            }
            m_invalidated = true;
        }

        private void AddBookmarkInternal(ICustomizableBookmark bookmark)
        {
            m_defectsData.CustomBookmarks.Add(bookmark);
            m_invalidated = true;
        }

        private ICustomizableBookmark[] GetBookmarksInternal(int repeatIndex)
        {
            // The range starts and ends at repeatIndex, so only bookmarks on that single repeat
            // are returned.
            return m_defectsData.CustomBookmarks.GetRepeatRange(repeatIndex, repeatIndex);
        }

        private void RemoveBookmarkInternal(int repeatIndex, CustomizableBookmarkType type)
        {
            m_defectsData.CustomBookmarks.Remove(repeatIndex, type);
            m_invalidated = true;
        }

        private void AddInspectionDefectInternal(int laneNumber, WasteState laneWasteState, LaneDefectSize errorSize, ILaneImageDefectMatrix defectMatrix, bool suppressNotifyUpdate)
        {
            // Links the defect to the newest storage entry (TotalNumberOfEntries - 1), so it
            // belongs to the inspection entry added just before; after three entries it points to
            // index 2.
            m_defectsData.AddInspectionDefectOnCurrentPosition(InspectionDefectType.InspectionDefect, laneNumber, m_defectFile.TotalNumberOfEntries - 1,
                laneWasteState, errorSize, defectMatrix, -1, suppressNotifyUpdate);
            m_invalidated = true;
        }

        private void AddFeatureDefectsInternal(InspectionDefectType defectTypes, ILaneImageDefectMatrix defectMatrix)
        {
            m_defectsData.AddFeatureDefects(defectTypes, defectMatrix, m_defectFile.TotalNumberOfEntries - 1, -1);
            m_invalidated = true;
        }

        private void AddWebWasteInternal(WasteState webWaste)
        {
            m_defectsData.AddWebWaste(webWaste);
            m_invalidated = true;
        }

        private void AddNewInspectionBookmarkInternal(double repeatNumber, bool on)
        {
            if (on)
            {
                m_defectsData.Bookmarks.AddNewInspectionOnEntry(repeatNumber);
            }
            else
            {
                m_defectsData.Bookmarks.AddNewInspectionOffEntry(repeatNumber);
                // Lane waste ends one repeat before the off bookmark; an off bookmark at repeat
                // 120 stops all lane waste at 119.
                m_defectsData.StopAllLaneWaste(repeatNumber - 1d);
            }
            m_invalidated = true;
        }

        private void UpdateAllToMaximumInternal()
        {
            // Only forwards to the model and does not set m_invalidated, so this call alone does
            // not make the next Flush save.
            m_defectsData.UpdateAllToMaximum();
        }

        private void LivePositionIncrementToMaximumInternal()
        {
            m_defectsData.LivePositionIncrementToMaximum();
        }

        private uint GetWasteMaskInternal(double defectPosition)
        {
            return m_defectsData.GetWasteMask(defectPosition);
        }

        private LaneError GetLastErrorInternal()
        {
            // A last error is returned only when an entry exists and the error position, lane
            // number and storage index are all non-negative; otherwise the result is null.
            if (DefectsData._lastDefectEntry != null && DefectsData._lastErrorPosition >= 0)
            {
                if (DefectsData._lastLaneNumber >= 0 && DefectsData._lastDefectStorageIndex >= 0)
                {
                    // Returns a clone so that setting the lane on it does not change the stored
                    // last entry.
                    LaneError entry = DefectsData._lastDefectEntry.Clone();
                    entry.Lane = DefectsData._lastLaneNumber;
                    return entry;
                }
            }
            return null;
        }
    }
}
