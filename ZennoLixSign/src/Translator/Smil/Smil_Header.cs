/*
 * Models the header part of a SMIL document for XML serialization. Meta and transition elements
 * are kept in private lists, exposed as arrays for the serializer and extended with the two Add
 * overloads. The metadata, state and layout children are single elements that the constructor
 * creates, so a new header never has them null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Attribute;

namespace ZennoLix.Sign.Translator.Smil
{
    public class Smil_Header
    {
        private List<Smil_Meta> m_Meta=new List<Smil_Meta>();
        [XmlElement("meta", typeof(Smil_Meta))]
        public Smil_Meta[] Meta
        {
            // Returns a new array on each read, so changing the returned array leaves the list
            // untouched; use Add to append.
            get { return m_Meta.ToArray(); }
            // Replaces the whole list with a copy of the assigned array; assigning null throws
            // ArgumentNullException from the List constructor.
            set { m_Meta = new List<Smil_Meta>(value); }
        }

        [XmlElement("metadata", typeof(Smil_Metadata))]
        public Smil_Metadata Metadata
        {
            get;
            set;
        }

        [XmlElement("state", typeof(Smil_State))]
        public Smil_State State
        {
            get;
            set;
        }

        [XmlElement("layout", typeof(Smil_Layout))]
        public Smil_Layout Layout
        {
            get;
            set;
        }

        private List<Smil_Transition> m_Transitions=new List<Smil_Transition>();
        [XmlElement("transition", typeof(Smil_Transition))]
        public Smil_Transition[] Transitions
        {
            // Same copy-on-read and replace-on-write rules as Meta.
            get { return m_Transitions.ToArray(); }
            set { m_Transitions = new List<Smil_Transition>(value); }
        }

        public void Add(Smil_Meta meta)
        {
            m_Meta.Add(meta);
        }

        public void Add(Smil_Transition transition)
        {
            m_Transitions.Add(transition);
        }

        public Smil_Header()
        {
            Metadata = new Smil_Metadata();
            State = new Smil_State();
            Layout = new Smil_Layout();
        }
    }
}
