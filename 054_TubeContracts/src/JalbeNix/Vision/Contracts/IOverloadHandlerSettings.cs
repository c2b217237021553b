using System.ComponentModel;

namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// Overload handling thresholds. Changes are observable.
    /// </summary>
    public interface IOverloadHandlerSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets whether overload handler uses an old driver or a new which supports 60 fps at max exposure time.
        /// </summary>
        bool DriverSkipOverloadFramesEnabled { get; }

        /// <summary>
        /// Gets or sets a number that specifies, e.g. 5 means that after evry fifth frame the Overload Handler Status will be check.
        /// <remarks>Only check if not disabled, e.g. if CheckOverloadStatusEverySoManyStripes = 0</remarks>
        /// </summary>
        int CheckOverloadStatusEverySoManyStripes { get; set; }

        /// <summary>
        /// Usually the value is set to 100. The value must be between 0 and 100.
        /// The values means that as soon as the 100% has been exceeded an error will occur.
        /// A silent mode can be created be setting the percentage also to 0. In this case the thread will not start to
        ///  compute any images. After > 0 the thread starts to skip images. 
        /// </summary>
        double MaximumCameraBufferFillStatusPercentageBeforeStopProcessingImages { get; set; }

        /// <summary>
        /// The value says how much data are in the driverIDs buffer (MaximumCameraBufferFillStatusPercentageBeforeStopProcessingImages (0-100%)). 
        /// If the value is 0 the thread will skip all images.
        /// Only if the used specific camera stops transferring data and not closes the QLink while processing images the 
        /// MaxNumberOfRequestsPending limit will determine how many images have to be skipped until
        /// starting the calculation again
        /// </summary>
        int MaximumNumberOfRequestsInUseBeforeStartProcessingImagesAgain {get; set;} 
    }
}
