/*
 * Read-only settings for PDF comparison: barcode format, sample and substitution strings,
 * directories for PDFs and reports, and flags for barcode loading, automatic opening and
 * confirmation.
 */
using System.Diagnostics.Eventing;

namespace TubeContracts.Configuration
{
  public interface IPdfComparisonConfiguration
  {
    string BarcodeFormat { get; }
    string BarcodeSample { get; }
    string BarcodeSubstitution { get; }
    bool CanLoadFromBarcode { get; }
    bool InspectionWithoutComparison { get; }
    bool LoadFromBarcode { get; }
    bool OpenComparisonAutomatically { get; }
    string PdfDirectory { get; }
    string ReportDirectory { get; }
    bool ShowConfirmationMessage { get; }
    bool BarcodeReaderAvailable { get; }
    bool ConfirmationRequired { get; }
  }

}
