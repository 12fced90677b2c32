/*
 * Handler signature for logo changes; subscribers receive only the affected item's string ID.
 */
using ZennoLix.Sign.Model;
using System;

namespace ZennoLix.Sign.Manager
{
    public delegate void LogoChangedEventHandler(String strID);



}
