/*
 * Pairs a string ID with a System.Drawing rectangle as a copyable value.
 */
using System.Drawing;


namespace ZennoLix.Sign.Manager.Render
{
    struct RectangleInfo
    {
        public string ID;
        public Rectangle Rect;
    }
}
