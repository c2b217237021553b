/*
 * Shows the calibration-validation window and, when the user accepts, saves the validation images
 * and a JSON report to the configuration directory. The service registers itself on construction.
 * Initialize must then find both the distortion and conversion services before ValidateCalibration
 * is allowed. One ValidationWindow is created lazily and reused for every validation. Its
 * calibration-image requests are re-raised through NewCalibrationImageRequested on a thread-pool
 * task.
 */
using AuxiliaryFunctions.IO;

using Newtonsoft.Json;

using NLog;
using JalbeNix.ServiceRegistry;
using JalbeNix.PdfValidation.UI.Windows;


using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;

using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.PdfValidation.HorizontalDistortion
{
  public class DistortionUIService : IDistortionUIService
  {
    private IDistortionService distortionService;

    private IUserIOConversionService conversionService;

    private ValidationWindow calibrationWindow;

    /// <summary>
    /// The empty initial handler lets the event be raised without a null check.
    /// </summary>
    public event Action NewCalibrationImageRequested = () => {};

    public bool Initialized { get; private set; }

    public ServiceType ServiceType => ServiceType.DistortionUI;
    
    public DistortionUIService()
    {
      this.Register();
    }

    public void Initialize()
    {
      this.distortionService = (IDistortionService)this.GetRegistry()[ServiceType.Distortion];
      this.conversionService = (IUserIOConversionService)this.GetRegistry()[ServiceType.UserIOConversion];
      // If either service is missing, Initialized stays unchanged, so it remains false unless an
      // earlier call succeeded.
      if (this.distortionService == null || this.conversionService == null)
        return;
      this.Initialized = true;
    }

    private void InitCalibrationWindow()
    {
      // Only the first call creates the window and subscribes, so the handler is never attached
      // twice.
      if (calibrationWindow != null)
      {
        return;
      }

      calibrationWindow = new ValidationWindow();
      calibrationWindow.CalibrationImageRequested += OnCalibrationImageRequested;
      calibrationWindow.ValidationMode = ValidationMode.Calibration;
    }
    
    private void OnCalibrationImageRequested()
    {
      // The task is not awaited, so the window's event returns at once while subscribers run on a
      // pool thread.
      _ = Task.Run(() =>
      {
        NewCalibrationImageRequested();
      });
    }

    public void ValidateCalibration(Bitmap bitmap)
    {
      // Throws until Initialize has found both required services.
      if (!Initialized)
      {
        throw new InvalidOperationException("DistortionUIService not initialized");
      }

      InitCalibrationWindow();

      calibrationWindow.ValidateCalibration(bitmap);

      // The report is written only when the dialog result is true.
      if (calibrationWindow.ShowDialog())
      {
        SaveValidationReport();
      }
    }

    private static Logger log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Nothing is written when no reference image is selected. The two camera-reference PNGs are
    /// saved outside any try block, so a failure there reaches ValidateCalibration's caller.
    /// </summary>
    private void SaveValidationReport()
    {
      IReferenceImageService refImgSvc = ServiceRegistry.ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageService;
      IWebViewingSettings settings = Settings[SettingsType.WebViewing] as IWebViewingSettings;

      var repeatInfo = refImgSvc.ReferenceImageInfo;

      if (repeatInfo.IsEmpty)
      {
        return;
      }

      repeatInfo.CurrentSelection.ToBitmap(false, null, null, false, false)
        .Save(Path.Combine(AuxiliaryFunctions.IO.Directories.PathConfig, "CalibrationValidation_CameraReferenceImage.png"));

      distortionService.Distort(calibrationWindow.CameraReference.Bitmap, true, true)
        .Save(Path.Combine(AuxiliaryFunctions.IO.Directories.PathConfig, "CalibrationValidation_RedistortedReferenceImage.png"));

      var webViewingUserSettings = (IWebViewingUserSettings)settings;

      // With live-image rotation on, each image is copied, turned 180 degrees and saved inside its
      // own try block. A failed save is logged as a warning and the remaining images are still
      // written.
      if (webViewingUserSettings.RotateLiveImage)
      {

        try
        {
          //Rotate on the fly to save bitmaps

          //PdfReference
          Bitmap bmp = new Bitmap(calibrationWindow.PdfReference.Bitmap);
          bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
          bmp.Save(Path.Combine(AuxiliaryFunctions.IO.Directories.PathConfig, "CalibrationValidation_PdfRenderedImage.png"));
          bmp.Dispose();
        }
        catch (Exception ex)
        {
          log.Warn(ex, "Couldn't save CalibrationValidation_PdfRenderedImage.png");
        }
        try
        {
          //ValidatedView

          Bitmap bmp = new Bitmap(calibrationWindow.ValidatedView.Bitmap);
          bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
          bmp.Save(Path.Combine(AuxiliaryFunctions.IO.Directories.PathConfig, "CalibrationValidation_ComparisionView.png"));
          bmp.Dispose();
        
        }
        catch (Exception ex)
        {
          log.Warn(ex, "Couldn't save CalibrationValidation_ComparisionView.png");
        }

        try
        {
          //CameraReference

          Bitmap bmp = new Bitmap(calibrationWindow.CameraReference.Bitmap);
          bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
          bmp.Save(Path.Combine(AuxiliaryFunctions.IO.Directories.PathConfig, "CalibrationValidation_UndistortedReferenceImage.png"));
          bmp.Dispose();
        }
        catch (Exception ex)
        {
          log.Warn(ex, "Couldn't save CalibrationValidation_UndistortedReferenceImage.png");
        }


      }
      else
      {
        // Without rotation, the images are saved as they are, and any that are null are skipped.
        calibrationWindow.PdfReference?.Save(Path.Combine(AuxiliaryFunctions.IO.Directories.PathConfig, "CalibrationValidation_PdfRenderedImage.png"));
        calibrationWindow.ValidatedView?.Save(Path.Combine(AuxiliaryFunctions.IO.Directories.PathConfig, "CalibrationValidation_ComparisionView.png"));
        calibrationWindow.CameraReference?.Save(Path.Combine(AuxiliaryFunctions.IO.Directories.PathConfig, "CalibrationValidation_UndistortedReferenceImage.png"));
      }

      File.WriteAllText(Path.Combine(AuxiliaryFunctions.IO.Directories.PathConfig, Files.PDFValidationReportFileName),
        JsonConvert.SerializeObject(new ValidationReport(), Formatting.Indented));
    }
    
    /// <summary>
    /// The property initializers take settings snapshots from the settings logger, and the local
    /// time, at the moment the report is constructed.
    /// </summary>
    private class ValidationReport
    {
      public IWebViewingSettings WebViewingSettings { get; set; } = (Services[ServiceType.SettingsLogger] as ISettingsLogger).GetSnapshot(SettingsType.WebViewing) as IWebViewingSettings;

      public IStripeCameraSettings StripeCameraSettings { get; set; } = (Services[ServiceType.SettingsLogger] as ISettingsLogger).GetSnapshot(SettingsType.StripeCamera) as IStripeCameraSettings;

      public IHardwareSettings HardwareSettings { get; set; } = (Services[ServiceType.SettingsLogger] as ISettingsLogger).GetSnapshot(SettingsType.Hardware) as IHardwareSettings;

      public DateTime ValidationDate { get; set; } = DateTime.Now;
    }
  }
}
