using ZennoLix.Sign.Model;
using System;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// Handlers receive only the id of the item whose thumbnail changed, never the image itself.
    /// </summary>
    public delegate void ThumbnailUpdatedHandler(Guid id);
}

namespace ZennoLix.Sign.Model
{
    public enum ChangedType { Thumbnail, Element, Group }
    public interface IPresentationDataChanged
    {
        string ID { get; }
        ChangedType ChangedType { get; }
    }
}
