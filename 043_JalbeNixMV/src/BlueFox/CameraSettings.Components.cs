/*
 * Groups the camera's settings parts. The constructor builds mirroring, saturation, black level,
 * gain and AOI helpers around the one camera it is given. Colour saturation per UV channel is
 * refused on both read and write.
 */
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.Exceptions;

namespace JalbeNix.MV.BlueFox
{
   /// <summary>
   /// The other half of the partial class: the camera and the parts the constructor assigns.
   /// </summary>
   public partial class CameraSettings
   {
      internal readonly Camera camera;
      private IMirroringControl mirroringControl;
      private bool applyMirroringOnCamera;
      private readonly SaturationHandling SaturationHandler;

      public CameraSettings(Camera camera, ref ICameraSettingsProxy proxySettings) : base(ref proxySettings)
      {
         // The camera is assigned before this instance is handed to MirroringByDriver and the AOI
         // calculator, so the field is already set when they receive it.
         this.camera = camera;
         mirroringControl = new MirroringByDriver(this);
         SaturationHandler = new SaturationHandling(camera);
         BlackLevelSettings = new BlackLevelSettings(camera);
         GainSettings = new GainSettings(camera);
         AoiCalculator = new BluefoxAoiCalculator(this, 4);
      }

      public override AoiCalculator AoiCalculator { get; }

      /// <summary>
      /// Set by the caller's acquisition settings.
      /// </summary>
      public override IAoiSettings AoiSettings { get; set; }

      public override IBlackLevelSettings BlackLevelSettings { get; }

      public override IGainSettings GainSettings { get; }

      /// <summary>
      /// Both accessors throw UnsupportedPropertyException, so callers must not read or write this
      /// setting on this camera.
      /// </summary>
      public override ColorSaturationUVParameter ColorSaturationUVChannelBased
      {
         get { throw new UnsupportedPropertyException(); }
         set { throw new UnsupportedPropertyException(); }
      }
   }
}
