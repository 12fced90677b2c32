/*
 * Reads function filter definitions from Defaults/ModelSelectFuncFilter.xml beside the executing
 * assembly into a static dictionary keyed by each entry's Type. A missing file, a missing
 * funcFilter root or any exception makes Load return quietly, leaving the existing entries as they
 * are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;

using System.Collections;




namespace ZennoLix.Sign.Model.FunctionFilter
{
    public static class FunFilterManager
    {
        static Dictionary<string, FuncFilterEntity> _funcFilters = new Dictionary<string, FuncFilterEntity>();
        public static IEnumerable<FuncFilterEntity> FuncFilters { get { return _funcFilters.Values.ToArray(); } }
        public static void Load()
        {
            try
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                // CodeBase is a file URI, so the path is unescaped to turn sequences such as %20
                // back into spaces.
                string path = Uri.UnescapeDataString(uri.Path);

                string dir = System.IO.Path.GetDirectoryName(path);
                string filePath = System.IO.Path.Combine(dir, "Defaults", "ModelSelectFuncFilter.xml");

                if (!File.Exists(filePath))
                    return;

                // load supported fucs
                XmlDocument func_doc = new XmlDocument();
                // With no resolver, the document does not fetch external DTDs or entities while
                // loading.
                func_doc.XmlResolver = null;
                func_doc.Load(filePath);

                var node = func_doc.SelectSingleNode("funcFilter");
                if (node == null)
                    return;

                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(FuncFilterPool));

                    XmlReader r = System.Xml.XmlReader.Create(new StringReader(node.OuterXml));
                    var pool = (FuncFilterPool)serializer.Deserialize(r);
                    r.Close();

                    foreach (var p in pool.FuncFilters)
                    {
                        // A later entry with the same Type overwrites an earlier one, and calling
                        // Load again merges new entries over the old ones.
                        _funcFilters[p.FuncType] = p;
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
