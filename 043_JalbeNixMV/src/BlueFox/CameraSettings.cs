/*
 * Reads and writes the settings of a BlueFox camera through the acquire driver's property objects.
 * Every setter writes the hardware property first and then mirrors the value into m_proxySettings.
 * Load checks the settings file and, with the device stopped, loads it into the camera, sets fixed
 * processing parameters and then calls Synchronize, which replays the proxy values through the
 * setters to the camera. Save goes through the same stop-and-restart wrapper. HasFlatFieldData
 * scans the settings XML before loading, and its result decides whether the flat-field filter is
 * switched on for non-raw colour modes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using System.Threading;
using mv.impact.acquire;
using mv.impact.acquire.GenICam;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.Exceptions;
using JalbeNix.Vision.Settings;
using JalbeNix.Vision.Services;
using Size = System.Drawing.Size;

namespace JalbeNix.MV.BlueFox
{
   /// <summary>
   /// This is the concrete impelemtation for the MatrixVision BlueFox Camera system
   /// </summary>
   public partial class CameraSettings : CameraSettingsBase
   {
      #region Private members

      private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

      /// <summary>
      /// Storage flag passed to both loadSetting and saveSetting, so loading and saving use the
      /// same storage location.
      /// </summary>
      private const TStorageFlag PersistentStorageFlag = (TStorageFlag)0x1000;

      /// <summary>
      /// Set by LoadSettings from the file being loaded, before any setter runs, and read by the
      /// ColorProcessingMode setter.
      /// </summary>
      private bool m_HasFlatField;
      /// <summary>
      /// Output-line control used only by the ExternalTriggerIsEnabled setter to choose the line
      /// source and its inversion.
      /// </summary>
      DigitalIOControl DigitalIOControl
      {
         get { return (camera.CameraIO as CameraIO).DigitalIOControl; }
      }

      #endregion

      #region IStillCameraCapture Interface

      public override Rectangle Aoi
      {
         get
         {
            return
               new Rectangle(
                  (int)camera.ImageFormatControl.offsetX.read(),
                  (int)camera.ImageFormatControl.offsetY.read(),
                  (int)camera.ImageFormatControl.width.read(),
                  (int)camera.ImageFormatControl.height.read());
         }
         // The offsets are zeroed first so that width and height are written against the whole
         // sensor, and the new offsets are applied afterwards. Width and height are clamped
         // between the property minimum and the sensor maximum, so a requested width of 5000 on a
         // 1280-wide maximum becomes 1280. The offsets are written as given, and the proxy stores
         // the unclamped rectangle.
         set
         {
            camera.ImageFormatControl.offsetX.write(0);
            camera.ImageFormatControl.offsetY.write(0);
            camera.ImageFormatControl.width.write(
               Math.Max(camera.ImageFormatControl.width.minValue, Math.Min(camera.ImageFormatControl.widthMax, value.Width))
               );
            camera.ImageFormatControl.height.write(
               Math.Max(camera.ImageFormatControl.height.minValue, Math.Min(camera.ImageFormatControl.heightMax, value.Height))
               );
            camera.ImageFormatControl.offsetX.write(value.X);
            camera.ImageFormatControl.offsetY.write(value.Y);
            m_proxySettings.Aoi = value;
         }
      }

      public override bool MirrorUpDown
      {
         // Delegates to whichever mirroring object the ApplyMirroringOnCamera setter last created.
         get { return mirroringControl.GetUpDown(); }
         set
         {
            mirroringControl.SetUpDown(value);
            m_proxySettings.MirrorUpDown = value;
         }
      }

      public override bool MirrorLeftRight
      {
         get { return mirroringControl.GetLeftRight(); }
         set
         {
            mirroringControl.SetLeftRight(value);
            m_proxySettings.MirrorLeftRight = value;
         }
      }

      public override TimeSpan ExposureTime
      {
         get
         {
            // The camera value is multiplied by 10 to get TimeSpan ticks, which are 100 ns each,
            // so the camera value is taken as microseconds. For example, a reading of 5000 gives
            // 50000 ticks, which is 5 ms.
            return TimeSpan.FromTicks((long)camera.AcquisitionControl.exposureTime.read() * 10);
         }
         set
         {
            // The reverse conversion divides ticks by 10, so any part of a TimeSpan below one
            // microsecond is dropped.
            camera.AcquisitionControl.exposureTime.WriteValueInRange(value.Ticks / 10);
            m_proxySettings.ExposureTime = value;
         }
      }

      public override bool ExternalTriggerIsEnabled
      {
         get
         {
            // Reports true only when triggerMode reads exactly 1, and false for any other value.
            return camera.AcquisitionControl.triggerMode.read() == 1;
         }
         set
         {
            // Both branches write the line source, then the inverter, then the trigger mode. Only
            // the source name and the mode value (1 on, 0 off) differ between them.
            if (value)
            {
               DigitalIOControl.lineSource.writeS("Timer1Active");
               // http://www.matrix-vision.com/manuals/acquire/TrigButtons.html
               DigitalIOControl.lineInverter.write(TBoolean.bFalse);
               camera.AcquisitionControl.triggerMode.write(1);
            }
            else
            {
               DigitalIOControl.lineSource.writeS("ExposureActive");
               DigitalIOControl.lineInverter.write(TBoolean.bFalse);
               camera.AcquisitionControl.triggerMode.write(0);
            }
            m_proxySettings.ExternalTriggerIsEnabled = value;
         }
      }

      public override Size SensorSize
      {
         get 
            {
                return new Size(
               (int)camera.ImageFormatControl.sensorWidth.read(),
               (int)camera.ImageFormatControl.sensorHeight.read());
            }
      }

      /// <summary>
      /// This camera has no sensor shift, so the default (0,0) point is returned.
      /// </summary>
      public override Point SensorShift => default(Point);

        public override string SettingsFileExtension
      {
         get { return ".xml"; }
      }

      public override double FrameRate
      {
         get { return camera.AcquisitionControl.acquisitionFrameRate.read(); }
         set
         {
            camera.AcquisitionControl.acquisitionFrameRate.WriteValueInRange(value);
            m_proxySettings.FrameRate = value;
         }
      }

      protected bool ShutterModeSupported
      {
         get { return false; }
      }

      /// <summary>
      /// Both accessors throw, so callers must not read or write this property on this camera.
      /// </summary>
      public override HardwareDefinitionEntry ShutterMode
      {
         get { throw new UnsupportedPropertyException(); }
         set { throw new UnsupportedPropertyException(); }
      }

      public override int ShutterModeIndex
      {
         get { return 0; }
      }

      public override double ColorSaturationByMatrixCalculation
      {
         // Returned from the proxy rather than the camera, because the saturation is applied by
         // SaturationHandler and not held in a readable camera property.
         get { return m_proxySettings.ColorSaturationByMatrixCalculation; }
         set
         {
            SaturationHandler.Apply(value);
            m_proxySettings.ColorSaturationByMatrixCalculation = value;
         }
      }

      public override HardwareDefinitionEntry BayerDefinition
      {
         // Reading has a side effect. When the camera reports auto, packed or linear-packed
         // conversion, the getter writes linear interpolation to the camera and rereads it. The
         // mode's numeric value then indexes BayerDefinitions, so the list order must match the
         // enum numbering.
         get
         {
            var mode = camera.ImageProcessing.bayerConversionMode.read();
            if (mode == TBayerConversionMode.bcmAuto ||
                mode == TBayerConversionMode.bcmPacked ||
                mode == TBayerConversionMode.bcmLinearPacked)
            {
               camera.ImageProcessing.bayerConversionMode.write(TBayerConversionMode.bcmLinearInterpolation);
               mode = camera.ImageProcessing.bayerConversionMode.read();
            }
            return Definitions.Instance.BayerDefinitions.Elements[(int)mode];
         }
         set
         {
               // Colour processing is forced to Bayer before the conversion mode is set.
               // Synchronize therefore sets BayerDefinition before ColorProcessingMode, so that
               // the stored colour mode overwrites this one.
               camera.ImageProcessing.colorProcessing.write(TColorProcessingMode.cpmBayer);
               camera.ImageProcessing.bayerConversionMode.write((TBayerConversionMode)value.HardwareConstant);
               m_proxySettings.BayerDefinition = value;
          }
      }

      /// <summary>
      /// Use <see cref="TColorProcessingMode.cpmBayer"/> if bayer setting is not represented correctly
      /// </summary>
      public override HardwareDefinitionEntry ColorProcessingMode
      {
         get
         {
            // Like the BayerDefinition getter, this may write to the camera. An auto,
            // Bayer-to-mono or raw-to-planes mode is replaced by Bayer before the enum value
            // indexes ColorProcessingDefinitions.
            TColorProcessingMode mode = camera.ImageProcessing.colorProcessing.read();
            if (mode == TColorProcessingMode.cpmAuto ||
                mode == TColorProcessingMode.cpmBayerToMono ||
                mode == TColorProcessingMode.cpmRawToPlanes)
            {
               camera.ImageProcessing.colorProcessing.write(TColorProcessingMode.cpmBayer);
               mode = camera.ImageProcessing.colorProcessing.read();
            }
            return Definitions.Instance.ColorProcessingDefinitions.Elements[(int)mode];
         }
         set
         {
            TColorProcessingMode mode = (TColorProcessingMode)value.HardwareConstant;
            camera.ImageProcessing.colorProcessing.write(mode);

            Memory.ZeroBuffers(camera);
            m_proxySettings.ColorProcessingMode = value;

            // In raw mode both flat-field filtering and colour twist are switched off. In other
            // modes colour twist is on, and flat field is on only when the last loaded settings
            // file contained flat-field data.
            if (mode == TColorProcessingMode.cpmRaw)
            {
               camera.ImageProcessing.flatFieldFilterMode.write(TFlatFieldFilterMode.ffmOff);
               camera.ImageProcessing.colorTwistEnable.write(TBoolean.bFalse);
            }

            else
            {
               camera.ImageProcessing.flatFieldFilterMode.write(m_HasFlatField ? TFlatFieldFilterMode.ffmOn : TFlatFieldFilterMode.ffmOff);
               camera.ImageProcessing.colorTwistEnable.write(TBoolean.bTrue);
            }
         }
      }

      protected bool CurrentBayerDefinitionSupported
      {
         get { return false; }
      }

      protected bool ColorSaturationUVChannelBasedSupported
      {
         get { return false; }
      }

      #endregion

      #region Eigenschaften

      /// <summary>
      ///     To decide if a correction of the images shall be done by driver or by camera (note: not supported by all cameras)
      /// </summary>
      public override bool ApplyMirroringOnCamera
      {
         get { return applyMirroringOnCamera; }
         // Replacing mirroringControl changes where MirrorUpDown and MirrorLeftRight take effect,
         // so this setter has to run before those two setters, as it does in Synchronize.
         set
         {
            applyMirroringOnCamera = value;
            if (value)
            {
               mirroringControl = new MirroringByCamera(this);
            }
            else
            {
               mirroringControl = new MirroringByDriver(this);
            }
            m_proxySettings.ApplyMirroringOnCamera = value;
         }
      }

      #endregion

      #region Implementation of ICameraDeviceSettings

      /// <summary>
      /// Goes directly on the camera without any proxy image processing
      /// </summary>
      public override double DigitalGain
      {
         // The gain property refers to whichever stage gainSelector currently selects, so the
         // selector is rewritten before every read or write.
         get
         {
            // gain of all camera stages
            camera.AnalogControl.gainSelector.writeS("DigitalAll");
            return camera.AnalogControl.gain.read();
         }
         set
         {
            // gain of all camera stages
            camera.AnalogControl.gainSelector.writeS("DigitalAll");
            // The value is clamped to the gain limits, for example 20 with a maximum of 12 becomes
            // 12. It is written only if it differs from the current reading. When the values are
            // equal, neither the camera nor the proxy is updated.
            var ensuredGainValue = RangeCheck(camera.AnalogControl.gain, value);
            if (ensuredGainValue != DigitalGain)
            {
               camera.AnalogControl.gain.write(ensuredGainValue);
               m_proxySettings.DigitalGain = ensuredGainValue;
            }
         }
      }

      /// <summary>
      /// realHeight is read back from Aoi after writing, so it is the height the camera accepted
      /// after clamping. The out height from AoiCalculator is not passed on.
      /// </summary>
      public override void ApplyAoi(int desiredHeight, int verticalOffset, out int realHeight)
      {
         int height;
         Aoi = AoiCalculator.Calculate(desiredHeight, verticalOffset, out height);
         realHeight = Aoi.Height;
      }

      /// <summary>
      /// Assigning DefaultFileName here means later calls see the requested name, even when the
      /// suffixed file is the one actually loaded.
      /// </summary>
      public override void Load(string fileName)
      {
         DefaultFileName = fileName;
         string name = DefaultFileName;
         bool suffixFileExists = false;
         if (!string.IsNullOrEmpty(FileSuffix))
         {
            // The suffixed name is built as directory plus base name plus FileSuffix plus ".xml",
            // so "cfg/cam.xml" with suffix "_A" becomes "cfg/cam_A.xml". If that file fails the
            // check, FileSuffix is cleared and later loads skip this step.
            string testFile = Path.Combine(Path.GetDirectoryName(name), Path.GetFileNameWithoutExtension(name) + FileSuffix + SettingsFileExtension);
            if (FileValidator.CheckFile(testFile))
            {
               name = testFile;
               suffixFileExists = true;
            }
            else
            {
               FileSuffix = null;
            }
         }

         if (!suffixFileExists && !FileValidator.CheckFile(name))
         {
            throw new MVCameraException("Settings file '" + name + "' for camera '" + camera.SerialNumber + " does not exist!");
         }
         FileValidator.Validate(name, true);

         // Loading runs with the device stopped. Synchronize runs afterwards and pushes the proxy
         // values over the values that were just loaded.
         StopRequiredInvoker(name, LoadSettings);

         Synchronize();
      }

      private void LoadSettings(string f)
      {
         // Evaluated before loadSetting, so the flag reflects the file's XML even if the camera
         // load then fails and the file is restored.
         m_HasFlatField = HasFlatFieldData(f);

         int result = camera.FunctionInterface.loadSetting(f, PersistentStorageFlag);
         // On a load error, the file is backed up with a timestamp and restored, and the load is
         // retried once. If the restore fails or the retry also errors, an MVCameraException with
         // the last result is thrown.
         if (Camera.IsError(result))
         {
            log.Error(string.Format("Camera error '{0}' occurred, while trying to load camera settings!", result));
            FileValidator.MakeBackupWithTimestamp(f);
            bool recovered = FileValidator.Restore(f);
            if (recovered)
            {
               result = camera.FunctionInterface.loadSetting(f, PersistentStorageFlag);
               recovered = !Camera.IsError(result);
            }
            if (!recovered)
            {
               throw new MVCameraException(result, camera.SerialNumber, "Failed to load camera settings '" + f + "'!");
            }
         }
         try
         {
            // A backup failure is only logged, because the settings are already loaded into the
            // camera at this point.
            FileValidator.Backup(f);
         }
         catch (Exception ex)
         {
            log.Warn(ex, "Backup of file '" + f +  ")' failed!");
         }

         // Runs after the load so that the fixed values override whatever the file set for these
         // parameters.
         SetImmutableParams();

         base.Load(f);
      }

      public override void Save()
      {
         base.Save();
      }

      public override void Save(string fileName)
      {
         StopRequiredInvoker(fileName, SaveSettings);
      }

      private void SaveSettings(string f)
      {
         int result = 0;
         int attempts = 0;
         // Up to 10 attempts are made, with a 30 ms pause after each failure, so ten failures take
         // at least 300 ms before the exception. On success, attempts holds the number of failed
         // tries, and the warning appears only if the first try failed.
         for (; attempts < 10; attempts++)
         {
            result = camera.FunctionInterface.saveSetting(f, PersistentStorageFlag);
            if (!Camera.IsError(result))
            {
               break;
            }
            Thread.Sleep(30);
         }

         if (Camera.IsError(result))
         {
            throw new MVCameraException(result, camera.SerialNumber, "Failed to save camera settings '" + f + "'!");
         }
         if (attempts > 0)
         {
            log.Warn(String.Format("Required {0} times to save settings of camera {1}!", attempts, camera.SerialNumber));
         }
      }

      private void Synchronize()
      {
         // Order matters here. ApplyMirroringOnCamera comes before the mirror flags it redirects,
         // and BayerDefinition comes before ColorProcessingMode, whose setter writes the final
         // colour mode. A null definition in the proxy falls back to a fixed entry of the matching
         // definitions list.
         Aoi = m_proxySettings.Aoi;
         ApplyMirroringOnCamera = m_proxySettings.ApplyMirroringOnCamera;
         BayerDefinition = m_proxySettings.BayerDefinition == null ? Definitions.Instance.BayerDefinitions.Elements[1] : m_proxySettings.BayerDefinition;
         ColorProcessingMode = m_proxySettings.ColorProcessingMode == null ? Definitions.Instance.ColorProcessingDefinitions.Elements[2] : m_proxySettings.ColorProcessingMode;
         BlackLevelSettings.Offset = m_proxySettings.BlackLevelSettings.Offset;

         ColorSaturationByMatrixCalculation = m_proxySettings.ColorSaturationByMatrixCalculation;
         ExposureTime = m_proxySettings.ExposureTime;
         ExternalTriggerIsEnabled = m_proxySettings.ExternalTriggerIsEnabled;

         MirrorLeftRight = m_proxySettings.MirrorLeftRight;
         MirrorUpDown = m_proxySettings.MirrorUpDown;
         // Through the DigitalGain setter, the proxy value is clamped to the camera's current gain
         // range before it is written.
         DigitalGain = m_proxySettings.DigitalGain;

      }

      void StopRequiredInvoker(string fileName, Action<string> a)
      {
         // The device is restarted only if it was running on entry, so a stopped camera stays
         // stopped after a load or save.
         bool deviceStarted = camera.DeviceStarted;
         if (deviceStarted)
            camera.StopDevice();

         a(fileName);

         if (deviceStarted)
            camera.StartDevice(); // <-- no force deviceStarted, only started if we have stopped before
      }

      private void SetImmutableParams()
      {
         // Each write is wrapped separately, so one failing parameter is logged and the remaining
         // ones are still attempted.
         SetImmutableParam(() => camera.BasicDeviceSettings.imageRequestTimeout_ms.write(0));
         SetImmutableParam(() => camera.SystemSettings.imageProcessingOptimization.write(TImageProcessingOptimization.ipoMaximizeSpeed));
         SetImmutableParam(() => camera.SystemSettings.imageProcessingMode.write(TImageProcessingMode.ipmDefault));
      }

      private void SetImmutableParam(Action setterAction)
      {
         try
         {
            setterAction();
         }
         catch (Exception ex)
         {
            log.Error(ex, "Failed to set immutable parameter.");
         }
      }

      #endregion

      #region Ranges and status

      /// <summary>
      /// Clamps to the property's limits, so with a range of 0 to 12, a value of -3 becomes 0 and
      /// 15 becomes 12.
      /// </summary>
      private double RangeCheck(PropertyF prop, double value)
      {
         return Math.Max(prop.minValue, Math.Min(prop.maxValue, value));
      }


      /// <summary>
      /// Only "DigitalGain" is supported, and any other name throws ArgumentException. The selector
      /// is written first so that the limits returned are those of the digital gain stage.
      /// </summary>
      public override ParameterInfo<double> GetParameterStatus(string parameterName)
      {
         if (parameterName == "DigitalGain")
         {
            // gain of all camera stages
            camera.AnalogControl.gainSelector.writeS("DigitalAll");
            {
               return new ParameterInfo<double>(
                  camera.AnalogControl.gain.minValue,
                  camera.AnalogControl.gain.maxValue,
                  parameterName
                  );
            }
         }                      
         throw new ArgumentException("Range not yet implemented for parameter " + parameterName);         
      }

      #endregion

      /// <summary>
      /// Flat-field data is present when a non-empty Value lies within the FlatFieldFilterParameter
      /// property inside the DeviceSpecificData PropList. The method returns true on the first such
      /// value. A missing file, unreadable XML or any other exception yields false.
      /// </summary>
      internal static bool HasFlatFieldData(string xmlFilePath)
      {
         bool hasFlatFieldData = false;
         try
         {
            using (XmlReader xmlReader = XmlReader.Create(xmlFilePath))
            {
               while (xmlReader.Read())
               {
                  if (xmlReader.IsStartElement()
                      && xmlReader.Name == "PropList"
                      && xmlReader["name"] == "DeviceSpecificData")
                  {
                     // The inner loop continues on the same reader from the DeviceSpecificData
                     // start tag and leaves at the first closing PropList tag.
                     while (xmlReader.Read())
                     {
                        if (xmlReader.IsStartElement())
                        {
                           if (xmlReader.Name == "Property" &&
                                        xmlReader["name"] == "FlatFieldFilterParameter")
                           {
                              // Only the property's own content is searched for a Value
                              // element.
                              using (XmlReader propertyReader = xmlReader.ReadSubtree())
                              {
                                 while (propertyReader.Read())
                                 {
                                    if (propertyReader.IsStartElement() && propertyReader.Name == "Value")
                                    {
                                       // ReadElementContentAsString moves past the Value element,
                                       // so an empty Value does not end the search. Later Value
                                       // elements inside the same property are still checked.
                                       hasFlatFieldData = !string.IsNullOrEmpty(propertyReader.ReadElementContentAsString());
                                       if (hasFlatFieldData)
                                       {
                                          return true;
                                       }
                                    }
                                 }
                              }
                           }
                        }
                        else if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == "PropList")
                        {
                           break; // stop if you reach the end of the XML element node "DeviceSpecificData" to save time and resources
                        }
                     }
                  }
               }
            }
         }
         catch (Exception ex)
         {
            log.Warn(ex, "Error looking for flatfield data. Assuming not available.");
         }
         return hasFlatFieldData;
      }

   }
}
