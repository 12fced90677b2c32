// Stand-in for Awesomium.Core (Awesomium.NET renderer): WebCore, WebSession, WebView, surfaces and
// script values. A view reads the page file it is pointed at, keeps it as a small DOM and answers
// the scripts the program runs on it (see Page.cs); painting gives a blank bitmap of the view size.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Dynamic;
using System.IO;
using System.Runtime.InteropServices;

namespace Awesomium.Core
{
    public enum LogLevel { None, Normal, Verbose }
    public enum Error { None }

    public class WebConfig { public LogLevel LogLevel { get; set; } }
    public class WebPreferences { }
    public class WebSession { internal WebSession(WebPreferences p) { Preferences = p; } public WebPreferences Preferences { get; private set; } }

    public class CoreShutdownEventArgs : EventArgs { public Exception Exception { get; internal set; } }
    public delegate void CoreShutdownEventHandler(object sender, CoreShutdownEventArgs e);

    public class FrameEventArgs : EventArgs { public bool IsMainFrame { get; internal set; } }
    public delegate void FrameEventHandler(object sender, FrameEventArgs e);

    public class SurfaceUpdatedEventArgs : EventArgs { }
    public delegate void SurfaceUpdatedEventHandler(object sender, SurfaceUpdatedEventArgs e);

    /// <summary>Receives the painted frames of a view.</summary>
    public interface ISurface
    {
        void Initialize(WebView view, int width, int height);
        void Paint(Bitmap frame);
    }

    /// <summary>Keeps the last painted frame in memory.</summary>
    public class BitmapSurface : ISurface, IDisposable
    {
        Bitmap _frame;
        public BitmapSurface(int width, int height) { Width = width; Height = height; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool IsDirty { get; private set; }

        void ISurface.Initialize(WebView view, int width, int height) { Width = width; Height = height; }

        void ISurface.Paint(Bitmap frame)
        {
            lock (this)
            {
                if (_frame != null) _frame.Dispose();
                _frame = (Bitmap)frame.Clone();
                Width = frame.Width; Height = frame.Height;
                IsDirty = true;
            }
        }

        /// <summary>Copies the frame as 32-bit BGRA rows (flipY from the bottom row up).</summary>
        public void CopyTo(IntPtr destBuffer, int destRowSpan, int destDepth, bool convertToRGBA, bool flipY)
        {
            lock (this)
            {
                if (_frame == null) return;
                var data = _frame.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    var row = new byte[Width * 4];
                    for (int y = 0; y < Height; y++)
                    {
                        Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                        if (convertToRGBA)
                            for (int x = 0; x < row.Length; x += 4) { var b = row[x]; row[x] = row[x + 2]; row[x + 2] = b; }
                        int destY = flipY ? Height - 1 - y : y;
                        Marshal.Copy(row, 0, destBuffer + destY * destRowSpan, Math.Min(row.Length, destRowSpan));
                    }
                }
                finally { _frame.UnlockBits(data); }
                IsDirty = false;
            }
        }

        public void Dispose() { lock (this) { if (_frame != null) _frame.Dispose(); _frame = null; } }
    }

    /// <summary>Drives every view: loads pending pages, raises their events and paints them.</summary>
    public static class WebCore
    {
        static readonly List<WebView> s_views = new List<WebView>();

        public static bool IsRunning { get; private set; }
        public static event CoreShutdownEventHandler ShuttingDown;

        /// <summary>
        /// The config is ignored in this stub, including LogLevel; Awesomium applies it when the
        /// core starts.
        /// </summary>
        public static void Initialize(WebConfig config) { IsRunning = true; }

        public static void Shutdown()
        {
            if (ShuttingDown != null) ShuttingDown(null, new CoreShutdownEventArgs());
            lock (s_views) s_views.Clear();
            IsRunning = false;
        }

        public static WebSession CreateWebSession(WebPreferences prefs) { return new WebSession(prefs); }

        public static WebView CreateWebView(int width, int height, WebSession session)
        {
            var view = new WebView(width, height);
            lock (s_views) s_views.Add(view);
            return view;
        }

        internal static void Remove(WebView view) { lock (s_views) s_views.Remove(view); }

        /// <summary>Events of the views are raised only from here, on the calling thread.</summary>
        public static void Update()
        {
            WebView[] views;
            lock (s_views) views = s_views.ToArray();
            foreach (var v in views) v.Pump();
        }
    }

    public class WebView : IDisposable
    {
        Uri _source;
        Uri _pending;
        ISurface _surface;
        bool _dirty;
        internal Page Page;

        internal WebView(int width, int height)
        {
            Width = width; Height = height;
            Surface = new BitmapSurface(width, height);
        }

