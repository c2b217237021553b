/*
 * Checks the strategies that judge each read variable-data code against a reference sequence. A
 * small subclass of the zone object exposes how a strategy is chosen from a zone's evaluation
 * logic. The Initialized helper primes a strategy with a reference and a repeat count, and the Run
 * helper feeds it codes in order. Strategies keep their place in the sequence between Evaluate
 * calls, so the order of codes in each test sets what counts as right. Tests also read back the
 * DefectType that Evaluate writes onto the result.
 */
using System.Linq;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.InspectionFeatureLogic.Logic;
using JalbeNix.InspectionFeatureLogic.ResultEvaluation;
using TubeContracts;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.VariableData;
using TubeContracts.QLink;
using Xunit;

namespace InspectionFeatureLogic.Tests
{
    /// <summary>
    /// A read code as a zone hands it to its evaluation strategy.
    /// </summary>
    public class Result : IViewableVariableDataInspectionResult
    {
        public Result(string data) { Data = data; }
        public int ID { get; set; }
        public bool IsEmpty => false;
        public int Repeat { get; set; }
        public IRollTicketInfo RollTicket { get; set; }
        public ILaneImageDefectMatrix DefectMatrix { get; set; }
        /// <summary>
        /// A result is a defect if a strategy set a nonzero DefectType or if its database add
        /// result is anything but Success.
        /// </summary>
        public bool IsDefect => DefectType != 0 || DatabaseResult != VDPAddResult.Success;
        public uint DefectType { get; set; }
        public LaneImageMask LaneMask => default;
        public string Data { get; }
        public VDPAddResult DatabaseResult { get; set; }
        public InspectionDefectType InspectionDefectType => default;
        public void Assign(IViewableVariableDataInspectionResult source) { }
    }

    public class Zone : VariableDataZoneData
    {
        public Zone(bool isDefault = false) : base(isDefault) { }
        /// <summary>
        /// Gives the zone the shared ImageCorrectionControl instance as its calibration calculator.
        /// </summary>
        public override ICalibrationCalculator ImageCorrection => JalbeNix.InspectionFeatureLogic.Calibration.ImageCorrectionControl.Instance;
    }

    public class EvaluationTests
    {
        /// <summary>
        /// Exposes protected members of ZoneObjectBase: For runs the strategy selection for a zone
        /// and returns what it picked, and Marker turns a rotation in degrees into a marker side.
        /// </summary>
        private class ZoneObject : ZoneObjectBase
        {
            protected override void HandleZoneData<T>(T zoneData) { }
            public IResultEvaluationStrategy For(IVariableDataZoneData zone) { SetCurrentEvaluationStrategy(zone); return CurrentEvaluationStrategy; }
            public static SideMarkerOrientation Marker(int degrees) => FromDegrees(degrees);
        }

        /// <summary>
        /// Evaluates the codes in turn; '+' marks a defect, '.' a pass.
        /// </summary>
        private static string Run(IResultEvaluationStrategy strategy, params string[] codes)
        {
            // One character per code in input order, so "..+." means only the third code was
            // flagged.
            var marks = "";
            foreach (var code in codes)
                marks += strategy.Evaluate(new Zone(), new Result(code)) ? "+" : ".";
            return marks;
        }

        private static T Initialized<T>(T strategy, string reference, int skip = 0) where T : IResultEvaluationStrategy
        {
            // The assert makes a rejected reference fail the test at setup rather than show up
            // later as odd marks.
            strategy.Initialize(reference, skip, out var error);
            Assert.Equal(DetectionLogicError.Success, error);
            return strategy;
        }

        [Fact]
        public void ZoneObject_PicksTheStrategyOfTheZonesLogic_WithItsStepAndAlphabet_AndTurnsRotationIntoMarkerSide()
        {
            var zoneObject = new ZoneObject();
            var zone = new Zone { IncrementStep = 3, DecrementStep = -2, Alphabet = "XYZ" };
            var expected = new[]
            {
                (VariableDataEvaluationLogic.NoInspection, typeof(NoInspectionStrategy)), (VariableDataEvaluationLogic.Static, typeof(StaticCodeStrategy)),
                (VariableDataEvaluationLogic.Increment, typeof(IncrementStrategy)), (VariableDataEvaluationLogic.Decrement, typeof(DecrementStrategy)),
                (VariableDataEvaluationLogic.Database, typeof(DataBaseInspectionStrategy)), (VariableDataEvaluationLogic.IncrementString, typeof(IncrementAlphaNumericStrategy)),
                (VariableDataEvaluationLogic.DecrementString, typeof(DecrementAlphaNumericStrategy)),
            };
            // The same zone object is reused, so each For call replaces the current strategy with
            // one for the new logic.
            foreach (var (logic, type) in expected)
            {
                zone.EvaluationLogic = logic;
                Assert.IsType(type, zoneObject.For(zone));
            }

            // The loop ended on DecrementString, so the current strategy is the alphanumeric
            // decrement one, carrying the zone's DecrementStep of -2 and its alphabet "XYZ".
            Assert.Equal((-2, "XYZ"), (((DecrementAlphaNumericStrategy)zoneObject.CurrentEvaluationStrategy).Step, ((DecrementAlphaNumericStrategy)zoneObject.CurrentEvaluationStrategy).Alphabet));
            zone.EvaluationLogic = VariableDataEvaluationLogic.Increment;
            Assert.Equal(3, ((IncrementStrategy)zoneObject.For(zone)).Step);
            // 0, 90, 180 and 270 degrees give Bottom, Left, Top and Right, and 360 wraps back to
            // Bottom.
            Assert.Equal(new[] { SideMarkerOrientation.Bottom, SideMarkerOrientation.Left, SideMarkerOrientation.Top, SideMarkerOrientation.Right, SideMarkerOrientation.Bottom },
                new[] { 0, 90, 180, 270, 360 }.Select(ZoneObject.Marker).ToArray());
        }

