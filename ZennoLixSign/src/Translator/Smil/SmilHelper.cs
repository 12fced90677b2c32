using System.Linq;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil
{
    internal static class SmilHelper
    {
        /// <summary>
        /// IDs "a" and "b" with All give "smil-cache('a') and smil-cache('b')"; negated, each
        /// becomes "not(smil-cache('a'))". No IDs give an empty string.
        /// </summary>
        internal static string CreateSmilCacheCondition(bool isPositive, SmilCacheConditionType type, params string[] objectIDs)
        {
            string opType = (type == SmilCacheConditionType.All ? " and " : " or ");
            string resultCond = string.Empty;

            if (isPositive)
            {
                resultCond = string.Join(opType, objectIDs.Select(id => "smil-cache('" + id + "')"));
            }
            else
            {
                resultCond = string.Join(opType, objectIDs.Select(id => "not(smil-cache('" + id + "'))"));
            }

            return resultCond;
        }
    }
}
