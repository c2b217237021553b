/*
 * Rasterizes the first page of a PDF file into a Bitmap with the Apitron library, opening the file
 * read-only and disposing the stream and document once the bitmap has been returned.
 */
using System.Drawing;

namespace JalbeNix.PdfValidation {
    public class PDFRenderer {
        public static Bitmap Render(string inputFileName, double resolution) {
            using (var stream = new System.IO.FileStream(inputFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {

                using (var document = new Apitron.PDF.Kit.FixedDocument(stream)) {
                    var rs = new Apitron.PDF.Rasterizer.Configuration.RenderingSettings();
                    return Apitron.PDF.Kit.RenderingExtensions.Render(document.Pages[0], new Apitron.PDF.Kit.Configuration.Resolution(300, 300), rs, null);
                }
            }
        }
    }
}
