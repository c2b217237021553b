/*
 * Holds one editable input, either a reflected method parameter or a property, optionally tied to
 * a drawn shape, together with the value parsed for it. Values are set by validating typed text,
 * which parses numeric types into the value, or directly from a bitmap, a bool or an enum index.
 * ChangeBoundingBoxProperty writes a typed integer into one property of a shape's bounding box
 * through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ImageUI.Shapes;
using Pen = System.Drawing.Pen;
using System.Drawing;
using Brilato.Core.ImageProcessing;
using Rectangle = ImageUI.Shapes.Rectangle;

namespace ImageProcessingTool
{
    public class TagObject
    {
        private object value;

        public TagObject(ParameterInfo parameter, PropertyInfo property = null, System.Drawing.Image image = null, Shape shape = null)
        {
            Parameter = parameter;
            Property = property;
            Shape = shape;
        }

        public ParameterInfo Parameter { get; private set; }
        public PropertyInfo Property { get; private set; }
        public Shape Shape { get; private set; }
        public object Value { get { return value; } }

        public void ValueFromBitmap(Bitmap bitmap)
        {
            if (bitmap == null) { return; }
            // A null bitmap leaves the previous value unchanged.
            this.value = new Brilato.Core.ImageProcessing.Image(bitmap, string.Empty);
        }

        public void ValueFromBool(bool boolValue)
        {
            value = boolValue;
        }

        public void ValueFromEnum(int enumIndex)
        {
            value = enumIndex;
        }

        public void ChangeBoundingBoxProperty(Shape shape, string value)
        {
            // Assigning the rectangle struct to object boxes a copy. SetValue then changes that
            // boxed copy, and the copy is unboxed and written back. Calling SetValue on the struct
            // directly would only change a temporary. Property must be an int property of the
            // rectangle, such as X or Width, and int.Parse throws on text that is not a number.
            object boundingBox = shape.BoundingBox;

            Property.SetValue(boundingBox, int.Parse(value));

            shape.BoundingBox = (System.Drawing.Rectangle)boundingBox;
        }

        /// <summary>
        /// This returns null when the shape is missing or is not an ImageUI rectangle.
        /// </summary>
        public Rectangle GetRectangle() => Shape as Rectangle;

        public bool ValidateSingleParameter(string input)
        {
            Type t = GetRelevantTextBoxType();

            if (Shape != null)
            {
                // With a shape, the value becomes the current bounding box, and the text is only
                // checked as a number of the relevant type; the parsed number is discarded.
                value = Shape.BoundingBox;
                return ValidateNumericInput(input, t);
            }

            bool isNumeric = IsNumeric(t);

            // For non-numeric types, any non-empty text passes and the stored value is left as it
            // was.
            if (!isNumeric) { return !string.IsNullOrEmpty(input); }

            // On a parse failure, value still gets overwritten with the type's default of 0,
            // because TryParse sets its out argument.
            return ValidateNumericInput(input, t, out value);
        }

        private Type GetRelevantTextBoxType()
        {
            // A property takes precedence over the parameter when both are set.
            if (Property != null) { return Property.PropertyType; }

            return Parameter.ParameterType;
        }

        private bool IsNumeric(Type t) => NumericTypesSupported.Contains(t);

        private bool ValidateNumericInput(string number, Type t)
        {
            object value = null;
            return ValidateNumericInput(number, t, out value);
        }

        /// <summary>
        /// Types are compared exactly, so a type missing from the branches below throws
        /// NotSupportedException. The shape path reaches this without the IsNumeric check. Parsing
        /// uses the current culture, so for example "1,5" for a double depends on the culture's
        /// decimal separator.
        /// </summary>
        private bool ValidateNumericInput(string number, Type t, out object value)
        {
            if (t == typeof(int))
            {
                int converted;
                bool successful = int.TryParse(number, out converted);
                value = converted;
                return successful;
            }
            if (t == typeof(long))
            {
                long converted;
                bool successful = long.TryParse(number, out converted);
                value = converted;
                return successful;
            }
            if (t == typeof(double))
            {
                double converted;
                bool successful = double.TryParse(number, out converted);
                value = converted;
                return successful;
            }
            if (t == typeof(float))
            {
                float converted;
                bool successful = float.TryParse(number, out converted);
                value = converted;
                return successful;
            }
            if (t == typeof(short))
            {
                short converted;
                bool successful = short.TryParse(number, out converted);
                value = converted;
                return successful;
            }
            if (t == typeof(decimal))
            {
                decimal converted;
                bool successful = decimal.TryParse(number, out converted);
                value = converted;
                return successful;
            }

            throw new NotSupportedException($"Parameters of type '{t}' are not supported!");
        }

        /// <summary>
        /// IsNumeric reads this public, mutable list. A type added here without a matching branch
        /// in ValidateNumericInput makes validation throw.
        /// </summary>
        public static List<Type> NumericTypesSupported = new List<Type>()
        {
            typeof(int), typeof(long), typeof(double), typeof(float), typeof(short), typeof(decimal)
        };
    }
}
