/*
 * Abstract warning payload that a prompt handler answers by setting Cancel; Retry reads false and
 * ignores writes unless a subclass overrides it.
 */
using System;

namespace ZennoLix.Sign.Synchronizer
{
    public abstract class WarningEventArgs : EventArgs
    {
        public abstract string Message { get; protected set; }
        public abstract bool IsCancelable { get; protected set; }
        public abstract bool Cancel { get; set; }
        public abstract ProcessingStatus Status { get; protected set; }
        public virtual bool Retry { get { return false; } internal set { } }
    }
}
