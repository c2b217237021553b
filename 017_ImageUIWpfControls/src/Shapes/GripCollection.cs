/*
 * A Dictionary from T to a second type parameter; that parameter is named Grip, so inside this
 * class it hides the Grip class.
 */
using AuxiliaryFunctions;
using System.Collections.Generic;
using TubeContracts.Pattern;

namespace ImageUI.WpfControls.Shapes
{
    public class GripCollection<T, Grip> : Dictionary<T, Grip>
    {
        public GripCollection()
        {
        }
    }
}
