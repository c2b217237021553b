using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using JalbeNix.ServiceRegistry;
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace Brilato.Core
{
    /// <summary>
    /// What a queued task asks its consumer to do.
    /// </summary>
    public enum SequentialTaskType
    {
        DefectsReported,
        DescaleReadyToProcess,
        CameraStopped,
        NormalInspection,
        NormalInspectionFinished,
        SpecialInspection,
        ShowDefectImageTask,
        MachineStopped,
        SpecialFromRollMapContinue,
        SpecialShowLastDefaultLiveView,
    }

    /// <summary>
    /// The queues between the producers (camera, roll map, defect queue) and the threads that work
    /// the tasks off one after the other.
    /// </summary>
    public static class SequentialTasks
    {
        /// <summary>
        /// Worked off by TubeScan's data processing thread.
        /// </summary>
        public static readonly BlockingCollection<SequentialTask> ConcurrentTasks = new BlockingCollection<SequentialTask>();

        /// <summary>
        /// Worked off by the QLink defect image viewing threads.
        /// </summary>
        public static readonly BlockingCollection<SequentialTask> ConcurrentTasksQLink = new BlockingCollection<SequentialTask>();
    }

    /// <summary>
    /// One queued task.
    /// </summary>
    public abstract class SequentialTask
    {
        protected SequentialTask(SequentialTaskType taskType)
        {
            TaskType = taskType;
        }

        public SequentialTaskType TaskType { get; }

        public override string ToString()
        {
            return TaskType.ToString();
        }
    }

    /// <summary>
    /// Wakes a consumer blocked on its queue, so it re-checks its pause and stop flags.
    /// </summary>
    public class BreakTask : SequentialTask
    {
        public BreakTask() : base(SequentialTaskType.DefectsReported)
        {
        }
    }

    /// <summary>
    /// The machine stood still for too long: the inspection goes offline.
    /// </summary>
    public class TimeOutTask : SequentialTask
    {
        public TimeOutTask() : base(SequentialTaskType.MachineStopped)
        {
        }
    }

    /// <summary>
    /// The camera lines that arrived since the last task and are ready to be inspected.
    /// </summary>
    public class NormalInspectionTask : SequentialTask
    {
        public NormalInspectionTask() : base(SequentialTaskType.NormalInspectionFinished)
        {
        }

        public CamLineCounters StripeInfo { get; set; }
    }

    /// <summary>
    /// A defect selected in the defect queue is shown (and, if asked, taught) offline.
    /// </summary>
    public class SpecialFromDefectQueueTask : SequentialTask
    {
        public SpecialFromDefectQueueTask(IDefect defect, DefectSelectionAction action) : base(SequentialTaskType.SpecialInspection)
        {
            RegisteredRepeat = defect.RegisteredRepeat;
            InspectionResult = defect.InspectionResult;
            Action = action;
        }

        public IRegisteredRepeat RegisteredRepeat { get; }

        public IInspectionResult InspectionResult { get; }

        public DefectSelectionAction Action { get; }
    }

    /// <summary>
    /// The roll map was released: the live inspection goes on.
    /// </summary>
    public class SpecialFromRollMapContinueTask : SequentialTask
    {
        public SpecialFromRollMapContinueTask() : base(SequentialTaskType.SpecialFromRollMapContinue)
        {
        }
    }

    /// <summary>
    /// The last live view is shown again instead of an offline image.
    /// </summary>
    public class SpecialShowLastDefaultLiveViewTask : SequentialTask
    {
        public SpecialShowLastDefaultLiveViewTask() : base(SequentialTaskType.SpecialShowLastDefaultLiveView)
        {
        }
    }

    /// <summary>
    /// A defect selected on the roll map: its images, read from the defect file, with what is
    /// needed to draw the waste and defect areas on them.
    /// </summary>
    public class ShowDefectImageTask : SequentialTask
    {
        public ShowDefectImageTask() : base(SequentialTaskType.ShowDefectImageTask)
        {
        }

        public DefectImageBuffers DefectImages { get; set; }

        public uint WasteMask { get; set; }

        public uint DisabledLanesMask { get; set; }

        public IRepeatConfig RepeatConfig { get; set; }

        public IEnumerable<TypedInspectionRect> DefectRects { get; set; }

        public Rectangle? DefectBoundingBox { get; set; }

        /// <summary>
        /// The part of the image to zoom to (the smallest rectangle around the defects).
        /// </summary>
        public Rectangle? MinDefectRectangle { get; set; }

        public int Repeat { get; set; }
    }
}
