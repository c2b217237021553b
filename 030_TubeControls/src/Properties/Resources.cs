/*
 * Gives the designers their images as properties, each loading an embedded PNG resource by name
 * through the Bitmap constructor that resolves the name against the namespace of the Resources
 * type.
 */
using System.Drawing;

namespace TubeControls.Properties
{
    /// <summary>
    /// The images the designers load. No .resx ships: each is a blank placeholder PNG of the size
    /// the designer uses (src/Resources), embedded as TubeControls.Properties.&lt;name&gt;.png.
    /// </summary>
    internal class Resources
    {
        static Bitmap Load(string name)
        {
            // Every property read decodes a new Bitmap; nothing is cached, so each caller owns the
            // image it gets, and a missing resource throws here.
            return new Bitmap(typeof(Resources), name + ".png");
        }

        /// <summary>
        /// The property name equals the resource name, so renaming one needs the embedded file
        /// renamed too.
        /// </summary>
        internal static Bitmap butCancel { get { return Load("butCancel"); } }
        internal static Bitmap button_ok { get { return Load("button_ok"); } }
        internal static Bitmap butLetDel { get { return Load("butLetDel"); } }
        internal static Bitmap but_minus { get { return Load("but_minus"); } }
        internal static Bitmap butLetPoint { get { return Load("butLetPoint"); } }
        internal static Bitmap but0 { get { return Load("but0"); } }
        internal static Bitmap but1 { get { return Load("but1"); } }
        internal static Bitmap but2 { get { return Load("but2"); } }
        internal static Bitmap but3 { get { return Load("but3"); } }
        internal static Bitmap but4 { get { return Load("but4"); } }
        internal static Bitmap but5 { get { return Load("but5"); } }
        internal static Bitmap but6 { get { return Load("but6"); } }
        internal static Bitmap but7 { get { return Load("but7"); } }
        internal static Bitmap but8 { get { return Load("but8"); } }
        internal static Bitmap but9 { get { return Load("but9"); } }
    }
}