        [Fact]
        public void Increment_AcceptsTheNextNumber_FlagsAJumpOnce_AndMarksTheResult()
        {
            var strategy = Initialized(new IncrementStrategy(), "0041");
            // 0042 and 0043 follow 0041 by one; 0045 skips 0044 and is flagged, and 0046 then
            // passes because the sequence goes on from the code just read.
            Assert.Equal("..+.", Run(strategy, "0042", "0043", "0045", "0046"));

            // After 0046 the next expected code is 0047, so 0048 is a defect, and the strategy
            // records why in DefectType.
            var wrong = new Result("0048");
            Assert.True(strategy.Evaluate(new Zone(), wrong));
            Assert.Equal((uint)DetectionLogicError.EvaluationFailed, wrong.DefectType);
        }

        [Fact]
        public void UnreadableCode_IsAConversionDefect_AndTheSequenceGoesOnAsIfItWasRight()
        {
            var strategy = Initialized(new IncrementStrategy { Step = 2 }, "10");
            var unreadable = new Result("1?");
            // With step 2 the code 10 passes, and the strategy now waits for 12.
            Run(strategy, "10");

            Assert.True(strategy.Evaluate(new Zone(), unreadable));
            Assert.Equal((uint)DetectionLogicError.NumberConversionFailed, unreadable.DefectType);
            // 14 passes, so the unreadable code was counted as the 12 the sequence expected.
            Assert.Equal(".", Run(strategy, "14"));
        }

        [Fact]
        public void AfterTheSequenceBreaks_TheConfiguredRepeatsAreOnlyUsedToRestart()
        {
            var strategy = Initialized(new IncrementStrategy(), "1", skip: 2);
            // 7 and 8 pass without following the reference, as the two configured repeats; 9
            // follows 8, and 11 skips 10.
            Assert.Equal("...+", Run(strategy, "7", "8", "9", "11"));

            // After Clear the strategy stays initialized, and again the first two codes, 50 and
            // 90, pass without following each other, while 91 follows 90.
            strategy.Clear();

            Assert.True(strategy.IsInitialized);
            Assert.Equal("...", Run(strategy, "50", "90", "91"));
        }

        [Fact]
        public void Decrement_CountsDownByTheStoredNegativeStep()
        {
            var strategy = Initialized(new DecrementStrategy { Step = -2 }, "20");
            // The first code, 20, equals the reference and passes; 18 is 20 plus the step -2, and
            // 17 is flagged because 16 was expected.
            Assert.Equal("..+", Run(strategy, "20", "18", "17"));
        }

        [Fact]
        public void AlphaNumeric_CarriesThroughTheAlphabet_AndKeepsTheLength()
        {
            var up = Initialized(new IncrementAlphaNumericStrategy(), "AZ9");
            // AZ9 matches the reference; A0A passes as its successor, so the last place wrapped
            // around and carried into the middle one; A0B passes, and repeating A0B is flagged.
            Assert.Equal("...+", Run(up, "AZ9", "A0A", "A0B", "A0B"));

            var down = Initialized(new DecrementAlphaNumericStrategy { Alphabet = "0123456789" }, "100");
            // 099 passes as the successor of 100: the borrow runs through all three places and the
            // leading zero keeps the length at three.
            Assert.Equal("..", Run(down, "100", "099"));
        }

        [Fact]
        public void References_ThatCannotBeEvaluated_LeaveTheStrategyUninitialized()
        {
            var numeric = new IncrementStrategy();
            numeric.Initialize("A12", 0, out var numericError);
            var code = new StaticCodeStrategy();
            code.Initialize("", 0, out var codeError);

            // "A12" cannot be read as a number and an empty static reference is rejected; each
            // strategy reports its own error and stays uninitialized.
            Assert.Equal((false, DetectionLogicError.NumberConversionFailed), (numeric.IsInitialized, numericError));
            Assert.Equal((false, DetectionLogicError.EvaluationFailed), (code.IsInitialized, codeError));
        }

        [Fact]
        public void StaticCode_FlagsEveryOtherCode_NoInspectionNone()
        {
            Assert.Equal(".+.", Run(Initialized(new StaticCodeStrategy(), "LOT-7"), "LOT-7", "LOT-8", "LOT-7"));
            // A null reference still initializes the no-inspection strategy, and it passes every
            // code, even an empty one.
            Assert.Equal("..", Run(Initialized(new NoInspectionStrategy(), null), "x", ""));
        }

        [Fact]
        public void DatabaseCheck_WithoutTheZonesDatabase_FailsTheEvaluation()
        {
            Isolated.Run(() =>
            {
                var strategy = Initialized(new DataBaseInspectionStrategy(), "A1");
                var result = new Result("A1");

                // The zone is set to database logic but has no database connection, so Evaluate
                // reports a defect with EvaluationFailed.
                Assert.True(strategy.Evaluate(new Zone { EvaluationLogic = VariableDataEvaluationLogic.Database }, result));
                Assert.Equal((uint)DetectionLogicError.EvaluationFailed, result.DefectType);
            });
        }
    }
}
