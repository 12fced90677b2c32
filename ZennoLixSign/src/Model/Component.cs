/*
 * Builds a component tree on top of Subject. Component supplies do-nothing defaults for loading,
 * saving and child handling. Composite keeps an ordered child list and notifies its observers on
 * each structural change. Decorator wraps one Content component and carries a Guid, and
 * DefaultActivitySetting is a decorator whose duration is saved to and loaded from XML. Attach,
 * Detach and ReleaseCache pass down through both composites and decorators. ElementBaseInfo holds
 * layout values marked for XML serialization, and XmlRectangle converts to and from Rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;
using System.Drawing;

namespace ZennoLix.Sign.Model
{
    public abstract class Component : Subject
    {
        /// <summary>
        /// Leaf defaults: loading reports success and saving writes nothing unless a subclass
        /// overrides them.
        /// </summary>
        public virtual bool Load(XmlNode root, CultureInfo culture, string version)
        {
            return true;
        }

        public virtual void Save(XmlDocument xmldoc, XmlNode root, CultureInfo culture)
        {
        }

        public virtual void Add(Component o) { /* nothing to do */ }
        public virtual bool Remove(Component o) { /* nothing to do */ return false; }
        public virtual bool Move(int index, Component o) { /* nothing to do */ return false; }

        public virtual Component GetChild(int index) { return null; }

        public virtual int ChildCount { get { return 0; } }

        public virtual void ReleaseCache() { }
        
        public abstract Image Thumbnail { get; }

        /// <summary>
        /// Checks only the direct children of content and matches the exact type or any subclass.
        /// For example, children [DefaultActivitySetting, Composite] with T = Decorator yield one
        /// item. A null content or a leaf gives an empty list.
        /// </summary>
        public static List<T> GetComponentList<T>(Component content) where T : Component
        {
            List<T> result = new List<T>();

            if (content != null)
            {
                for (int i = 0; i < content.ChildCount; i++)
                {
                    if (content.GetChild(i).GetType() == typeof(T))
                        result.Add((T)content.GetChild(i));
                    else if (content.GetChild(i).GetType().IsSubclassOf(typeof(T)))
                    {
                        result.Add((T)content.GetChild(i));
                    }
                }
            }

            return result;
        }
    }

