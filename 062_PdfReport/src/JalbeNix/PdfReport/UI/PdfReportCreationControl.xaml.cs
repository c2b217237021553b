/*
 * WPF user control for creating a PDF report; it loads its XAML layout and exposes the translated
 * report-creation text as its title.
 */
using JalbeNix.PdfReport.Resources;

using TubeContracts.MVVM;

namespace JalbeNix.PdfReport.UI
{
  /// <summary>
  /// Interaction logic for PdfReportCreationControl.xaml
  /// </summary>
  public partial class PdfReportCreationControl : TubeWpfControls.NotifyingUserControl, IViewBase
  {
    public string Title => Translations.CREATE_REPORT;
    public PdfReportCreationControl()
    {
      InitializeComponent();
    }
  }
}
