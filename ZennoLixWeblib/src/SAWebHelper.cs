/*
 * Stateless helpers shared by the web adapters and managers. Each works only on its arguments. The
 * registry reader turns any failure into the default of the requested type.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace ZennoLix.Weblib
{
    public static class SAWebHelper
    {
        public static bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>The player's MAC is the last group of its ID.</summary>
        public static string GetMac(Guid playerID)
        {
            var s = playerID.ToString();
            // Guid.ToString() uses the hyphenated format, so the text after the last '-' is the
            // final 12 hex digits. For example, "...-001122aabbcc" gives "001122aabbcc".
            return s.Substring(s.LastIndexOf('-') + 1);
        }

        internal static string GetSubString(string s, int maxLength)
        {
            // A null string comes back as null. For example, "abcdef" with maxLength 3 gives
            // "abc".
            return (s == null || s.Length <= maxLength) ? s : s.Substring(0, maxLength);
        }

        internal static string GetExceptionMessages(Exception e)
        {
            var b = new StringBuilder();
            // Walks the InnerException chain from the outermost exception inward, one line per
            // message. TrimEnd then removes the final line break.
            for (; e != null; e = e.InnerException)
                b.AppendLine(e.Message);
            return b.ToString().TrimEnd();
        }

        /// <summary>A string target takes the body as it is (a SMIL document is not JSON).</summary>
        internal static T DeserializeFromJson<T>(string json)
        {
            if (typeof(T) == typeof(string))
                return (T)(object)json;
            return JsonConvert.DeserializeObject<T>(json);
        }

        internal static string SerializeAsJson(object o, bool ignoreNull)
        {
            return JsonConvert.SerializeObject(o, new JsonSerializerSettings
            {
                NullValueHandling = ignoreNull ? NullValueHandling.Ignore : NullValueHandling.Include
            });
        }

        internal static bool IsSuccess(this HttpStatusCode code)
        {
            // Only 2xx counts as success, so a 3xx redirect or a 1xx status is treated as a
            // failure.
            return (int)code >= 200 && (int)code < 300;
        }

        internal static string GetFullName(this Type t)
        {
            if (!t.IsGenericType)
                return t.FullName ?? t.Name;
            var name = t.GetGenericTypeDefinition().FullName;
            // Removes the arity suffix and recurses into the type arguments. For example,
            // List<int> becomes "System.Collections.Generic.List<System.Int32>".
            name = name.Substring(0, name.IndexOf('`'));
            return name + "<" + string.Join(",", t.GetGenericArguments().Select(a => a.GetFullName())) + ">";
        }
    }

    internal static class RegistryHelper
    {
        internal static T GetRegValue<T>(RegistryKey root, string subKey, string name)
        {
            try
            {
                using (var key = root.OpenSubKey(subKey, false))
                {
                    var v = key == null ? null : key.GetValue(name);
                    // A missing key, a missing value, or a value of another type (such as a DWORD
                    // read as string) all return default(T). So does any exception thrown while
                    // opening or reading.
                    return v is T ? (T)v : default(T);
                }
            }
            catch
            {
                return default(T);
            }
        }
    }
}