/* --------------------------------------------------------------------------------------------------------*/   

    public class Composite : Component
    {
        #region Implement of abstract class Component
        
        public override void Add(Component o)
        {
            _childs.Add(o);
            // Structural changes notify with a null parameter, while
            // DefaultActivitySetting.Duration notifies with the component itself.
            Notify(null);
        }

        public override bool Remove(Component o)
        {
            bool result = _childs.Remove(o);
            if (result)
                Notify(null);

            return result;
        }

        /// <summary>
        /// The target index must be valid in the current list and is checked before removal.
        /// Children A, B, C with Move(2, A) give B, C, A, while an index equal to the count returns
        /// false without changing anything.
        /// </summary>
        public override bool Move(int index, Component o)
        {
            int currIndex = _childs.IndexOf(o);
            if (currIndex < 0)
                return false;

            if (index < 0 || index >= _childs.Count)
                return false;

            _childs.RemoveAt(currIndex);
            _childs.Insert(index, o);
            Notify(null);
            return true;
        }

        public override Component GetChild(int index)
        {
            // An index at or past the end gives null instead of an exception.
            if (index < _childs.Count)
                return _childs[index];

            return null;
        }

        public override void ReleaseCache()
        {
            foreach (Component comp in _childs)
            {
                comp.ReleaseCache();
            }

            base.ReleaseCache();
        }

        /// <summary>
        /// Observers are attached to every child first and then to the composite itself. Detach
        /// mirrors this order.
        /// </summary>
        public override void Attach(Observer o)
        {
            foreach (Component comp in _childs)
            {
                comp.Attach(o);
            }

            base.Attach(o);
        }

        public override void Detach(Observer o)
        {
            foreach (Component comp in _childs)
            {
                comp.Detach(o);
            }

            base.Detach(o);
        }
        #endregion

        /// <summary>
        /// Unlike Move, the index is not checked; List.Insert takes 0 to the count after removal
        /// and throws beyond that. The result is false only when o is not a child.
        /// </summary>
        public bool MoveChild(Component o, int index)
        {
            if (!_childs.Contains(o))
                return false;
            
            _childs.Remove(o);
            _childs.Insert(index, o);
            Notify(null);
            return true;
        }

        public override int ChildCount { get { return _childs.Count; } }

        /// <summary>
        /// Returns the first non-null thumbnail in child order, or null when no child has one.
        /// </summary>
        public override Image Thumbnail
        {
            get
            {
                Image img;
                foreach (Component comp in _childs)
                {
                    // search the first avaliable thumbnail in child components
                    img = comp.Thumbnail;
                    if (img != null)
                        return img;
                }

                return null;
            }
        }

        /// <summary>
        /// child components
        /// </summary>
        List<Component> _childs = new List<Component>();
    }

    /* --------------------------------------------------------------------------------------------------------*/   

    public abstract class Decorator : Component
    {
        /// <summary>
        /// Assigning Content neither notifies nor attaches the decorator's existing observers to
        /// the new content.
        /// </summary>
        public Component Content
        {
            get { return _content; }
            set { _content = value; }
        }
        public override void Attach(Observer o)
        {
            base.Attach(o);
            if (Content != null)
                Content.Attach(o);
        }
        public override void Detach(Observer o)
        {
            base.Detach(o);
            if (Content != null)
                Content.Detach(o);
        }
        public override void ReleaseCache()
        {
            base.ReleaseCache();
            
            if (Content != null)
                Content.ReleaseCache();
        }

        /// <summary>
        /// Each instance gets a new Guid at creation unless a constructor or Load sets one.
        /// </summary>
        public Guid UUID { get { return _id; } protected set { _id = value; } }

        /// <summary>
        /// Null when there is no Content, as Attach and Detach check it.
        /// </summary>
        public override Image Thumbnail
        {
            get { return Content != null ? Content.Thumbnail : null; }
        }

        Component _content;
        Guid _id = Guid.NewGuid();
    }

    /* --------------------------------------------------------------------------------------------------------*/   

    public class DefaultActivitySetting : Decorator, ICloneable
    {
        public DefaultActivitySetting() { }

        public DefaultActivitySetting(Guid id)
        {
            UUID = id;
        }

        /// <summary>
        /// Files of version 1.0.0 or 1.0.1 keep this data under a "slidesetting" node, and all
        /// other versions under "defaultactivitysetting". The method returns false when the node,
        /// the id or the duration is missing or the id is not a Guid. Values read before a failure
        /// stay set. A non-numeric duration is not caught here and throws from Convert.ToInt32.
        /// </summary>
        public override bool Load(XmlNode root, CultureInfo culture, string version)
        {
            XmlNode node = null;
            XmlNode child = null;
            if (version == "1.0.1" || version == "1.0.0")
                node = root.SelectSingleNode("slidesetting");
            else
                node = root.SelectSingleNode("defaultactivitysetting");
            
            if (node == null)
                return false;

            child = node.SelectSingleNode("id");
            if (child == null)
                return false;
            
            try
            {
                UUID = new Guid(child.InnerText);
            }
            catch
            {
                return false;
            }

            child = node.SelectSingleNode("duration");
            if (child == null)
                return false;
            
            // Going through the Duration setter means loading notifies observers.
            Duration = Convert.ToInt32(child.InnerText);
            return true;
        }

        public override void Save(XmlDocument xmldoc, XmlNode root, CultureInfo culture)
        {
            // Always writes the newer element name, so data loaded from the old "slidesetting"
            // layout is saved back in the new layout.
            XmlNode child = xmldoc.CreateElement("defaultactivitysetting");
            XmlNode node = null;

            node = xmldoc.CreateElement("id");
            node.InnerText = UUID.ToString();
            child.AppendChild(node);
            
            node = xmldoc.CreateElement("duration");
            node.InnerText = Duration.ToString();
            child.AppendChild(node);

            root.AppendChild(child);
        }

        public object Clone()
        {
            // The copy keeps the same UUID and shares the same Content object rather than copying
            // it.
            return new DefaultActivitySetting(UUID) { Duration = Duration, Content = Content };
        }

        public DefaultActivitySetting Duplicate()
        {
            // Starts from Clone and then gives the copy a new UUID and drops the shared Content,
            // so the duplicate is a separate, empty setting.
            DefaultActivitySetting dupSetting = (DefaultActivitySetting)Clone();
            dupSetting.UUID = Guid.NewGuid();
            dupSetting.Content = null;
            return dupSetting;
        }

        public int Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                Notify(this);
            }
        }

        /// <summary>
        /// A new setting starts with DUR_NONE (-1) until a duration is loaded or assigned.
        /// </summary>
        int _duration = DUR_NONE;

        public static readonly int DUR_DEFAULT = 300;//5 mins
        public static readonly int DUR_NONE = -1;
    }

