/*
 * Loads small hand-written PDFs through PdfDocument and checks what it reads from them: page
 * labels, spot colour separations, optional-content layers with their visibility, and
 * variable-data regions from the XMP metadata. It also checks how label rectangles follow flip and
 * rotation. Before changing anything, each test sets Loading, so no WPF page rendering starts, and
 * each deletes its temporary file at the end.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using JalbeNix.PdfValidation.PdfHandling;
using Xunit;

namespace JalbeNix.PdfValidation.Tests
{
    public class PdfDocumentTests
    {
        /// <summary>
        /// One variable-data entry: a barcode at offset (40, 50), 30 by 10 in size, holding the
        /// text 123456.
        /// </summary>
        private const string Xmp =
            "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">" +
            "<rdf:Description xmlns:pz=\"http://ns.packz.com/infoext/1.0/\"><pz:master><rdf:Seq><rdf:li>" +
            "<pz:type>barcode</pz:type><pz:offsetx>40</pz:offsetx><pz:offsety>50</pz:offsety><pz:width>30</pz:width><pz:height>10</pz:height>" +
            "<pz:vdp><rdf:Seq><rdf:li><pz:text>123456</pz:text></rdf:li></rdf:Seq></pz:vdp>" +
            "</rdf:li></rdf:Seq></pz:master></rdf:Description></rdf:RDF></x:xmpmeta>";

        /// <summary>
        /// Two pages with page labels; spot colours on the first page (one of them in a form that
        /// names itself), the second inherits the page tree's resources; layers Text and, in the
        /// list "Finishing", Die; Varnish is left out of the order and off by its view state.
        /// </summary>
        private static string Artwork() => TestPdf.Write(
            "<< /Type /Catalog /Pages 2 0 R /Metadata 11 0 R /PageLabels << /Nums [0 << /S /D /P (P-) >> 1 << /S /r /St 3 >>] >>" +
            " /OCProperties << /OCGs [8 0 R 9 0 R 10 0 R] /D << /Order [8 0 R [(Finishing) 9 0 R]] /ON [8 0 R 9 0 R] >> >> >>",
            "<< /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 /MediaBox [0 0 200 100] /Resources << /ColorSpace << /CS0 5 0 R >> >> >>",
            "<< /Type /Page /Parent 2 0 R /CropBox [10 20 190 90] /Resources << /ColorSpace << /CS0 5 0 R /CS1 [/DeviceN [/Cyan /Magenta] /DeviceCMYK 7 0 R] >> /XObject << /Fm0 6 0 R >> >> >>",
            "<< /Type /Page /Parent 2 0 R >>",
            "[/Separation /PANTONE#20123#20C /DeviceCMYK 7 0 R]",
            TestPdf.Stream("/Type /XObject /Subtype /Form /BBox [0 0 10 10] /Resources << /ColorSpace << /CS2 [/Separation /Varnish /DeviceGray 7 0 R] >> /XObject << /Self 6 0 R >> >>", ""),
            "<< /FunctionType 2 /Domain [0 1] /C0 [0] /C1 [1] /N 1 >>",
            "<< /Type /OCG /Name (Text) >>",
            "<< /Type /OCG /Name (Die) >>",
            "<< /Type /OCG /Name (Varnish) /Usage << /View << /ViewState /OFF >> >> >>",
            TestPdf.Stream("/Type /Metadata /Subtype /XML", Xmp));

        [Fact]
        public void LoadedDocument_ListsPageLabels_SortedUniqueSeparationsWithCmyk_AndVdpRegionsRelativeToTheCropBox()
        {
            string file = Artwork();
            using (var doc = new PdfDocument(file, new PdfTransformationSettings(0.1, 0, false, 1, 1, 0)))
            {
                // Page 0 is decimal with the prefix P-, giving P-1; page 1 is lowercase roman
                // starting at 3, giving iii.
                Assert.Equal(new[] { "P-1", "iii" }, doc.PageNames);
                // Sorted by name without duplicates: process CMYK, the DeviceN joined as
                // Cyan,Magenta, the Separation whose #20 name escapes become spaces, and Varnish,
                // found only inside the form XObject.
                Assert.Equal(new[] { "CMYK", "Cyan,Magenta", "PANTONE 123 C", "Varnish" }, doc.Separations.GetDocumentSeparations().Select(s => s.Name));
                // Page index 1 is the second page, whose only colour space is CS0, inherited from
                // the page tree.
                Assert.Equal(new[] { "CMYK", "PANTONE 123 C" }, doc.Separations.GetPageSeparations(1).Select(s => s.Name));

                doc.Loading = true; // no page rendering (WPF) on the change below
                // Separations are looked up by name.
                doc.Separations["Varnish"].Enabled = false;
                Assert.Equal(new[] { "Varnish" }, doc.Separations.DisabledSeparationNames);

                var region = Assert.Single(doc.VDPRegions);
                // The XMP offset (40, 50) minus the crop box origin (10, 20) gives (30, 30); the
                // 30 by 10 size is kept.
                Assert.Equal(new System.Windows.Rect(30, 30, 30, 10), region.Rect);
                Assert.Equal("barcode", region.Type);
                Assert.Equal(new[] { "123456" }, region.Content);
            }
            File.Delete(file);
        }

        [Fact]
        public void Layers_FollowTheOrderTree_StartFromTheViewState_AndAHiddenListHidesItsLayers()
        {
            string file = Artwork();
            using (var doc = new PdfDocument(file, new PdfTransformationSettings(0.1, 0, false, 1, 1, 0)))
            {
                doc.Loading = true; // no page rendering (WPF) while layers change
                var top = doc.Layers.GetChildren();
                // Text and Finishing come from /Order; Varnish is not in it and is appended after
                // them.
                Assert.Equal(new[] { "Text", "Finishing", "Varnish" }, top.Select(l => l.Name));
                var die = Assert.Single(top[1].GetChildren());
                Assert.Equal("Die", die.Name);
                // Text is listed in /ON; Varnish is not, and its view state is OFF, so it starts
                // disabled.
                Assert.True(top[0].Visible);
                Assert.False(top[2].Enabled);

                // Disabling the Finishing list hides the layers it contains without changing their
                // own Enabled flags.
                top[1].Enabled = false;

                Assert.True(die.Enabled);
                Assert.False(die.Visible);
                // Layers outside the disabled list keep their visibility.
                Assert.True(top[0].Visible);
            }
            File.Delete(file);
        }

        [Fact]
        public void Layers_UnderAHiddenList_StayHiddenTwoListsFurtherDown()
        {
            // Die sits three lists deep: Top, Middle, Inner.
            string file = TestPdf.Write(
                "<< /Type /Catalog /Pages 2 0 R /OCProperties << /OCGs [4 0 R] /D << /Order [[(Top) [(Middle) [(Inner) 4 0 R]]]] /ON [4 0 R] >> >> >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 /MediaBox [0 0 200 100] >>",
                "<< /Type /Page /Parent 2 0 R >>",
                "<< /Type /OCG /Name (Die) >>");
            using (var doc = new PdfDocument(file, new PdfTransformationSettings(0.1, 0, false, 1, 1, 0)))
            {
                doc.Loading = true;
                var top = Assert.Single(doc.Layers.GetChildren());
                var inner = Assert.Single(Assert.Single(top.GetChildren()).GetChildren());

                // Only the outermost list is disabled.
                top.Enabled = false;

                Assert.True(inner.Enabled);
                Assert.False(inner.Visible);
                // The Die layer inside Inner is hidden as well.
                Assert.False(Assert.Single(inner.GetChildren()).Visible);
            }
            File.Delete(file);
        }

        [Fact]
        public void LabelRect_IsMirroredOnFlip_AndTurnedWithTheRotation()
        {
            string file = Artwork();
            var settings = new PdfTransformationSettings(0.1, 0, false, 1, 1, 0);
            using (var doc = new PdfDocument(file, settings))
            {
                doc.Loading = true;
                // The document reads the settings object passed in, so changing it after loading
                // takes effect on the next call.
                settings.Flipped = true;
                var flipped = doc.TransformLabelRect(new Size(1000, 500), new Rectangle(100, 50, 200, 100), new Point(200, 100));
                // Mirrored across the 1000-pixel width: 1000 - 100 - 200 = 700, while y and size
                // are kept.
                Assert.Equal(new Rectangle(700, 50, 200, 100), flipped.LabelRect);

                settings.Rotation = 90;
                // After the quarter turn the bitmap is 500 wide and 1000 high.
                var turned = doc.TransformLabelRect(new Size(500, 1000), flipped.LabelRect, flipped.AnchorPoint);
                // After the quarter turn, width and height swap to 100 by 200. The new x is 500 -
                // 50 - 100 = 350, from the old y and height, and the new y is the old x, 700.
                Assert.Equal(new Rectangle(350, 700, 100, 200), turned.LabelRect);
                // (400, 200) equals 500 - 100 and 200, which is the first call's anchor (200, 100)
                // turned the same way.
                Assert.Equal(new Point(400, 200), turned.AnchorPoint);
            }
            File.Delete(file);
        }
    }
}
