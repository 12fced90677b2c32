/*
 * Carries one notification from the render engine wrapper to the parser's notification thread: a
 * presentation ID, its kind and an optional payload.
 */
using System;

namespace ZennoLix.Sign.Manager.Render
{
    internal class MsgNotify : IDisposable
    {
        public enum WrapperNotify
        {
            UnKnown,
            LoadCompleted,
            ScreenshotUpdated
        }
        WrapperNotify _type;
        Guid _id = Guid.Empty;
        object _param = null;
        public void Dispose()
        {
            // Disposing the message also disposes a disposable payload, such as a screenshot
            // image.
            if (Param is IDisposable) ((IDisposable)Param).Dispose();
        }
        public MsgNotify(Guid id, WrapperNotify type)
        {
            _id = id;
            _type = type;
        }
        public Guid UUID { get { return _id; } }
        public WrapperNotify Type { get { return _type; } }
        public object Param { get { return _param; } set { _param = value; } }
    }
}
