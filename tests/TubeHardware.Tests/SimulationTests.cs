/*
 * These tests cover the simulated machine in SimulationSettings and the simulated camera in
 * nqEyeSimulation. The machine tests run in Isolated.Run: they register a fake IO control service
 * and the settings, initialize them, and raise IOChanged with output pins. Calling UpdateSpeed
 * then steps the motor, and PropertyChanged shows the DefectState changes. Other tests check how
 * Flash and direction are coupled, which film each camera handle picks, and per-camera pacing in
 * BusyWait. The last test checks stripe delivery from a raw film file, which needs WPF.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using AuxiliaryFunctions.CommandLineParser;
using JalbeNix.Controller.Contracts;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using Xunit;

namespace TubeHardware.Tests
{
    public class SimulationTests
    {
        /// <summary>
        /// The simulated machine as the program sets it up: registered settings, initialized
        /// through the settings service, listening to the IO control service's outputs.
        /// </summary>
        private static SimulationSettings Machine(SimulationStopMode mode, out Fake io)
        {
            // The fake is registered before initialization, and io is handed back so tests can
            // raise IOChanged on it.
            io = Fake.Service(ServiceType.IOControl, typeof(IIOControlService));
            var sim = new SimulationSettings { StopMode = mode, Deceleration = 1 };
            ((ISettings)sim).Register();
            Isolated.InitializeServices();
            // Initialization runs through the settings service, not through a direct call on sim.
            Assert.True(sim.Initialized);
            return sim;
        }

        [Fact]
        public void PharmaDefectFound_DefectOutputBrakesRewindsInTheDarkAndStopsTheMachine()
        {
            Isolated.Run(() =>
            {
                var sim = Machine(SimulationStopMode.PharmaDefectFound, out var io);
                var steps = new List<string>();
                // Each DefectState change is recorded with the direction, plus " dark" when Flash
                // is off.
                sim.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(SimulationSettings.DefectState))
                        steps.Add(sim.DefectState + " " + sim.MachineDirection + (sim.Flash ? "" : " dark"));
                };
                // Five updates bring the speed above zero before the defect arrives.
                for (int i = 0; i < 5; i++) sim.UpdateSpeed();
                Assert.True(sim.CurrentSpeed > 0);

                io.Raise("IOChanged", IOPins.Out1_DefectFound);
                // The loop ends once the motor leaves Running, or after at most 100 updates so the
                // test cannot hang.
                for (int i = 0; i < 100 && sim.MotorState == MotorState.Running; i++) sim.UpdateSpeed();

                // The expected order is brake forward, rewind forward, rewind-brake backwards with
                // the flash off, stop, then running again.
                Assert.Equal(new[] { "Break Forward", "Rewind Forward", "RewindBreak Backwards dark", "Stop Forward", "Running Forward" }, steps);
                Assert.Equal(MotorState.Stopped, sim.MotorState);
                Assert.Equal(0, sim.CurrentSpeed);
            });
        }

        [Fact]
        public void Rewinder_BrakesOnlyWhenABarrierOutputSwitchesOn()
        {
            Isolated.Run(() =>
            {
                var sim = Machine(SimulationStopMode.Rewinder, out var io);
                // The FinalStop output switching on alone brakes.
                io.Raise("IOChanged", IOPins.Out4_FinalStop);
                Assert.Equal(DefectState.Break, sim.DefectState);

                // DefectState is reset by hand so the next raise shows only its own effect.
                sim.DefectState = DefectState.Running;
                // With FinalStop already on, SlowDown switching on does not brake.
                io.Raise("IOChanged", IOPins.Out4_FinalStop | IOPins.Out3_SlowDown);
                Assert.Equal(DefectState.Running, sim.DefectState);

                // DefectFound switching on while FinalStop stays on brakes again.
                io.Raise("IOChanged", IOPins.Out4_FinalStop | IOPins.Out1_DefectFound);
                Assert.Equal(DefectState.Break, sim.DefectState);
            });
        }

        [Fact]
        public void FlashIsOffWhileReversingOnlyInTheRewindStopModes()
        {
            // No services are needed here, so the test runs without Isolated.Run.
            var sim = new SimulationSettings { StopMode = SimulationStopMode.RewindReverse };
            sim.MachineDirection = MachineDirection.Backwards;
            Assert.False(sim.Flash);
            // In a rewind stop mode, turning the flash on sets the direction back to Forward.
            sim.Flash = true;
            Assert.Equal(MachineDirection.Forward, sim.MachineDirection);

            // In Ignore mode, reversing leaves Flash on.
            sim.StopMode = SimulationStopMode.Ignore;
            sim.MachineDirection = MachineDirection.Backwards;
            Assert.True(sim.Flash);
        }

        [Fact]
        public void EachCameraPlaysTheFilmNumberedAfterItsHandle_ElseTheConfiguredFilm()
        {
            string dir = Path.Combine(Path.GetTempPath(), "TubeHardware.Tests");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "film 0.raw"), new byte[1]);
            File.WriteAllBytes(Path.Combine(dir, "film 2.raw"), new byte[1]);
            var sim = new SimulationSettings { FileName = Path.Combine(dir, "film 0.raw") };

            // Handle 3 plays "film 2.raw". For handle 2 no numbered film exists in the folder, so
            // the configured FileName is returned.
            Assert.Equal(Path.Combine(dir, "film 2.raw"), sim.GetFileName(3));
            Assert.Equal(sim.FileName, sim.GetFileName(2));
        }

        [Fact]
        public void EachSimulatedCameraPacesItsImagesFromItsOwnLastImage()
        {
            // Unbuilt cameras: the constructor's buffer queue needs WPF (not under Mono).
            var first = (nqEyeSimulation)FormatterServices.GetUninitializedObject(typeof(nqEyeSimulation));
            var second = (nqEyeSimulation)FormatterServices.GetUninitializedObject(typeof(nqEyeSimulation));

            // 100 ms per image on each camera: the second camera's wait does not hold up the first.
            long start = first.BusyWait(100);
            // The second camera waits between the first camera's two waits.
            second.BusyWait(100);
            // The gap between the first camera's two waits must cover one 100 ms period, not two.
            // The range allows up to half a period more.
            Assert.InRange(first.BusyWait(100) - start, 1000000, 1500000);
        }

        [BufferFact]
        public void SimulatedCameraDeliversTheFilmStripeByStripeAndReplaysItFromTheStart()
        {
            Isolated.Run(() =>
            {
                // Six lines of 8 pixels (4 bytes each); every byte holds its line number.
                string film = Path.Combine(Path.GetTempPath(), "TubeHardwareTestsFilm.raw");
                File.WriteAllBytes(film, Enumerable.Range(0, 6 * 32).Select(i => (byte)(i / 32)).ToArray());
                Arguments.Instance.AddArgument(TubeScanArguments.UseSim);
                // The film path and 8 are passed with /usesim as the program would receive them.
                Arguments.Instance.EvaluateArguments(new[] { "/usesim", film, "8" });
                // This runs the static constructor now, after the arguments are evaluated, unless
                // it has already run.
                RuntimeHelpers.RunClassConstructor(typeof(nqEyeSimulation).TypeHandle);
                Fake.Service(ServiceType.IOControl, typeof(IIOControlService));
                Fake.Settings(SettingsType.ScanModeInspection, typeof(IScanModeInspectionSetting))
                    .Answer("CameraStripeHeight_lines", 4).Answer("CameraPhysicalStripeHeight_mm", 1.0);
                Fake.Settings(SettingsType.WebViewing, typeof(IWebViewingSettings));
                Isolated.InitializeServices();

                var camera = new nqEyeSimulation(nqEye.CameraModes.Stripe, 1, 2, 2);
                IntPtr mem = IntPtr.Zero;
                int id = 0;
                camera.InitCamera();
                // The buffer is 128 wide, 4 high and 32 bits deep, so a row is 128 × 4 bytes.
                camera.AllocImageMem(128, 4, 32, ref mem, ref id);
                camera.CaptureVideo(0);
                var lines = new List<byte>();
                for (int image = 0; image < 2; image++)
                {
                    // 0 means an image arrived within 1000 ms.
                    Assert.Equal(0, camera.WaitForNextImage(1000, ref mem, ref id));
                    // Reading the first byte of each of the 4 rows gives that row's film line
                    // number.
                    for (int row = 0; row < 4; row++) lines.Add(Marshal.ReadByte(mem, row * 128 * 4));
                    // The buffer is unlocked before the next wait.
                    camera.UnlockSeqBuf(id, mem);
                }
                camera.ExitCamera();

                Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 5, 0, 1 }, lines);
            });
        }
    }
}
