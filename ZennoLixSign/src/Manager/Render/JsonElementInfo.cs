/*
 * Holds one element entry parsed from the ia_getMultiElementInfo JSON result. Any field the JSON
 * omits keeps its default, and zIndex then stays at -1.
 */
using System.Collections.Generic;

namespace ZennoLix.Sign.Manager.Render
{
    class JsonElementInfo
    {
        public string id = string.Empty;
        public int zIndex = -1;
        public string groupname = string.Empty;
        public bool enableChangePos = false;  //[專給About.ias使用]
        public List<string> contentFilter = new List<string>(); //[專給About.ias使用]
    }
}
