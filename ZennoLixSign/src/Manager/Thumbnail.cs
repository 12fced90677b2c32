/*
 * Change kinds, plus an interface exposing the changed item's ID and its change kind.
 */
using ZennoLix.Sign.Model;
using System;

namespace ZennoLix.Sign.Manager
{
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
