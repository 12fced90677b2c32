// Stand-in for Awesomium.Windows.Forms.ImageSurface (Awesomium.NET renderer): keeps the last frame
// a view painted and raises Updated after each paint.
using System.Drawing;
using Awesomium.Core;

namespace Awesomium.Windows.Forms
{
    public class ImageSurface : ISurface
    {
        public Image Image { get; private set; }
        public event SurfaceUpdatedEventHandler Updated;

        void ISurface.Initialize(WebView view, int width, int height) { }

        void ISurface.Paint(Bitmap frame)
        {
            var old = Image;
            Image = (Image)frame.Clone();
            if (old != null) old.Dispose();
            if (Updated != null) Updated(this, new SurfaceUpdatedEventArgs());
        }
    }
}
