/*
 * This class holds slide-level settings: a Guid identifier and a duration kept by a
 * DefaultActivitySetting child of its Content. Reads and writes of Duration go through
 * DefaultActivity, which scans Content's children for the first DefaultActivitySetting. With no
 * Content or no such child, reads give DUR_NONE and writes are dropped. Load accepts three layouts
 * chosen by version string, while Save writes only the id element.
 */
using System;
using System.Globalization;
using System.Xml;

namespace ZennoLix.Sign.Model
{
    ///<remarks>
    /// 目前只有 duration
    ///</remarks>
    public class SlideSetting : Decorator, ICloneable
    {
        #region ICloneable members
        /// <summary>
        /// The copy keeps the same UUID and is given the same Content; Duplicate builds on this and
        /// then replaces the id.
        /// </summary>
        public object Clone()
        {
            SlideSetting setting = new SlideSetting(UUID);
            setting.Duration = this.Duration;
            setting.Content = this.Content;
            return setting;
        }
        #endregion

        public SlideSetting()
        {
        }

        public SlideSetting(Guid id)
        {
            UUID = id;
        }

        /// <summary>
        /// Unlike Clone, this gives the copy a fresh Guid and sets its Content to null, so its
        /// DefaultActivity is null and Duration reads DUR_NONE until new content is attached.
        /// </summary>
        public SlideSetting Duplicate()
        {
            SlideSetting duplicate = (SlideSetting)Clone();
            duplicate.UUID = Guid.NewGuid();
            duplicate.Content = null;
            return duplicate;
        }

        #region Implements Component Methods
        /// <summary>
        /// Version "1.0.0" needs nothing read and succeeds. "1.0.1" reads id and duration under a
        /// slidesetting element, and any other version reads only an id directly under root. A
        /// missing required node or an id that is not a valid Guid gives false.
        /// </summary>
        public override bool Load(XmlNode root, CultureInfo culture, string version)
        {
            if (version == "1.0.0")
                return true;

            XmlNode node = null;

            if (version == "1.0.1")
            {
                XmlNode param_root = root.SelectSingleNode("slidesetting");
                if (param_root == null)
                    return false;

                node = param_root.SelectSingleNode("id");
                if (node == null)
                    return false;

                try
                {
                    UUID = new Guid(node.InnerText);
                }
                catch
                {
                    return false;
                }

                node = param_root.SelectSingleNode("duration");
                if (node == null)
                    return false;

                // Convert.ToInt32 throws on non-numeric text rather than returning false, and the
                // value lands only if Content already holds an activity child.
                Duration = Convert.ToInt32(node.InnerText);
                return true;
            }
            else
            {
                node = root.SelectSingleNode("id");
                if (node == null)
                    return false;

                try
                {
                    UUID = new Guid(node.InnerText);
                }
                catch
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Only the id element is written, which is the layout the non-versioned branch of Load
        /// reads back.
        /// </summary>
        public override void Save(XmlDocument xmldoc, XmlNode root, CultureInfo culture)
        {
            XmlNode node = xmldoc.CreateElement("id");
            node.InnerText = UUID.ToString();
            root.AppendChild(node);
        }
        #endregion

        public int Duration
        {
            get
            {
                DefaultActivitySetting act = DefaultActivity;
                return act != null ? act.Duration : DefaultActivitySetting.DUR_NONE;
            }
            set
            {
                DefaultActivitySetting act = DefaultActivity;
                if (act != null)
                    act.Duration = value;
            }
        }

        public DefaultActivitySetting DefaultActivity
        {
            get
            {
                if (Content != null)
                {
                    for (int i = 0; i < Content.ChildCount; ++i)
                    {
                        Component child = Content.GetChild(i);
                        if (child is DefaultActivitySetting)
                            return (DefaultActivitySetting)child;
                    }
                }

                return null;
            }
        }
    }
}