/* --------------------------------------------------------------------------------------------------------*/   

    public class ElementBaseInfo
    {
        #region Enums

        public enum POSITION_TYPE
        {
            Fix,   // fix location
            Dynamic,    // changed by motion presentation
        }
        public enum Visibility
        {
            Show,       // show content
            Hide,		// render nothing
        }

        #endregion
        ELEMENT_TYPE m_type;
        /// <summary>
        /// Only Display and Rect are marked as XML elements, "display" and "Region". Rect is marked
        /// with XmlRectangle as its type, and the other public properties are marked XmlIgnore.
        /// </summary>
        [System.Xml.Serialization.XmlElement("display", typeof(ElementBaseInfo.Visibility))]
        public ElementBaseInfo.Visibility Display { get; set; }
        POSITION_TYPE _position;
        CONTENT_FILTER _filter;
        System.Drawing.Rectangle m_rect = System.Drawing.Rectangle.Empty;
        string m_groupname = string.Empty;
        int m_zIndex = 0; // Higher zIndex indicates it appress front of the canvas


        public ElementBaseInfo() { }

        [System.Xml.Serialization.XmlIgnore]
        public ELEMENT_TYPE ElementType { get { return this.m_type; } set { this.m_type = value; } }
         
        [System.Xml.Serialization.XmlIgnore]
        public POSITION_TYPE PositionType { get { return _position; } set { _position = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public CONTENT_FILTER ContentFilter { get { return _filter; } set { _filter = value; } }

        [System.Xml.Serialization.XmlElement("Region", typeof(XmlRectangle))]
        public System.Drawing.Rectangle Rect { get { return m_rect; } set { m_rect = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public int ZIndex { get { return m_zIndex; } set { m_zIndex = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public string GroupName { get { return m_groupname; } set { m_groupname = value; } }

        public ElementBaseInfo Clone()
        {
            // MemberwiseClone makes a shallow copy. All fields are enums, ints, a Rectangle struct
            // or an immutable string, so the copy shares no mutable state with the original.
            return (ElementBaseInfo)MemberwiseClone();
        }
    }

    /// <summary>
    /// Stands in for Rectangle in XML through settable X, Y, Width and Height properties.
    /// </summary>
    [Serializable]
    public struct XmlRectangle
    {
        public int X { get; set; }

        public int Y { get; set; }

        public int Height { get; set; }

        public int Width { get; set; }

        /// <summary>
        /// The conversions copy the four values each way, e.g. Rectangle(1, 2, 30, 40) becomes X=1,
        /// Y=2, Width=30, Height=40 and back unchanged.
        /// </summary>
        public static implicit operator System.Drawing.Rectangle(XmlRectangle xmlRectangle)
        {
            return new System.Drawing.Rectangle(xmlRectangle.X, xmlRectangle.Y, xmlRectangle.Width, xmlRectangle.Height);
        }

        public static implicit operator XmlRectangle(System.Drawing.Rectangle rectangle)
        {
            return new XmlRectangle {X = rectangle.X, Y = rectangle.Y, Height = rectangle.Height, Width = rectangle.Width};
        }
    }
}
