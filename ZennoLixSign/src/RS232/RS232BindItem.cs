/*
 * Holds bindings between target GUIDs and an RS232BindType, stored in a dictionary keyed by GUID
 * so each target has at most one binding. The array property exists for XML serialization, and
 * both types implement Clone as deep copies.
 */
namespace ZennoLix.Sign.RS232
{
    using System;
    using System.Linq;
    using System.Xml.Serialization;

    public class RS232BindItem : ICloneable
    {
        /// <summary>
        /// Serialized as the guid attribute; it is also the key under which RS232BindTarget stores
        /// the item.
        /// </summary>
        [XmlAttribute("guid")]
        public Guid Id { get; set; }
        [XmlAttribute("type")]
        //  Used to indicates which command to send.
        public RS232BindType Type { get; set; }

        public RS232BindItem() { }
        public RS232BindItem(Guid guid, RS232BindType type)
        {
            Id = guid;
            Type = type;
        }

        public object Clone()
        {
            return new RS232BindItem(this.Id, this.Type);
        }
    }

    public class RS232BindTarget : ICloneable
    {
        public RS232BindTarget() { }

        /// <summary>
        /// Keyed by item Id, so storing a second item for the same target overwrites the first.
        /// </summary>
        private System.Collections.Generic.Dictionary<Guid, RS232BindItem> _bindTargets = new System.Collections.Generic.Dictionary<System.Guid, RS232BindItem>();
        [XmlElement("target", typeof(RS232BindItem))]
        public RS232BindItem[] BindItems
        {
            get
            {
                return _bindTargets.Values.ToArray();
            }
            // Appends to the existing entries rather than clearing them; Dictionary.Add throws
            // ArgumentException if two items share an Id, and a null array is ignored.
            set
            {
                if (value != null)
                {
                    if (_bindTargets == null)
                    {
                        _bindTargets = new System.Collections.Generic.Dictionary<Guid, RS232BindItem>();
                    }
                    foreach (RS232BindItem item in value)
                    {
                        _bindTargets.Add(item.Id, item);
                    }
                }
            }
        }

        /// <summary>
        /// Adds or replaces, so the last binding given for an Id wins; a null item throws
        /// ArgumentNullException.
        /// </summary>
        public void AddTarget(RS232BindItem rs232BindItem)
        {
            if (rs232BindItem == null) throw new ArgumentNullException("rs232BindItem");

            if (!_bindTargets.ContainsKey(rs232BindItem.Id))
                _bindTargets.Add(rs232BindItem.Id, rs232BindItem);
            else
                _bindTargets[rs232BindItem.Id] = rs232BindItem;
        }

        public void AddTarget(Guid bindID, RS232BindType bindType)
        {
            if (!_bindTargets.ContainsKey(bindID))
                _bindTargets.Add(bindID, new RS232BindItem(bindID, bindType));
            else
                _bindTargets[bindID] = new RS232BindItem(bindID, bindType);
        }

        /// <summary>
        /// Returns true only when an entry for bindID existed and was removed.
        /// </summary>
        public bool RemoveTarget(Guid bindID)
        {
            bool retVal = false;
            if (_bindTargets.ContainsKey(bindID))
            {
                if (_bindTargets.Remove(bindID)) retVal = true;
            }
            return retVal;
        }

        public object Clone()
        {
            // Each item is cloned, so changes to the copy's bindings do not reach this object.
            RS232BindTarget clonedItem = new RS232BindTarget();
            foreach (RS232BindItem item in _bindTargets.Values)
            {
                clonedItem._bindTargets.Add(item.Id, (RS232BindItem)item.Clone());
            }

            return clonedItem;
        }
    }
}
