/*
 * Holds an element's absolute position parsed from page JSON, where IsValid rejects an empty id or
 * a zero width or height.
 */
namespace ZennoLix.Sign.Manager.Render
{
    class JsonRectangle
    {
        public string id = string.Empty;
        public int left;
        public int top;
        public int width;
        public int height;

        public bool IsValid { get { return !id.Equals(string.Empty) && width != 0 && height != 0; } }
    }
}
