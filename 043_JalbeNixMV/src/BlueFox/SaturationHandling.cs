/*
 * Builds a 3x4 color twist matrix for a saturation factor and writes it, with color twist enabled,
 * to the camera's image processing. Each row mixes red, green and blue using one of two weight
 * sets. The diagonal entry keeps the pixel's own channel, and the other entries pull it toward the
 * weighted gray value; the fourth entry of each row is 0.
 */
using System.Collections.Generic;
using mv.impact.acquire;
using JalbeNix.Vision.Data;

namespace JalbeNix.MV.BlueFox {
    class SaturationHandling {
        readonly ImageProcessing imageProcessing;

        // See https://stackoverflow.com/questions/9018016/how-to-compare-two-colors-for-similarity-difference
        internal ColorWeight PerceptiveWeight => new() { Red = 0.299, Green = 0.587, Blue = 0.114 };
        /// <summary>
        /// Both weight sets add up to 1, so every matrix row also adds up to 1 and gray pixels stay
        /// gray at any saturation.
        /// </summary>
        internal ColorWeight LinearWeight => new() { Red = 0.3086, Green = 0.6094, Blue = 0.082 };

        public SaturationHandling( Camera camera ) {
            imageProcessing = camera?.ImageProcessing;
        }

        public void Apply( double saturation, bool useLinearColorWeight = false ) {
            var colorWeight = useLinearColorWeight ? LinearWeight : PerceptiveWeight;
            imageProcessing.colorTwistEnable.write( TBoolean.bTrue );
            imageProcessing.colorTwistRow0.write( GetRow0( saturation, colorWeight ) );
            imageProcessing.colorTwistRow1.write( GetRow1( saturation, colorWeight ) );
            imageProcessing.colorTwistRow2.write( GetRow2( saturation, colorWeight ) );
        }

        internal List<double> GetRow0( double saturation, ColorWeight weight ) {
            return new List<double> { GetMainElement( saturation, weight.Red ), GetElement( saturation, weight.Green ), GetElement( saturation, weight.Blue ), 0 };
        }

        internal List<double> GetRow1( double saturation, ColorWeight weight ) {
            return new List<double> { GetElement( saturation, weight.Red ), GetMainElement( saturation, weight.Green ), GetElement( saturation, weight.Blue ), 0 };
        }

        internal List<double> GetRow2( double saturation, ColorWeight weight ) {
            return new List<double> { GetElement( saturation, weight.Red ), GetElement( saturation, weight.Green ), GetMainElement( saturation, weight.Blue ), 0 };
        }

        double GetMainElement( double saturation, double weightValue ) {
            // Saturation 1 gives 1 here and 0 in GetElement, the identity. Saturation 0 gives the
            // weights themselves, so every channel becomes the same weighted gray. With red weight
            // 0.299 and saturation 2, this is 0.299 + 0.701 * 2 = 1.701.
            return weightValue + ( 1.0 - weightValue ) * saturation;
        }

        double GetElement( double saturation, double weightValue ) {
            // With green weight 0.587 and saturation 2 this is -0.587, subtracting the other
            // channels to raise saturation.
            return weightValue * ( 1.0 - saturation );
        }
    }
}