        public event FrameEventHandler LoadingFrameComplete;
        public event FrameEventHandler LoadingFrameFailed;

        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool IsLoading { get; private set; }
        public bool IsDocumentReady { get; private set; }
        public bool IsTransparent { get; set; }
        /// <summary>Pages run in this process here, so a view never crashes.</summary>
        public bool IsCrashed { get { return false; } }

        public ISurface Surface
        {
            get { return _surface; }
            set { _surface = value; if (value != null) { value.Initialize(this, Width, Height); _dirty = true; } }
        }

        /// <summary>Setting a page starts loading it at the next WebCore.Update; null leaves the view blank.</summary>
        public Uri Source
        {
            get { return _source; }
            set
            {
                lock (this)
                {
                    _source = value;
                    _pending = value;
                    Page = null;
                    IsDocumentReady = false;
                    IsLoading = value != null;
                }
            }
        }

        internal void Pump()
        {
            Uri load;
            lock (this) { load = _pending; _pending = null; }
            if (load != null)
            {
                bool missing = load.IsFile && !File.Exists(load.LocalPath);
                string html = load.IsFile && !missing ? File.ReadAllText(load.LocalPath) : "<html><head></head><body></body></html>";
                lock (this) { Page = new Page(html); IsDocumentReady = true; IsLoading = false; _dirty = true; }
                var loaded = missing ? LoadingFrameFailed : LoadingFrameComplete;
                if (loaded != null) loaded(this, new FrameEventArgs { IsMainFrame = true });
            }
            if (_dirty) Paint();
        }

        internal void Paint()
        {
            _dirty = false;
            if (_surface == null) return;
            using (var frame = new Bitmap(Math.Max(1, Width), Math.Max(1, Height), PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(frame)) g.Clear(IsTransparent ? Color.Transparent : Color.White);
                _surface.Paint(frame);
            }
        }

        internal void MarkDirty() { _dirty = true; }

        public void Resize(int width, int height)
        {
            Width = width; Height = height;
            if (_surface != null) _surface.Initialize(this, width, height);
            _dirty = true;
        }

        public void ExecuteJavascript(string script) { ExecuteJavascriptWithResult(script); }

        /// <summary>Undefined when no page is loaded or the script gives nothing.</summary>
        public JSValue ExecuteJavascriptWithResult(string script)
        {
            Page page;
            lock (this) page = IsDocumentReady ? Page : null;
            if (page == null) return default(JSValue);
            bool changed;
            object result = page.Run(script, out changed);
            if (changed) _dirty = true;
            return JSValue.From(this, result);
        }

        /// <summary>
        /// Always Error.None in this stub, whereas Awesomium reports the view's last failure.
        /// </summary>
        public Error GetLastError() { return Error.None; }
        public void ReduceMemoryUsage() { }

        public void Dispose()
        {
            WebCore.Remove(this);
            var d = _surface as IDisposable;
            if (d != null) d.Dispose();
        }
    }

    /// <summary>A script result: undefined, null, a string, a number, a bool or an object.</summary>
    public struct JSValue
    {
        readonly object _value;
        readonly bool _defined;
        JSValue(object value) { _value = value; _defined = true; }

        public bool IsUndefined { get { return !_defined; } }
        public bool IsNull { get { return _defined && _value == null; } }

        internal static JSValue From(WebView view, object o)
        {
            if (o == Page.UndefinedValue) return default(JSValue);
            if (o is HtmlNode || o is Page.StyleRef) return new JSValue(new JSObject(view, o));
            return new JSValue(o);
        }

        public static explicit operator string(JSValue v) { return v._value == null ? null : Convert.ToString(v._value, System.Globalization.CultureInfo.InvariantCulture); }
        public static explicit operator bool(JSValue v) { return v._value is bool ? (bool)v._value : false; }
        public static explicit operator int(JSValue v) { return v._value == null ? 0 : Convert.ToInt32(v._value, System.Globalization.CultureInfo.InvariantCulture); }
        public static explicit operator JSObject(JSValue v) { return v._value as JSObject; }

        public override string ToString() { return (string)this ?? (IsUndefined ? "undefined" : "null"); }
    }

    /// <summary>A page object (document, element, style) reached through dynamic members.</summary>
    public class JSObject : DynamicObject, IDisposable
    {
        readonly WebView _view;
        readonly object _target;
        internal JSObject(WebView view, object target) { _view = view; _target = target; }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            object r = _view.Page.Member(_target, binder.Name);
            var v = JSValue.From(_view, r);
            result = v.IsUndefined ? null : (r is HtmlNode || r is Page.StyleRef ? (object)(JSObject)v : r);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _view.Page.Assign(_target, binder.Name, value);
            _view.MarkDirty();
            return true;
        }

        public void Dispose() { }
    }
}
