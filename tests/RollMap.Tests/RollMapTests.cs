/*
 * Checks the roll map's lane arrangement and roll direction casts and type converters, the
 * auto-waste settings with WasteOperationControl, the lane state button, SyncBackgroundWorker
 * shutdown, minutes in the settings view model, and the licensed defect category filter. Tests
 * that need the service registry run inside Isolated.Run on a new STA thread. There they register
 * real settings next to Fake proxies and then call Isolated.InitializeServices. Tests marked
 * WpfFact are skipped where PresentationCore cannot be loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Brilato.Licensing;
using JalbeNix.RollMap.Services;
using JalbeNix.RollMap.Settings;
using JalbeNix.RollMap.UI.LaneState;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Enums.Inspection;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.QLink;
using TubeSystem;
using Xunit;

namespace JalbeNix.RollMap.Tests
{
    public class RollMapTests
    {
        [Fact]
        public void LaneArrangementAndRollDirection_ReadNamesGuiTextsAndXamlStrings()
        {
            // String casts ignore case and spaces, so "downtoup" and "UP TO DOWN" both match, and
            // a blank string gives Default.
            Assert.Same(LaneArrangement.DownUp, (LaneArrangement)"downtoup");
            Assert.Same(LaneArrangement.UpDown, (LaneArrangement)"UP TO DOWN");
            Assert.Same(LaneArrangement.Default, (LaneArrangement)" ");
            Assert.Equal(new[] { "Up to down", "Down to Up" }, LaneArrangement.GUINames());
            // An integer cast picks by value: 1 gives RightLeft.
            Assert.Same(RollDirection.RightLeft, (RollDirection)1);

            // XAML attributes go through the type converters.
            Assert.Same(LaneArrangement.DownUp, TypeDescriptor.GetConverter(typeof(LaneArrangement)).ConvertFrom("Down to Up"));
            // The converter writes the name "RightToLeft", not a GUI text.
            Assert.Equal("RightToLeft", TypeDescriptor.GetConverter(typeof(RollDirection)).ConvertToString(RollDirection.RightLeft));
        }

        [Fact]
        public void UnknownArrangementOrDirection_IsRejected()
        {
            // Unknown strings or integers throw InvalidCastException instead of falling back to
            // Default.
            Assert.Throws<InvalidCastException>(() => (LaneArrangement)"sideways");
            Assert.Throws<InvalidCastException>(() => (LaneArrangement)2);
            Assert.Throws<InvalidCastException>(() => (RollDirection)"up");
        }

        [Fact]
        public void AutoWasteSettings_SetWhenTheWebGoesIntoWaste()
        {
            Isolated.Run(() =>
            {
                // With ActivationCount 2, the first skipped repeat only counts and the second
                // enters waste with Start.
                new AutoWasteSettings { ActivationCount = 2, StoreSamples = false }.Register();
                // The lane service reports one lane and is registered before the services are
                // initialised.
                Fake.Service(ServiceType.Lane, typeof(ILaneService)).Answer("LaneCount", 1);
                Isolated.InitializeServices();
                var control = new WasteOperationControl();

                control.SkippedRepeat();
                Assert.Equal(WasteState.WasteCounting, control.WebWasteState);
                control.SkippedRepeat();
                Assert.Equal(WasteState.Waste | WasteState.Start, control.WebWasteState);
            });
        }

        [Fact]
        public void AutoWasteSettings_ClampSampleDistance_SoSampledWasteDoesNotDivideByZero()
        {
            Isolated.Run(() =>
            {
                var settings = new AutoWasteSettings { ActivationCount = 0, SampleDistance = 0, SkipInspectionCount = 25 };
                // The setters clamp the values: ActivationCount 0 becomes 1, SampleDistance 0
                // becomes 2 and SkipInspectionCount 25 becomes 20.
                Assert.Equal((1, 2, 20), (settings.ActivationCount, settings.SampleDistance, settings.SkipInspectionCount));
                settings.Register();
                Fake.Service(ServiceType.Lane, typeof(ILaneService)).Answer("LaneCount", 1);
                Isolated.InitializeServices();
                var control = new WasteOperationControl();

                control.SkippedRepeat();
                control.SkippedRepeat();
                // SampleComing is reached through the clamped sample distance of 2 rather than 0.
                Assert.Equal(WasteState.Waste | WasteState.SampleComing, control.WebWasteState);
            });
        }

#pragma warning disable CS0612 // the legacy flag is what is tested
        [Fact]
        public void AutoWasteSettings_LegacyEnabledFlag_SetsTheMode_AndEnabledIsOnlyNotifiedAcrossOff()
        {
            // No registry is needed here; only the object and its PropertyChanged are used.
            var settings = new AutoWasteSettings();
            var changed = new List<string>();
            settings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            settings.AutoWasteMode = AutoWasteMode.SkippingWebWaste;
            Assert.Equal(new[] { "AutoWasteMode" }, changed);

            // Enabled false sets the mode to Off, raising AutoWasteMode twice and then
            // AutoWasteEnabled; Enabled then reads null.
            settings.Enabled = false;
            Assert.Equal((AutoWasteMode.Off, false, (bool?)null), (settings.AutoWasteMode, settings.AutoWasteEnabled, settings.Enabled));
            Assert.Equal(new[] { "AutoWasteMode", "AutoWasteMode", "AutoWasteEnabled" }, changed);

            settings.Enabled = true;
            // Enabled true gives Normal, not the SkippingWebWaste mode that was set earlier.
            Assert.Equal(AutoWasteMode.Normal, settings.AutoWasteMode);
        }
#pragma warning restore CS0612

        [Fact]
        public void LaneStateButton_AsksItsOwner_WithoutChangingItsOwnState()
        {
            var lane = new LaneStateViewModel(3);
            LaneStateViewModel asked = null;
            var changed = new List<string>();
            lane.StateChangeRequested += vm => asked = vm;
            lane.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // The command only raises StateChangeRequested with itself; State stays NoDefect and
            // no property change is raised, so the owner decides the new state.
            lane.CommandNextState.Execute(null);
            Assert.Same(lane, asked);
            Assert.Equal(LaneProcessingState.NoDefect, lane.State);
            Assert.Empty(changed);
        }

        [Fact]
        public void Worker_PauseAndClose_ReturnWhenNoLoopIsThereToAcknowledge()
        {
            // Covers a worker that was never started, one paused and then closed, and one closed
            // twice.
            var idle = new SyncBackgroundWorker();
            var parked = new SyncBackgroundWorker();
            var closed = new SyncBackgroundWorker();
            parked.RunWorkerAsync();
            closed.RunWorkerAsync();
            // As a background thread, a hung call cannot keep the process alive, and Join(5000)
            // turns the hang into a failure after five seconds.
            var run = new Thread(() =>
            {
                idle.Close();
                parked.Pause();
                parked.Close();
                closed.Close();
                closed.Close();
            }) { IsBackground = true };
            run.Start();
            Assert.True(run.Join(5000), "Pause or Close hung");
        }

        [WpfFact]
        public void SettingsMinutes_KeepAutoSaveOff()
        {
            Isolated.Run(() =>
            {
                var stored = new Brilato.Core.SystemSettings.RollMapSettings { FlushIntervalSeconds = -300 };
                stored.Register();
                // The other settings kinds are registered as fakes before the view model is made.
                Fake.Settings(SettingsType.AutoWaste, typeof(IAutoWasteSettings));
                Fake.Settings(SettingsType.Inspection, typeof(IInspectionSettings));
                Fake.Settings(SettingsType.RollMapColors, typeof(IRollMapColorsSettings));
                Fake.Settings(SettingsType.DefectCategoryFilter, typeof(IDefectCategoryFilterSettings));
                var vm = new UI.Settings.RollMapSettingsViewModel();

                vm.FlushIntervalMinutes = 10;
                // The negative stored seconds keep autosave off: 10 minutes are stored as -600,
                // and AutoSave stays false.
                Assert.Equal((false, -600, 10), (vm.AutoSave, stored.FlushIntervalSeconds, vm.FlushIntervalMinutes));
            });
        }

        /// <summary>
        /// The licence fake answers IsLicenseFeatureEnabled true only for the given licences,
        /// reading the feature from the first argument.
        /// </summary>
        private static DefectCategoryFilterSettings LicensedFilterSettings(params Licenses[] licensed)
        {
            Fake.Service(ServiceType.License, typeof(ILicenseService))
                .Returns("IsLicenseFeatureEnabled", a => licensed.Contains((Licenses)a[0]));
            Fake.Settings(SettingsType.RollMapColors, typeof(IRollMapColorsSettings));
            var settings = new DefectCategoryFilterSettings(true);
            settings.Register();
            return settings;
        }

        [WpfFact]
        public void CategoryFilter_OffersOnlyLicensedCategories_AndTheServicePublishesThem()
        {
            Isolated.Run(() =>
            {
                var settings = LicensedFilterSettings(Licenses.InkjetQualityDisplay, Licenses.LogmanDL400);
                var service = new DefectCategoryFilterService();
                var published = new List<DefectCategory[]>();
                service.FilterChanged += f => published.Add(f.Select(i => i.DefectCategory).ToArray());
                Isolated.InitializeServices();
                // A second run (settings reloaded) adds no category twice.
                settings.Initialize();
                // With the inkjet and Logman licences, exactly these five categories are offered,
                // in this order.
                var expected = new[] { DefectCategory.Defects, DefectCategory.Cuts, DefectCategory.Thickness, DefectCategory.Lot, DefectCategory.Inkjet };
                Assert.Equal(expected, settings.AvailableFilter.Select(i => i.DefectCategory));

                service.SetNewFilter(Enumerable.Reverse(settings.AvailableFilter).ToList());

                Assert.Same(service, ServiceExtensions.Services[ServiceType.DefectCategoryFilter]);
                // The first publication comes from initialisation and the second from SetNewFilter
                // with the reversed list.
                Assert.Equal(new[] { expected, Enumerable.Reverse(expected).ToArray() }, published);
            });
        }

        [WpfFact]
        public void CategoryFilter_ItemEdits_AreSettingsChanges_ButSelectionIsNot()
        {
            Isolated.Run(() =>
            {
                var settings = LicensedFilterSettings();
                Isolated.InitializeServices();
                var changed = new List<string>();
                settings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

                ((UI.Settings.Filter.DefectCategoryFilterItem)settings.AvailableFilter[0]).IsSelected = true;
                Assert.Empty(changed);
                // Changing Enabled on an item is reported as an AvailableFilter change, while the
                // IsSelected change above raised nothing.
                settings.AvailableFilter[0].Enabled = false;
                Assert.Equal(new[] { "AvailableFilter" }, changed);
            });
        }
    }
}
