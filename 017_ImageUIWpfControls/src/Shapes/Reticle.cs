/*
 * A class with no members beyond a parameterless constructor.
 */
namespace ImageUI.WpfControls.Shapes
{
    public class Reticle
    {
        public Reticle()
        {
        }
    }
}
