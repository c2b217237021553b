/*
 * Maps a lane processing state to one of three bitmaps that are set from outside, for use in WPF
 * bindings; converting back is not supported.
 */
namespace JalbeNix.RollMap.UI.LaneState {
    using System;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;
    using TubeContracts.QLink;
    
    public class LaneStateToImageConverter : IValueConverter {

        public BitmapSource ImagePending { get; set; }

        public BitmapSource ImageWaste { get; set; }
        public BitmapSource ImageFinished { get; set; }
        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Checks run in the order defective, OK, waste, and the first match wins, with
            // defective states shown by the pending image. A value that is not a
            // LaneProcessingState, or a state matching none of the checks, shows ImageFinished.
            if (value is LaneProcessingState) {
                LaneProcessingState state = (LaneProcessingState)value;
                if (state.IsDevective()) {
                    return ImagePending;
                }
                if (state.IsOK()) {
                    return ImageFinished;
                }
                if (state.IsWaste()) {
                    return ImageWaste;
                }

            }
            return ImageFinished;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
