/*
 * Computes the Euclidean distance between points for every pairing of integer System.Drawing
 * points and double-precision WPF points, and adds or subtracts System.Drawing points component by
 * component. Example: from (0,0) to (3,4) the squared differences sum to 25, giving 5.
 */
using System;
using System.Windows;

namespace AuxiliaryFunctions.Extensions
{
    public static class PointExtensions
    {
        public static double Distance(this System.Drawing.Point me, System.Drawing.Point other)
        {
			// Both operands are int here, so the squares and their sum are computed in int before
			// conversion to double for Math.Sqrt.
			return Math.Sqrt((other.X - me.X)*(other.X - me.X) + (other.Y - me.Y)*(other.Y - me.Y));
		}

		public static double Distance(this System.Windows.Point me, System.Windows.Point other)
		{
			return Math.Sqrt((other.X - me.X) * (other.X - me.X) + (other.Y - me.Y) * (other.Y - me.Y));
		}

		public static double Distance(this System.Drawing.Point me, System.Windows.Point other)
		{
			return Math.Sqrt((other.X - me.X) * (other.X - me.X) + (other.Y - me.Y) * (other.Y - me.Y));
		}

		public static double Distance(this System.Windows.Point me, System.Drawing.Point other)
		{
			return Math.Sqrt((other.X - me.X) * (other.X - me.X) + (other.Y - me.Y) * (other.Y - me.Y));
		}

		public static System.Drawing.Point Subtract(this System.Drawing.Point me, System.Drawing.Point other)
        {
			return new System.Drawing.Point(me.X - other.X, me.Y - other.Y);

		}
		public static System.Drawing.Point Add(this System.Drawing.Point me, System.Drawing.Point other)
		{
			return new System.Drawing.Point(me.X + other.X, me.Y + other.Y);

		}
	}
}
