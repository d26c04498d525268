using System.Drawing;

namespace ClipperTwo.Properties
{
    internal static class Resources
    {
        // The icon's art is missing: a blank 24 x 24 placeholder stands in for it.
        internal static Bitmap cliptri => new Bitmap(24, 24);
    }
}
