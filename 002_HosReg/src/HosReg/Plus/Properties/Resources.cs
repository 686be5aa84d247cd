// The project's button images (blank 16x16 pictures: the original artwork is not in the repository).
using System.Drawing;

namespace HosReg.Plus.Properties
{
    internal static class Resources
    {
        internal static Bitmap Report16 { get { return new Bitmap(16, 16); } }
        internal static Bitmap delete { get { return new Bitmap(16, 16); } }
        internal static Bitmap chuyen { get { return new Bitmap(16, 16); } }
    }
}
