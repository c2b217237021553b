using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace JalbeNix.PdfValidation.HorizontalDistortion
{

    /// <summary>
    /// contains the calibration relevant data for the horizontal distortion of the center joins, used in combination with DistortionCalibest6Settings when browsing
    /// through the online library
    /// </summary>
    public class CompositDistortionCalibrationSettings : IDistortionSettings
    {
        /// <summary>
        /// This ends up set to rightoffset, not to AbsolutePosMM.
        /// </summary>
        public double AbsolutePos;
        public bool MeasuredFromLeft;

        public bool Calibrated { get; set; }
        public bool LeftToRight => MeasuredFromLeft;
        public Vector[] UndistortionVectors { get; private set; }

        public Vector[] DistortionVectors { get; private set; }

        public Vector[] PositionVectors { get; private set; }

        public int DistortedWidth { get; private set; }

        public int UndistortedWidth { get; private set; }

        public double Resolution { get; set; } = 0.111;

        public CompositDistortionCalibrationSettings(DistortionCalibrationSettings cam1, int cam1Padding, int cam1Width, double AbsolutePosMM)
            : this(new (DistortionCalibrationSettings cam, int padding, int width)[] { (cam1, cam1Padding, cam1Width) }, AbsolutePosMM)
        {

        }


        /// <summary>
        /// machine is measured from the right: points between camera=0mm and ImageCenter=0 point are calibrated from the camdata
        /// </summary>
        /// <param name="cams">the cameras with their padding and usable width</param>
        /// <param name="AbsolutePosMM">the absolute position in mm</param>
        public CompositDistortionCalibrationSettings((DistortionCalibrationSettings cam, int padding, int width)[] cams, 
            double AbsolutePosMM)
        {
            // add up usefull width
            DistortedWidth = cams.Select(camdata => camdata.width).Sum();

            // combine distortion array: remove data outside of padded area
            {
                // The resolution of the first camera is used for all cameras.
                Resolution = cams[0].cam.Resolution;

                var undistortionArray = new List<double>();
                int guarantee = 0;
                // Converts 5 mm into pixels. At 0.111 mm per pixel this is about 45 pixels, so the
                // window used below is about 22.5 pixels.
                double guaranteeDelta = 5.0 / Resolution;  // 5mm difference to big noisy to work well -> distance where new point is normally added.
                double halfWindow = 0.5 * guaranteeDelta;

                // remove data outside the valid padding + add guaranteed calibration points towards center
                bool addAtStart = false;
                foreach ((DistortionCalibrationSettings cam, int padding, int width) camdata in cams)
                {

                    foreach (var x in camdata.cam.UndistortionArray)
                    {
                        // Keeps only samples inside the camera's usable band, from padding up to
                        // padding plus width. The samples are shifted by the combined width of the
                        // earlier cameras.
                        if (x >= camdata.padding && x < (camdata.padding + camdata.width))
                        {
                            var xx = x - camdata.padding + guarantee;
                            // The first kept point of a following camera is dropped if it lies
                            // within half the window of the previous camera's last point. This
                            // avoids a nearly duplicate point at the seam.
                            if (addAtStart)
                            {
                                addAtStart = false;
                                if ((xx - undistortionArray.Last()) >= halfWindow)
                                    undistortionArray.Add(xx);
                            }
                            else
                            {
                                undistortionArray.Add(xx);
                            }
                        }
                    }

                    guarantee += camdata.width;
                    addAtStart = true;  // after first set of points also add at start of second array!
                }


                // calc final width
                int step = 5;
                double sum = 0;   // val anf of range
                double rightoffset = 0;


                // determine valid direction for last point in meas array, and alter sum and rightoffset correspondingly
                // if camera was -100 mm away from center, then the range of validity would be [-100, 0]
                // if interpolating between the distances, then the end position would need to be 100.
                MeasuredFromLeft = cams[0].cam.AbsolutePos > 0 && cams[0].cam.MeasuredFromLeft;

                // Measuring from the left is accepted only when the first camera's position is
                // positive.
                if (MeasuredFromLeft)
                {
                    // set rightoffset matching end of first cam (in mm)
                    rightoffset = cams[0].cam.AbsolutePos - cams[0].padding - 0;
                }

                else
                {
                    // if measured from right, - distance between last camera and image edge
                    var last = cams.Last();
                    // Measuring from the right walks the positions downwards from the last sample.
                    // For example, with 10 points, sum starts at 45 and step is -5.
                    rightoffset = last.cam.AbsolutePos - last.padding + guarantee - last.width;

                    // lets go the other direction
                    sum = step * (undistortionArray.Count() - 1); // cam = width-1!
                    step *= -1;
                }
                AbsolutePos = rightoffset;


                // make union array by calculating the abs. position at sum
                var relPositions = new List<Vector>();

                foreach (var x in undistortionArray)
                {
                    // Each vector pairs a pixel x with a position that advances 5 per point.
                    relPositions.Add(new Vector(x, sum));
                    sum += step;
                }


                // shift the measurements so that position=0 now equals 0 if we want to move in the positive direction
                // keep in mind: increasing position = measured from right side, wheras relPosition increases from left!)
                double offset = AbsolutePosMM -
                    LinearInterpolation.LinearInterpolate(rightoffset, relPositions.ToArray());

                // Shifts the positions so that interpolating at rightoffset gives AbsolutePosMM.
                var posVec = relPositions
                    .Select((p, i) => p.Offset(0, offset))
                    .ToArray();

                var undistortedPosArray = new List<Vector>(posVec.Length);
                foreach (var vi in ((Vector[])posVec.Clone()).Select((v, i) => (v, i)))
                {
                    // The undistorted value of point i is i times 5 mm in pixels, so the points
                    // are spaced evenly.
                    undistortedPosArray.Add(new Vector(vi.v.X, vi.i * 5 / Resolution));
                }

                PositionVectors = posVec;

                // interpolate to get values for those from rightoffset to leftoffset
                double offset2 = LinearInterpolation.LinearInterpolate(0, undistortedPosArray.ToArray());

                // invert x and y and shift so that position=0 equals undistort=0
                var undistortedArray = new List<Vector>(posVec.Length + 2);
                // Shifts the values so that pixel 0 maps to undistorted 0.
                undistortedArray.AddRange(undistortedPosArray.Select(v => v.Offset(0, -offset2)));

                {
                    // if undistorted array doesn't start @ 0 we add 0 here
                    var entry = undistortedPosArray[0];
                    // Because the element inserted is the default vector, the curve always starts
                    // at the origin.
                    if (entry.X > 0)
                        undistortedArray.Insert(0, new Vector());


                    // find out what undistorted length would resolve in undistorting position=Length 
                    // by only considering the last camera 
                    int undistortedWidth = (int)Math.Round(LinearInterpolation.LinearInterpolate(DistortedWidth - 1, undistortedArray.ToArray()));

                    // if it results in something smaller we need to cap the data
                    // Actul Width is larger, so undistorted needs to be larger as well
                    var last = undistortedArray.Last();
                    // Makes the curve end exactly at pixel DistortedWidth - 1, so lookups across
                    // the full width never extrapolate.
                    if (last.X < DistortedWidth - 1)
                    {

                        if (last.Y < undistortedWidth)
                            undistortedArray.Add(new Vector(DistortedWidth - 1, undistortedWidth));
                        else
                            undistortedArray.Add(new Vector(DistortedWidth - 1, Math.Ceiling(LinearInterpolation.LinearInterpolate(
                                DistortedWidth - 1, undistortedArray.ToArray()))));
                    }
                    else
                    {
                        // kick last off and replace by scaled version
                        undistortedArray.RemoveAt(undistortedArray.Count - 1);
                        undistortedArray.Add(new Vector(DistortedWidth - 1, undistortedWidth));
                    }


                    last = undistortedArray.Last();
                    // The width counts pixel 0, hence the added 1.
                    UndistortedWidth = (int)Math.Round(last.Y + 1);


                    UndistortionVectors = undistortedArray.ToArray();
                    // The distortion is the inverse mapping, obtained by swapping X and Y.
                    DistortionVectors = UndistortionVectors.Select(v => new Vector(v.Y, v.X)).ToArray();
                }
            }

            // Calibrated needs at least two position points and a positive absolute position.
            Calibrated = PositionVectors.Length > 1 && AbsolutePos > 0;
        }

    }
}
