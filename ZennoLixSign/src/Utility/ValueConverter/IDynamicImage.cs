/*
 * Produces a WPF BitmapSource for a requested width.
 */
using System.Windows.Media.Imaging;

namespace ZennoLix.Sign.Utility.ValueConverter
{
    public interface IDynamicImage
    {
        BitmapSource CreateImage(int width);
    }
}
