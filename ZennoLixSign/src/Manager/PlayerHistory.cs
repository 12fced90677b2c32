/*
 * XML-serializable list of players under a playerHistory root. Each player is written as a player
 * element with uuid, model, host, port and addtime attributes and with name and password child
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using ZennoLix.Weblib;
using ZennoLix.Panda;


namespace ZennoLix.Sign.Manager
{
    [Serializable]
    [XmlRoot("playerHistory")]
    public class PlayerHistory
    {
        [XmlElement("player", typeof(PlayerHistoryItem))]
        public PlayerHistoryItem[] Items
        {
            get
            {
                return _items.ToArray();
            }
            set
            {
                // A null assignment is ignored and keeps the existing items.
                if (value != null)
                {
                    _items = new List<PlayerHistoryItem>(value);
                }
            }
        }

        private List<PlayerHistoryItem> _items = new List<PlayerHistoryItem>();

        public void Add(PlayerHistoryItem item)
        {
            _items.Add(item);
        }

    }

    public class PlayerHistoryItem
    {
        [XmlAttribute("uuid")]
        public string Uuid
        {
            get;
            set;
        }

        [XmlAttribute("model")]
        public string ModelName
        {
            get;
            set;
        }

        [XmlAttribute("host")]
        public string Host
        {
            get;
            set;
        }

        [XmlAttribute("port")]
        public int Port
        {
            get;
            set;
        }

        [XmlAttribute("addtime")]
        public string ManualAddTime
        {
            get;
            set;
        }

        [XmlElement("name", typeof(string))]
        public string Name
        {
            get;
            set;
        }

        [XmlElement("password", typeof(string))]
        public string Password
        {
            get;
            set;
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create items while reading.
        /// </summary>
        public PlayerHistoryItem()
        {

        }

        /// <summary>
        /// The uuid is stored as Guid text; Password and ManualAddTime stay null with this
        /// overload.
        /// </summary>
        public PlayerHistoryItem(Guid id, string host, int port, string name, string modelName)
        {
            this.Uuid = id.ToString();
            this.Host = host;
            this.Port = port;
            this.Name = name;
            this.ModelName = modelName;
        }

        public PlayerHistoryItem(Guid id, string host, int port, string name, string modelName, string password)
            : this(id, host, port, name, modelName)
        {
            this.Password = password;
        }

        public PlayerHistoryItem(Guid id, string host, int port, string name, string modelName, DateTime addTime)
            : this(id, host, port, name, modelName)
        {
            // Twelve digits: four of year, then month, day, 24-hour hour and minute; seconds are
            // dropped.
            this.ManualAddTime = addTime.ToString("yyyyMMddHHmm");
        }
    }
}
