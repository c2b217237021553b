using System;
using System.IO;
using System.Linq;
using TubeContracts.Enums;
using TubeContracts.Enums.QLink;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.QLink;
using Xunit;

namespace JalbeNix.VDPDatabase.Tests
{
    /// <summary>
    /// Exercises the VDP database service through Rig, building zones and connections and then
    /// raising storage and production events.
    /// </summary>
    public class VDPDatabaseTests
    {
        /// <summary>
        /// Semicolon-separated file whose "Code" column holds three codes; a file without that
        /// column stays unloaded.
        /// </summary>
        const string Codes = "Code;Name\nA;first\nB;second\nC;third\n";

        [Fact]
        public void Initialize_LoadsTheCsvOfEachDatabaseZone_AndListsOnlyDatabaseZones()
        {
            Rig.Run(rig =>
            {
                var connection = rig.Zone("Lot", "lot.csv", Codes);
                // A Static zone is not a database zone, so it gets no alias, no connection and no
                // database.
                rig.Zone("Static", "none.csv", null, VariableDataEvaluationLogic.Static);
                var service = rig.Start();

                Assert.True(service.Initialized);
                Assert.True(service.GetDatabase("Lot").Loaded);
                Assert.Same(connection, service.GetConnection("Lot"));
                Assert.Equal(new[] { "Lot" }, service.ListRegisteredAliases());
                Assert.Equal(new[] { "Lot" }, service.ListSettingsAliases());
                Assert.Single(service.ListSettingZones());
                Assert.Null(service.GetDatabase("Static"));
            });
        }

        [Fact]
        public void ZonesSharingAnAlias_ShareTheFirstConnection_AndTheNextFreeAliasCountsUp()
        {
            Rig.Run(rig =>
            {
                var first = rig.Zone("Lot", "lot.csv", Codes);
                // The second "Lot" zone gets the first zone's connection instead of its own
                // "other.csv".
                rig.Zone("Lot", "other.csv", Codes);
                rig.Zone("Lot_1", "lot.csv", Codes);
                var service = rig.Start();

                Assert.Same(first, rig.Zones[1].DatabaseConnection);
                // An alias that is already registered is refused.
                Assert.False(service.Add(new DatabaseConnection { DatabaseAlias = "Lot" }));
                // "Lot" and "Lot_1" are taken, so the count goes on at 2; an unused alias comes
                // back unchanged.
                Assert.Equal("Lot_2", service.GetNextFreeAlias("Lot"));
                Assert.Equal("Serial", service.GetNextFreeAlias("Serial"));
            });
        }

        [Fact]
        public void AddResult_PassesKnownCodesAndPartnerReadings_AndFlagsReuseUnknownMismatchAndEmpty()
        {
            Rig.Run(rig =>
            {
                rig.Zone("Lot", "lot.csv", Codes);
                var db = rig.Start().GetDatabase("Lot");
                int defects = 0;
                Action onDefect = () => defects++;

                // Barcode and OCR readings of the same zone and repeat may carry the same code
                // without counting as reuse.
                Assert.Equal(VDPAddResult.Success, db.AddResult(rig.Result(1, 1, ZoneTypes.Barcode, "A"), onDefect));
                Assert.Equal(VDPAddResult.Success, db.AddResult(rig.Result(1, 1, ZoneTypes.OCR, "A"), onDefect));
                // Returns the two stored results and empties the list, so the next repeat starts
                // clean.
                Assert.Equal(2, db.ResetCurrentResults().Count);

                // "A" was used in repeat 1, so any later repeat reading it is flagged.
                Assert.Equal(VDPAddResult.ReadTooOften, db.AddResult(rig.Result(2, 1, ZoneTypes.Barcode, "A"), onDefect));
                Assert.Equal(VDPAddResult.UnknownCode, db.AddResult(rig.Result(2, 2, ZoneTypes.Barcode, "X"), onDefect));
                // The OCR reading "B" disagrees with the barcode "X" of the same zone and repeat.
                Assert.Equal(VDPAddResult.NotIdentical, db.AddResult(rig.Result(2, 2, ZoneTypes.OCR, "B"), onDefect));
                Assert.Equal(VDPAddResult.EmptyCode, db.AddResult(rig.Result(2, 3, ZoneTypes.Barcode, " "), onDefect));
                // The callback runs once per flagged result and never on Success.
                Assert.Equal(4, defects);
            });
        }

