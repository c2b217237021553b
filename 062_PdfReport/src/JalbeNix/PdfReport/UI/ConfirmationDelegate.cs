/*
 * Callback signature carrying a report name, roll number and production flag.
 */
namespace JalbeNix.PdfReport.UI
{
    public delegate void ConfirmationDelegate(string reportName, int RollNumber, bool wasInProduction);
}
