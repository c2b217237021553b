/*
 * Contract for creating named PDF reports from a setup; ReportGeneratedAsync passes a string and a
 * flag.
 */
namespace JalbeNix.ServiceRegistry
{
  using System;

  using TubeContracts.PdfReport;

  public interface IPdfReportService
  {
    event Action<string, bool> ReportGeneratedAsync;
    bool UseCurrentRoll { get; set; }
      void CreateReport(string name, IPdfReportSetup setup, bool show);
    }

}
