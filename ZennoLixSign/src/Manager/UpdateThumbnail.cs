/*
 * Handler signature for thumbnail updates, following the sender-plus-event-args pattern.
 */
using System;

namespace ZennoLix.Sign.Manager
{
    public delegate void UpdateThumbnailEventHandler(Object sender, UpdateThumbnailEventArgs e);

}
