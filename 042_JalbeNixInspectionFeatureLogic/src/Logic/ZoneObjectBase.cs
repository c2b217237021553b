/*
 * Abstract base for zone inspection objects. It keeps the reference images, a region of interest
 * clipped to the reference image, a stopwatch, the lane service and a BGRA-to-gray converter.
 * Initialize stores the images and, for variable-data zones, hands the zone data to the subclass
 * and then builds the evaluation strategy from a static table keyed by
 * VariableDataEvaluationLogic. Initialize must run before ReferenceBoundaries or SetValidRoi are
 * used, because both read the reference image.
 */
using System.Diagnostics;
using System.Drawing;
using AuxiliaryFunctions.CommandLineParser;
using ImagingCore;
using Brilato.Core.ImageProcessing;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.InspectionFeatureLogic.ResultEvaluation;
using TubeContracts;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features;

using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using System.Collections.Generic;

namespace JalbeNix.InspectionFeatureLogic.Logic
{
  public abstract class ZoneObjectBase
  {
    /// <summary>
    /// Read once, when the type is first initialised; it is true unless a command-line argument
    /// matching "NoMIL:(.+)" is set.
    /// </summary>
    protected static readonly bool s_UseMIL = !Arguments.Instance["NoMIL:(.+)"].IsSet;

    public ZoneObjectBase()
    {
      // Every construction fills the same shared static table again, and indexer assignment
      // overwrites existing keys, so building several instances does not throw as Add would.
      s_evaluatorFactory[VariableDataEvaluationLogic.NoInspection] = () => new NoInspectionStrategy();
      s_evaluatorFactory[VariableDataEvaluationLogic.Static] = () => new StaticCodeStrategy();
      s_evaluatorFactory[VariableDataEvaluationLogic.Increment] = () => new IncrementStrategy();
      s_evaluatorFactory[VariableDataEvaluationLogic.Decrement] = () => new DecrementStrategy();
      s_evaluatorFactory[VariableDataEvaluationLogic.Database] = () => new DataBaseInspectionStrategy();
      s_evaluatorFactory[VariableDataEvaluationLogic.IncrementString] = () => new IncrementAlphaNumericStrategy();
      s_evaluatorFactory[VariableDataEvaluationLogic.DecrementString] = () => new DecrementAlphaNumericStrategy();
    }

    /// <summary>
    /// Reading this before a reference image is stored fails on the null m_referenceImage.
    /// </summary>
    protected Rectangle ReferenceBoundaries => new Rectangle(0, 0, m_referenceImage.Width, m_referenceImage.Height);

    public IResultEvaluationStrategy CurrentEvaluationStrategy { get; protected set; }

    protected WpfImage m_referenceImage;
    protected WpfImage m_referenceImageCalibrated;
    protected Rectangle m_roi;
    protected Stopwatch m_stopWatch = new Stopwatch();

    protected void Initialize<T>(WpfImage reference, WpfImage referenceImageCalibrated, T zoneData)
    {
      m_referenceImage = reference;

      // Passing null keeps any calibrated reference stored by an earlier call.
      if (referenceImageCalibrated != null)
      {
        m_referenceImageCalibrated = referenceImageCalibrated;
      }

      // Only VariableDataZoneData triggers zone handling and strategy selection; for other types
      // only the images are stored.
      if (zoneData is VariableDataZoneData variableDataZoneData)
      {
        HandleZoneData(variableDataZoneData);
        SetCurrentEvaluationStrategy(variableDataZoneData);
      }
    }

    protected void SetCurrentEvaluationStrategy(IVariableDataZoneData zoneData)
    {
      // A logic value with no table entry throws KeyNotFoundException; each call creates a fresh
      // strategy, so counters are not shared.
      CurrentEvaluationStrategy = s_evaluatorFactory[zoneData.EvaluationLogic]();

      // Each strategy type gets its own settings: increment strategies use IncrementStep,
      // decrement strategies use DecrementStep (default -1), and the string variants also get the
      // Alphabet.
      if (CurrentEvaluationStrategy is IncrementStrategy incrementStrategy)
      {
        incrementStrategy.Step = zoneData.IncrementStep;
      }
      else if (CurrentEvaluationStrategy is DecrementStrategy decrementStrategy)
      {
        decrementStrategy.Step = zoneData.DecrementStep;
      }
      else if (CurrentEvaluationStrategy is IncrementAlphaNumericStrategy incrementAlphaNumericStrategy)
      {
        incrementAlphaNumericStrategy.Step = zoneData.IncrementStep;
        incrementAlphaNumericStrategy.Alphabet = zoneData.Alphabet;
      }
      else if (CurrentEvaluationStrategy is DecrementAlphaNumericStrategy decrementAlphaNumericStrategy)
      {
        decrementAlphaNumericStrategy.Step = zoneData.DecrementStep;
        decrementAlphaNumericStrategy.Alphabet = zoneData.Alphabet;
      }
    }

    protected abstract void HandleZoneData<T>(T zoneData);

    protected delegate IResultEvaluationStrategy CreateEvaluationStrategy();

    /// <summary>
    /// Looked up from the service registry when each instance is created; it is null if the
    /// registered lane service does not implement ISnapshotLaneService.
    /// </summary>
    protected ISnapshotLaneService m_LaneService = ServiceExtensions.Services[ServiceType.Lane] as ISnapshotLaneService;

    protected static readonly IDictionary<VariableDataEvaluationLogic, CreateEvaluationStrategy> s_evaluatorFactory =
      new Dictionary<VariableDataEvaluationLogic, CreateEvaluationStrategy>();

    protected void SetValidRoi(Rectangle roiToCheck)
    {
      // For example, a ROI of (-10, -10, 50, 50) on a 100 by 80 reference becomes (0, 0, 40, 40);
      // a ROI with no overlap becomes Rectangle.Empty.
      roiToCheck.Intersect(ReferenceBoundaries);
      m_roi = roiToCheck;
    }

    protected BGRA2GrayAvx2 m_fastToGrayConverter = new BGRA2GrayAvx2();

    /// <summary>
    /// Only 90, 180 and 270 are recognised. Any other value, including negative or 360, falls back
    /// to Bottom.
    /// </summary>
    protected static SideMarkerOrientation FromDegrees(int rotation)
    {
      switch (rotation)
      {
        case 270:
          return SideMarkerOrientation.Right;
        case 90:
          return SideMarkerOrientation.Left;
        case 180:
          return SideMarkerOrientation.Top;
        default:
          return SideMarkerOrientation.Bottom;
      }
    }

    /// <summary>
    /// Only Red and Blue are mapped explicitly; Green and any other value fall back to the green
    /// channel.
    /// </summary>
    protected int GetConverterChannel(VariableDataColorChannel input)
    {
      switch (input)
      {
        case VariableDataColorChannel.Red:
          return m_fastToGrayConverter.RedChannel;

        case VariableDataColorChannel.Blue:
          return m_fastToGrayConverter.BlueChannel;

        default:
          return m_fastToGrayConverter.GreenChannel;
      }
    }
  }
}
