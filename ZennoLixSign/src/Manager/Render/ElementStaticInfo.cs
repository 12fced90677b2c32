/*
 * Value type of per-element fixed data; copies share one contentFilter list, since List is a
 * reference type.
 */
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using System.Collections.Generic;

namespace ZennoLix.Sign.Manager.Render
{
    struct ElementStaticInfo
    {
        public string id;
        public string elementtype;
        public string groupname;
        public int ZIndex;
        public bool enableChangePos;
        public List<string> contentFilter;
    }
}
