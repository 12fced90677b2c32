using System;
using System.Drawing;
using System.Drawing.Imaging;
using Awesomium.Core;
using Awesomium.Windows.Forms;

namespace ZennoLix.Sign.Manager.Render
{
    /// <summary>
    /// One unit of work run on the render thread against a presentation's view. A synchronous task
    /// is waited for by RenderEngineWrapper.DoTask until IsHandled turns true.
    /// </summary>
    public abstract class ProcessingTask
    {
        private volatile bool _handled;

        public bool IsSynchronous { get; protected set; }

        public bool IsHandled { get { return _handled; } }

        /// <summary>
        /// A task that throws still counts as handled, so the render thread goes on with the next
        /// one and a waiting caller is released; the task's results stay at their defaults.
        /// </summary>
        internal void DoTask(ref WebViewInfo info)
        {
            try { _do_task(ref info); }
            catch (Exception) { }
            finally { _handled = true; }
        }

        internal abstract void _do_task(ref WebViewInfo info);

        /// <summary>
        /// Paints the view's pending changes and copies its surface. Without transparency the
        /// picture is flattened onto white.
        /// </summary>
        protected static Image _generateScreenShot(WebView view, bool transparent)
        {
            WebCore.Update();
            Bitmap shot = null;
            var imageSurface = view.Surface as ImageSurface;
            var bitmapSurface = view.Surface as BitmapSurface;
            if (imageSurface != null && imageSurface.Image != null)
            {
                shot = new Bitmap(imageSurface.Image);
            }
            else if (bitmapSurface != null)
            {
                shot = new Bitmap(bitmapSurface.Width, bitmapSurface.Height, PixelFormat.Format32bppArgb);
                var data = shot.LockBits(new Rectangle(0, 0, shot.Width, shot.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try { bitmapSurface.CopyTo(data.Scan0, data.Stride, 4, false, false); }
                finally { shot.UnlockBits(data); }
            }
            if (shot == null || transparent)
                return shot;

            var flat = new Bitmap(shot.Width, shot.Height, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(flat))
            {
                g.Clear(Color.White);
                g.DrawImage(shot, 0, 0, shot.Width, shot.Height);
            }
            shot.Dispose();
            return flat;
        }
    }
}
