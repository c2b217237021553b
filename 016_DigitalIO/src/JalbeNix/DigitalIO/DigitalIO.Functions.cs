using Automation.BDaq;
using JalbeNix.ServiceRegistry.ServiceContracts;
using System;
using System.Linq;
using System.Timers;
using System.Windows.Threading;
using TubeContracts.Configuration;
using TubeSystem.Objects.Bookmarks;

namespace JalbeNix.DigitalIO
{
    public static partial class DigitalIO
    {
        /// <summary>
        /// Runs the function of the pin configured for the interrupting channel on the UI thread.
        /// A channel without a config, a disabled pin or an edge within the pin's debouncing time
        /// is ignored.
        /// </summary>
        internal static void OnInterrupt(object sender, DiSnapEventArgs e)
        {
            var config = Settings.PinConfigs.FirstOrDefault(p => p.Channel == e.SrcNum);
            var ticks = DateTime.Now.Ticks;
            if (config == null || !config.CanTrigger(ticks))
                return;

            config.LastTriggeredTicks = ticks;
            log.Info("Digital input {0}: {1}", e.SrcNum, config.Function);
            var functionConfig = config.FunctionConfig;
            s_Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => Execute(functionConfig)));
        }

        private static void Execute(IFunctionConfig config)
        {
            switch (config.Function)
            {
                case Functions.ResetDefectQueue:
                    s_DefectQueueService.ResetQueue(true);
                    break;
                case Functions.SkipNextDefect:
                    s_DefectQueueService.SkipNextDefectToBePlaced();
                    break;
                case Functions.StartNewRoll:
                    // A config read from unknown text is a plain FunctionConfig without a distance.
                    AfterDistance((config as IDistanceConfig)?.DistanceMM ?? 0, () => s_QLinkConnectService.Splice(new SpliceRequest()));
                    break;
                case Functions.InsertRedFlag:
                case Functions.InsertGreenFlag:
                case Functions.InsertYellowFlag:
                    InsertFlag((IColoredDistanceConfig)config);
                    break;
                case Functions.ShutDown:
                    s_ApplicationService.Exit(true);
                    break;
                case Functions.InspectionOff:
                    s_InspectionService.DeactivateInspection("Digital input");
                    break;
                case Functions.InspectionOn:
                    s_InspectionService.ActivateInspection();
                    break;
            }
        }

        /// <summary>
        /// Runs the action once the web has moved the distance at the current speed (m/s, which is
        /// mm/ms); with no distance or a standing machine it runs at once.
        /// </summary>
        private static void AfterDistance(double distanceMM, Action action)
        {
            var speed = s_CameraInfoService.CurrentSpeed;
            if (distanceMM <= 0 || speed <= 0)
            {
                action();
                return;
            }
            var timer = new Timer(distanceMM / speed) { AutoReset = false };
            timer.Elapsed += (s, e) =>
            {
                timer.Dispose();
                s_Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
            };
            timer.Start();
        }

        /// <summary>
        /// Places a flag of the config's colour in the roll map, the configured distance ahead of
        /// the camera's current repeat.
        /// </summary>
        private static void InsertFlag(IColoredDistanceConfig config)
        {
            var repeat = s_SignalQueueSettings.SignalLineToRepeat(s_CameraInfoService.LastCameraStripe.SignalLine)
                + config.DistanceMM / s_SignalQueueSettings.RepeatHeight;
            var flag = (BookmarkColoredFlag)CustomizableBookmarkFactory.Create(CustomizableBookmarkType.Flag, (int)repeat);
            flag.Color = config.Color;
            flag.Pos = repeat;
            s_DefectFileService.AddBookmark(flag);
        }
    }
}