        [Fact]
        public void AllZonesEqual_FlagsOtherCodesInTheRepeat_AndReuseOnlyFromAnotherRepeat()
        {
            Rig.Run(rig =>
            {
                // All zones of one repeat must carry the same code; several zones reading it in
                // one repeat is not reuse.
                rig.Zone("Lot", "lot.csv", Codes).AllZonesEqual = true;
                var db = rig.Start().GetDatabase("Lot");

                Assert.Equal(VDPAddResult.Success, db.AddResult(rig.Result(1, 1, ZoneTypes.Barcode, "A"), null));
                Assert.Equal(VDPAddResult.Success, db.AddResult(rig.Result(1, 2, ZoneTypes.Barcode, "A"), null));
                Assert.Equal(VDPAddResult.NotIdentical, db.AddResult(rig.Result(1, 3, ZoneTypes.Barcode, "B"), null));
                db.ClearCurrentResults();
                // After clearing, "A" is reused from another repeat and is flagged as such.
                Assert.Equal(VDPAddResult.ReadTooOften, db.AddResult(rig.Result(2, 1, ZoneTypes.Barcode, "A"), null));
            });
        }

        [Fact]
        public void ConnectionChanges_ReachTheLoadedDatabase()
        {
            Rig.Run(rig =>
            {
                var connection = rig.Zone("Lot", "lot.csv", Codes);
                var db = rig.Start().GetDatabase("Lot");

                // The connection is changed after loading, so the loaded database must follow it.
                connection.IgnoreCode = "----";
                connection.IgnoreIgnoreCode = true;
                connection.Delimiter = ",;";
                // Only the first character of the delimiter is kept: ",;" becomes ",".
                Assert.Equal(",", connection.Delimiter);
                Assert.Equal(VDPAddResult.Success, db.AddResult(rig.Result(1, 1, ZoneTypes.Barcode, "----"), null));
                // The ignore code passes and is not stored as a result.
                Assert.Empty(db.ResetCurrentResults());

                // A blank file name makes the database optional, and then an unknown code also
                // passes.
                connection.DatabaseFile = " ";
                Assert.False(db.MustExist);
                Assert.Equal(VDPAddResult.Success, db.AddResult(rig.Result(2, 1, ZoneTypes.Barcode, "X"), null));
            });
        }

        [Fact]
        public void InspectedRepeats_AreWrittenToTheRollFile_AndRollSaveWritesAllResultsWithRollId()
        {
            Rig.Run(rig =>
            {
                rig.Zone("Lot", "lot.csv", Codes);
                var db = rig.Start().GetDatabase("Lot");
                db.AddResult(rig.Result(4, 2, ZoneTypes.Barcode, "B"), null);
                db.AddResult(rig.Result(4, 1, ZoneTypes.Barcode, "X"), null);
                rig.RaiseRepeatInspected(4);
                rig.Storage.Raise("RollSave", Rig.RollStorage(rig.Ticket));
                rig.RaiseState(ProductionStateID.MakeReady, rig.Ticket); // closes the roll file

                // Rows come out ordered by zone ID, though zone 1 was added after zone 2; the lane
                // list is quoted because it holds the separator.
                Assert.Equal(new[]
                {
                    "RollNumber,Repeat,ZoneID,ZoneType,Data,DatabaseResult,ZoneDefect,GradingResult,AllDefectTypes,DefectiveLanes",
                    "7,4,1,Barcode,X,UnknownCode,,,BarcodeDefect,\"1,3\"",
                    "7,4,2,Barcode,B,Success,,,BarcodeDefect,\"1,3\"",
                }, File.ReadAllLines(rig.RollFile("RollResults")));
                var production = File.ReadAllLines(rig.RollFile("ProductionResults"));
                Assert.StartsWith("RollID,RollNumber,", production[0]);
                // The production row is the roll row prefixed by the RollID.
                Assert.Equal("R7,7,4,1,Barcode,X,UnknownCode,,,BarcodeDefect,\"1,3\"", production[1]);
            });
        }

        [Fact]
        public void RollFile_ReopenedAfterAWriterReset_KeepsTheEarlierRowsAndOneHeader()
        {
            Rig.Run(rig =>
            {
                rig.Zone("Lot", "lot.csv", Codes);
                var db = rig.Start().GetDatabase("Lot");
                db.AddResult(rig.Result(1, 1, ZoneTypes.Barcode, "A"), null);
                rig.RaiseRepeatInspected(1);
                // The writer is closed between repeats, so each repeat reopens the file and
                // appends without a second header.
                db.ResetWriter();
                db.AddResult(rig.Result(2, 1, ZoneTypes.Barcode, "B"), null);
                rig.RaiseRepeatInspected(2);
                db.ResetWriter();

                var lines = File.ReadAllLines(rig.RollFile("RollResults"));
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("RollNumber,", lines[0]);
                Assert.StartsWith("7,1,1,Barcode,A,", lines[1]);
                Assert.StartsWith("7,2,1,Barcode,B,", lines[2]);
            });
        }

