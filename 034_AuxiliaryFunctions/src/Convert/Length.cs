/*
 * Converts lengths between inches, millimetres, feet and metres by multiplying or dividing by
 * fixed factors; for example, 2 inch gives 50.8 mm and 10 ft gives 3.048 m.
 */
using System;


namespace AuxiliaryFunctions.Convert
{
    public static class Length
    {
        private const double inch_To_mm = 25.4; 
        private const double ft_To_m = 0.3048;
        /// <summary>
        /// Inches per foot; the foot-to-metre factor equals 12 × 25.4 mm.
        /// </summary>
        private const double ft_To_inch = 12.0;


        public static double From_inch_To_mm(double length_inch) => length_inch * inch_To_mm;
        public static double From_mm_To_inch(double length_mm) => length_mm / inch_To_mm;
        public static double From_ft_To_m(double length_ft) => length_ft * ft_To_m;
        public static double From_m_To_ft(double length_m) => length_m / ft_To_m;
        public static double From_ft_To_inch(double length_ft) => length_ft * ft_To_inch;
        public static double From_inch_To_ft(double length_inch) => length_inch / ft_To_inch;

    }
}
