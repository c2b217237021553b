namespace JalbeNix.Vision.Contracts
{
    // Implement this interface if the camera is stripe-based.
    public interface IStripeInfo
    {
        /// <summary>
        /// Number of stripes that make up one image.
        /// </summary>
        int StripeCount { get; }
    }
}
