/*
 * Describes the XML shape that XmlSerializer reads for function filters: a funcFilter root holding
 * repeated Func elements. Each Func element has a Type attribute, feature flags, a Layout, a
 * Models list of Model elements with Name and Description attributes, and a Description.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoLix.Sign.Model.FunctionFilter
{
    public class FuncFilterModelEntity
    {
        [System.Xml.Serialization.XmlAttribute("Name")]
        public string ModelName { get; set; }

        [System.Xml.Serialization.XmlAttribute("Description")]
        public string ModelDescription { get; set; }
    }

    public class FuncFilterEntity
    {
        [System.Xml.Serialization.XmlAttribute("Type")]
        public string FuncType { get; set; }

        [System.Xml.Serialization.XmlElement("Title")]
        public string Title { get; set; }

        /// <summary>
        /// Each flag is an xs:boolean element, so XmlSerializer accepts "true", "false", "1" or
        /// "0", and a missing element leaves the flag false.
        /// </summary>
        [System.Xml.Serialization.XmlElement("AVIn")]
        public bool Support_AVIn { get; set; }

        [System.Xml.Serialization.XmlElement("RS232")]
        public bool Support_RS232 { get; set; }

        [System.Xml.Serialization.XmlElement("Lightbar")]
        public bool Support_Lightbar { get; set; }

        [System.Xml.Serialization.XmlElement("4k-video")]
        public bool Support_4kVideo { get; set; }

        [System.Xml.Serialization.XmlElement("Layout")]
        public Layout Support_Layout { get; set; }

        [System.Xml.Serialization.XmlArray("Models")]
        [System.Xml.Serialization.XmlArrayItem("Model", typeof(FuncFilterModelEntity))]
        public FuncFilterModelEntity[] Support_Models { get; set; }

        [System.Xml.Serialization.XmlElement("Description")]
        public string Description { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlRoot("funcFilter")]
    public class FuncFilterPool
    {
        [System.Xml.Serialization.XmlElement("Func")]
        public FuncFilterEntity[] FuncFilters
        {
            // The getter returns a new array each time, so editing the returned array leaves the
            // stored list unchanged.
            get { return _protocols.ToArray(); }
            // XmlSerializer assigns the deserialized Func elements through this setter, which
            // replaces the whole list.
            set { _protocols = value.ToList(); }
        }
        private List<FuncFilterEntity> _protocols = new List<FuncFilterEntity>();
    }
}
