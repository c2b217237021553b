/*
 * Turns a deserialized JDF Extension into ObledexJobData. Scalar fields come from the first entry
 * of each element list, numeric text is parsed to numbers, and every lane width is collected in
 * order into the Lanes array.
 */
using System.Collections.Generic;
using System.Linq;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;

namespace JalbeNix.BRIVIVIAExtensions.Jdf.Serialization
{
    public static class ObledexJdfExtension
    {
        public static ObledexJobData ToJobData(this Extension e)
        {
            // Each list is read at index 0, so an empty list throws and later entries are ignored.
            // Doubles are parsed with the invariant culture, so "12.5" means twelve and a half on
            // any machine, while ImagesPerLane is parsed with the current culture.
            var jobData = new ObledexJobData
            {
                OrderID = e.OrderID[0].OrderID,
                ArticleID = e.ArticleID[0].ArticleID,
                ArticleDescription = e.ArticleDescription[0].ArticleDescription,
                TemplateName = e.TemplateName,
                WebWidth = double.Parse(e.WebWidth[0].WebWidth, System.Globalization.CultureInfo.InvariantCulture),
                LaneOffset = double.Parse(e.LaneOffset[0].LaneOffset, System.Globalization.CultureInfo.InvariantCulture),
                RepeatHeight = double.Parse(e.RepeatHeight[0].RepeatHeight, System.Globalization.CultureInfo.InvariantCulture),
                ImagesPerLane = int.Parse(e.ImagesPerLane[0].ImagesPerLane),
                PdfReferences = new string[] {e.PdfReferences[0].PdfReferences},
                PdfDiecut = e.PDFDieCut[0].PDFDieCut
            };
            var widths = new List<double>();
            foreach (var lane in e.Lanes)
            {
                widths.Add(double.Parse(lane.Width, System.Globalization.CultureInfo.InvariantCulture));
            }
            jobData.Lanes = widths.ToArray();
            return jobData;
        }
    }

    public class ObledexJobData : ConnectArticleBase
    {
        public string OrderID { get; set; }
    }

}