        [Fact]
        public void DatabaseZoneWithoutConnection_IsSkipped_AndTheOtherZonesDatabaseLoads()
        {
            Rig.Run(rig =>
            {
                // Set to Database but without a connection; it must be skipped without stopping
                // the next zone.
                rig.Zones.Add(Fake.Of<IBarcodeZoneData>(("EvaluationLogic", VariableDataEvaluationLogic.Database)));
                rig.Zone("Lot", "lot.csv", Codes);
                var service = rig.Start();

                Assert.True(service.GetDatabase("Lot").Loaded);
            });
        }

        [Fact]
        public void NonProductionRoll_WithQLinkEnabled_WritesNoFiles_AndDropsTheRepeat()
        {
            Rig.Run(rig =>
            {
                // With QLink enabled and this ticket, the repeat is dropped: results are cleared
                // and neither file is created.
                rig.QLink.Answer("IsEnabled", true);
                rig.Ticket = Fake.Of<IRollTicket>(("AbsoluteDirectory", Path.Combine(rig.Dir, "roll")), ("RollID", "R7"), ("RollUniqueID", "u7"));
                rig.Zone("Lot", "lot.csv", Codes);
                var db = rig.Start().GetDatabase("Lot");
                db.AddResult(rig.Result(1, 1, ZoneTypes.Barcode, "A"), null);
                rig.RaiseRepeatInspected(1);
                rig.Storage.Raise("RollSave", Rig.RollStorage(rig.Ticket));

                Assert.Empty(db.ResetCurrentResults());
                Assert.False(File.Exists(rig.RollFile("RollResults")));
                Assert.False(File.Exists(rig.RollFile("ProductionResults")));
            });
        }

        [Fact]
        public void ProductionStartDatabase_LoadsOnTheFirstRollLoadAfterProductionStarts()
        {
            Rig.Run(rig =>
            {
                rig.Storage.Answer("ConfigPreinitialized", false);
                rig.Zone("Lot", "lot.csv", Codes).LoadOn = DatabaseLoad.ProductionStart;
                rig.Zone("Roll", "roll.csv", Codes).LoadOn = DatabaseLoad.RollChange;
                var service = rig.Start();
                // A ProductionStart database is not loaded at start.
                Assert.Null(service.GetDatabase("Lot"));

                rig.Storage.Raise("RollLoad", Rig.RollStorage(rig.Ticket));
                // Nor on a roll load before production starts, while the RollChange database does
                // load.
                Assert.Null(service.GetDatabase("Lot"));
                Assert.NotNull(service.GetDatabase("Roll"));

                rig.RaiseState(ProductionStateID.InProduction, null);
                rig.Storage.Raise("RollLoad", Rig.RollStorage(rig.Ticket));
                Assert.True(service.GetDatabase("Lot").Loaded);
            });
        }

        [Fact]
        public void FileWithoutTheDataColumn_LeavesTheAliasUnloaded_AndPopsUpOnlyForZoneCreationDatabases()
        {
            Rig.Run(rig =>
            {
                rig.Zone("Lot", "lot.csv", "Other;Name\nA;first\n").LoadOn = DatabaseLoad.ZoneCreation;
                rig.Zone("Later", "later.csv", "Other;Name\nA;first\n"); // loads on production start: no popup yet
                var service = rig.Start();

                Assert.Null(service.GetDatabase("Lot"));
                Assert.Null(service.GetDatabase("Later"));
                // One popup only, from the ZoneCreation database.
                Assert.Single(rig.Status.Calls("PopupMessage"));
            });
        }

        [Fact]
        public void DuplicateInputCodes_AreKeptOnce_AndListedInTheDuplicateInputsFile()
        {
            Rig.Run(rig =>
            {
                rig.Zone("Lot", "lot.csv", Codes + "A;again\n");
                var db = rig.Start().GetDatabase("Lot");

                // The duplicated "A" is written once under the "Duplicates" header, and the
                // database keeps it once.
                Assert.Equal(new[] { "Duplicates", "A" }, File.ReadAllLines(rig.RollFile("DuplicateInputs")));
                Assert.Equal(VDPAddResult.Success, db.AddResult(rig.Result(1, 1, ZoneTypes.Barcode, "A"), null));
            });
        }
    }
}
