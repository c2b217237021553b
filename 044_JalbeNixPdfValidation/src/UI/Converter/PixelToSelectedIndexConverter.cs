namespace JalbeNix.PdfValidation.UI.Converter
{
    /// <summary>
    /// Maps the defect filter size in pixels to the entry of the filter selection and back. The
    /// entries are 0, 3, 5, 7 and 9 pixels; sizes between them select the smaller entry.
    /// </summary>
    public class PixelToSelectedIndexConverter
    {
        public static readonly PixelToSelectedIndexConverter Instance = new PixelToSelectedIndexConverter();

        private const int LastIndex = 4;

        public int Convert(int pixel)
        {
            if (pixel < 3)
            {
                return 0;
            }
            return System.Math.Min(LastIndex, (pixel - 1) / 2);
        }

        public int ConvertBack(int index)
        {
            return index <= 0 ? 0 : 2 * System.Math.Min(LastIndex, index) + 1;
        }
    }
}
