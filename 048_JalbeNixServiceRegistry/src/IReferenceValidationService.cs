/*
 * Contract for validating a reference image. ValidateImage takes a bitmap and its height in
 * millimetres, and ReferenceValidated is its event. It exposes the validated view, the camera and
 * PDF references and a mask as images, along with VDP regions, configured and broken PDF files and
 * a die cut string. CreateMask builds a zone mask from a color mapping, and Clear resets the
 * service.
 */
using System.Collections.Generic;
using System.Drawing;
using TubeContracts.Enums;
using TubeContracts.Imaging;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry
{
  using System;
  using TubeContracts.Infrastructure;
  using JalbeNix.ServiceRegistry.ServiceContracts;
  using TubeContracts.Imaging;
  using TubeContracts.Enums;

  public interface IReferenceValidationService : IInitializableService, IService
    {
        event Action ReferenceValidated;

        void ValidateImage(Bitmap image, double imageHeightMM);
        void ReviewValidatedView();
        bool CreateMask(Bitmap reference,ZoneType currentZoneType, Dictionary<ZoneType,Color> zoneToColorMapping);
        IImage ValidatedView { get;}
        IImage CameraReference { get; }
        IImage PdfReference { get; }
        IImage Mask { get;}

       IEnumerable<IVDPRegion> VDPRegions { get;}

        string[] PdfFiles { get; set; }
        string DieCut { get; set; }
        string[] BrokenPdfFiles { get; }
        void Clear();
        bool FileOpenButtonVisible { get; set; }
        bool ReferenceImageComparedAgainstPDF { get;}
    }
}
