/*
 * Checks that assigning SkipStripes, MissedTriggerAsEmergencyError and
 * InspectionHasRunOnLastRepeat on a tsProductionData instance raises the matching static events in
 * the order the properties are set. All handlers write into one list, so the final assertion
 * checks both the payloads and their order.
 */
using System;
using System.Collections.Generic;
using Brilato.Core;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using Xunit;

namespace JalbeNix.CameraLogic.Tests
{
    public class ProductionDataTests
    {
        [Fact]
        public void RequestsToTheCameraThreadAndInspectionStateChanges_RaiseTheirEvents()
        {
            Isolated.Run(() =>
            {
                // The repeat count of 42 answered here is the value the inspection event is
                // expected to carry as its second argument.
                Fake.Service(ServiceType.RollCounter, typeof(IRollCounterReadService)).Answer("RepeatCount", 42);
                Isolated.InitializeServices();
                var raised = new List<string>();
                Action<int[]> skip = stripes => raised.Add("skip " + string.Join(",", stripes));
                Action<int> missed = count => raised.Add("missed " + count);
                Action<bool, ulong> inspected = (on, repeat) => raised.Add("inspected " + on + " " + repeat);
                tsProductionData.EvtSetSkipStripe += skip;
                tsProductionData.EvtSetMissedTriggerAsEmergencyError += missed;
                tsProductionData.InspectionHasRunOnLastRepeatChanged += inspected;
                try
                {
                    var data = new tsProductionData();
                    data.SkipStripes = new[] { 2, 0 };
                    data.MissedTriggerAsEmergencyError = 3;
                    data.InspectionHasRunOnLastRepeat = true;
                    // Assigning true a second time adds no entry to the expected list, so the
                    // event fires only when the value changes.
                    data.InspectionHasRunOnLastRepeat = true;
                    data.InspectionHasRunOnLastRepeat = false;
                }
                finally
                {
                    // The events are static, so the handlers are detached in finally to keep them
                    // from firing in other tests.
                    tsProductionData.EvtSetSkipStripe -= skip;
                    tsProductionData.EvtSetMissedTriggerAsEmergencyError -= missed;
                    tsProductionData.InspectionHasRunOnLastRepeatChanged -= inspected;
                }
                Assert.Equal(new[] { "skip 2,0", "missed 3", "inspected True 42", "inspected False 42" }, raised);
            });
        }
    }
}
