using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace JalbeNix.InspectionFeatureLogic.UI
{
    /// <summary>
    /// helper class which replaces font size of some ui element with another value
    /// </summary>
    public class Iconifier
    {
        /// <summary>
        /// when minimize ... for control foo, its width and height are stored as a tuple; 
        /// when restore ... for control foo, get width and height from dict, remove them and widen
        /// </summary>
        private Dictionary<string, object> m_RestoreValues = new Dictionary<string, object>();

        /// <summary>
        /// THE scale factor
        /// </summary>
        private readonly double m_Scale;

        /// <summary>
        /// Initializes a new instance of the <see cref="Iconifier" /> class.
        /// </summary>
        /// <param name="scale">The scale.</param>
        public Iconifier(double scale)
        {
            m_Scale = scale;
        }

        /// <summary>
        /// This specific behavior requires restoring a once reduced size _exactly_ in the same way as
        /// before. If once reduced and restored, the window is not reduced again but blown up.
        /// </summary>
        /// <value>The was iconified once.</value>
        public bool WasIconifiedOnce { get; set; }

        /// <summary>
        /// Main facade: decides how handle a control
        /// </summary>
        public void Minimize(object control, string property, object value)
        {
            // After the first minimize no restore values are recorded again, so the originally
            // stored values stay the ones used for restoring.
            if (WasIconifiedOnce)
            {
                value = null;
            }

            // The type checks go from most specific to most general. InspectionResultsWindow has
            // to be tested before Control, or it would be handled by the Control overload. Other
            // types are ignored without an error.
            var cd = control as ColumnDefinition;
            if (cd != null)
            {
                ScaleControl(cd, property, value);
                return;
            }

            var w = control as InspectionResultsWindow;
            if (w != null)
            {
                ScaleControl(w, property, value);
                return;
            }

            var ctl = control as Control;
            if (ctl != null)
            {
                ScaleControl(ctl, property, value);
                return;
            }

            var b = control as Border;
            if (b != null)
            {
                ScaleControl(b, property, value);
                return;
            }
        }

        /// <summary>
        /// Scales the control.
        /// </summary>
        /// <param name="w">The w.</param>
        /// <param name="property">The property.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException"></exception>
        private void ScaleControl(InspectionResultsWindow w, string property, object value)
        {
            if (value != null)
            {
                // The key is name plus "_" plus property. Dictionary.Add throws when the same key
                // is recorded twice, and unnamed controls share the "_" prefix, so their keys can
                // collide.
                m_RestoreValues.Add(w.Name + "_" + property, value);
            }

            if (property == "Width")
            {
                // Width and Height are taken from the actual rendered size, so an unrendered
                // control with size 0 stays at 0.
                w.Width = Scale(w.ActualWidth);
            }
            else if (property == "Height")
            {
                w.Height = Scale(w.ActualHeight);
            }
            else
            {
                throw new ArgumentException("Failed to resolve property " + property + " for '" + w.Name + "'!");
            }
        }

        /// <summary>
        /// Scales the control.
        /// </summary>
        /// <param name="ctl">The CTL.</param>
        /// <param name="property">The property.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException"></exception>
        private void ScaleControl(Control ctl, string property, object value)
        {
            if (value != null)
            {
                m_RestoreValues.Add(ctl.Name + "_" + property, value);
            }

            if (property == "Margin")
            {
                ctl.Margin = ScaleMargin(ctl.Margin);
            }
            else if (property == "Width")
            {
                ctl.Width = Scale(ctl.ActualWidth);
            }
            else if (property == "Height")
            {
                ctl.Height = Scale(ctl.ActualHeight);
            }
            else if (property == "FontSize")
            {
                ctl.FontSize = Scale(ctl.FontSize);
            }
            else
            {
                throw new ArgumentException("Failed to resolve property " + property + " for '" + ctl.Name + "'!");
            }
        }

        /// <summary>
        /// Scales the control.
        /// </summary>
        /// <param name="b">The border</param>
        /// <param name="property">The property.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException"></exception>
        private void ScaleControl(Border b, string property, object value)
        {
            if (value != null)
            {
                m_RestoreValues.Add(b.Name + "_" + property, value);
            }

            if (property == "BorderThickness")
            {
                b.BorderThickness = ScaleMargin(b.BorderThickness);
            }
            else if (property == "Width")
            {
                b.Width = Scale(b.ActualWidth);
            }
            else if (property == "Height")
            {
                b.Height = Scale(b.ActualHeight);
            }
            else
            {
                throw new ArgumentException("Failed to resolve property " + property + " for '" + b.Name + "'!");
            }
        }

        /// <summary>
        /// Scales the control.
        /// </summary>
        /// <param name="dgc">The data grid column.</param>
        /// <param name="property">The property.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException"></exception>
        private void ScaleControl(DataGridColumn dgc, string property, object value)
        {
            throw new ArgumentException(string.Format("Failed to resolve property {0} for '{1}'!", property, dgc));
        }

        /// <summary>
        /// Scales the control.
        /// </summary>
        /// <param name="cd">The cd.</param>
        /// <param name="property">The property.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException"></exception>
        private void ScaleControl(ColumnDefinition cd, string property, object value)
        {
            if (value != null)
            {
                m_RestoreValues.Add(cd.Name + "_" + property, value);
            }

            if (property == "Width")
            {
                GridLength gl;
                // The GridLength is in pixels, so a star or auto column becomes a fixed width.
                Scale(cd.ActualWidth, out gl);
                cd.Width = gl;
            }
            else
            {
                throw new ArgumentException("Failed to resolve property " + property + " for '" + cd.Name + "'!");
            }
        }

        /// <summary>
        /// Scales the control.
        /// </summary>
        /// <param name="rd">The rd.</param>
        /// <param name="property">The property.</param>
        /// <exception cref="System.ArgumentException"></exception>
        private void ScaleControl(RowDefinition rd, string property)
        {
            if (property == "Height")
            {
                GridLength gl;
                Scale(rd.ActualHeight, out gl);
                rd.Height = gl;
            }
            else
            {
                throw new ArgumentException("Failed to resolve property " + property + " for '" + rd.Name + "'!");
            }
        }

        /// <summary>
        /// Scales the margin.
        /// </summary>
        /// <param name="m">The m.</param>
        /// <returns>Thickness.</returns>
        private Thickness ScaleMargin(Thickness m)
        {
            // All four sides are scaled by the same factor. For example, with a scale of 0.5, a
            // thickness of 4,2,4,2 becomes 2,1,2,1.
            return new Thickness(m.Left * m_Scale, m.Top * m_Scale, m.Right * m_Scale, m.Bottom * m_Scale);
        }

        /// <summary>
        /// Scales the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="gridLength">Length of the grid.</param>
        private void Scale(double value, out GridLength gridLength)
        {
            gridLength = new GridLength(value * m_Scale);
        }

        /// <summary>
        /// Scales the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Scaled value.</returns>
        private double Scale(double value)
        {
            return value * m_Scale;
        }
    }
}
