/*
 * Classes that XmlSerializer maps to ADAPI XML: a task schedule whose timed task list holds
 * firmware update tasks, and a SMIL document whose head carries server subscriptions and
 * name/content meta elements. FirmwareUpdate.AutoCreateMd5 builds a task from a package file, and
 * the Meta factories return fixed renderer and display-driver settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace ZennoLix.Adapi
{
    /// <summary>
    /// Each enum has one member; XmlSerializer writes the member name as the attribute text, for
    /// example applyIf="SignRemoteCheckOnly".
    /// </summary>
    public enum FirmwareUpdateApplyIf { SignRemoteCheckOnly }
    public enum ServerSubscriptionType { TaskDownloadSite }
    public enum ServerSubscriptionMethod { AsyncPullDynamic }

    /// <summary>A task of the player's task list (ADAPI task XML).</summary>
    [XmlInclude(typeof(FirmwareUpdate))]
    public abstract class Task
    {
        /// <summary>
        /// Each new task gets a fresh GUID in "N" form, 32 hex digits without hyphens;
        /// deserializing overwrites it with the stored id.
        /// </summary>
        [XmlAttribute("id")]
        public string Id = Guid.NewGuid().ToString("N");
        /// <summary>Seconds between retries; -1 never retries.</summary>
        [XmlAttribute("retryInterval")]
        public int RetryInterval;
    }

    public class FirmwareVersionCondition
    {
        [XmlAttribute("applyIf")]
        public FirmwareUpdateApplyIf ApplyIf;
        /// <summary>
        /// XmlText makes the version the element's content, next to the applyIf attribute.
        /// </summary>
        [XmlText]
        public string Version = string.Empty;
    }

    [XmlType("firmwareUpdate")]
    public class FirmwareUpdate : Task
    {
        [XmlElement("version")]
        public FirmwareVersionCondition Version = new FirmwareVersionCondition();
        [XmlElement("source")]
        public string Source;
        [XmlElement("md5")]
        public string Md5;

        /// <summary>A firmware update of the package file, with the file's MD5 filled in; without it when the
        /// file is missing, which the Upgrade task then reports.</summary>
        public static FirmwareUpdate AutoCreateMd5(string file)
        {
            // Md5 stays null, and XmlSerializer leaves out a null element, so the task has no md5.
            if (!File.Exists(file))
                return new FirmwareUpdate { Source = Path.GetFileName(file) };
            using (var md5 = MD5.Create())
            using (var s = File.OpenRead(file))
            {
                // Only the file name is kept as the source, not its folder. The hash is 16 bytes;
                // BitConverter writes them as "0A-FF-…", and removing the hyphens and lowering the
                // case gives 32 hex characters such as "0aff…".
                return new FirmwareUpdate { Source = Path.GetFileName(file), Md5 = BitConverter.ToString(md5.ComputeHash(s)).Replace("-", "").ToLowerInvariant() };
            }
        }
    }

    public class TimedTaskList
    {
        /// <summary>
        /// Each FirmwareUpdate is written as a firmwareUpdate element directly inside
        /// timedTaskList, with no wrapping list element.
        /// </summary>
        [XmlElement(typeof(FirmwareUpdate), ElementName = "firmwareUpdate")]
        public List<Task> Tasks = new List<Task>();

        public void AddTask(Task task)
        {
            Tasks.Add(task);
        }
    }

    [XmlRoot("taskSchedule")]
    public class TaskSchedule
    {
        [XmlElement("timedTaskList")]
        public TimedTaskList TimedTaskList = new TimedTaskList();
    }

    public class ServerSubscription
    {
        [XmlAttribute("type")]
        public ServerSubscriptionType Type;
        [XmlAttribute("method")]
        public ServerSubscriptionMethod Method;
        [XmlAttribute("href")]
        public string Uri;
    }

    /// <summary>The server the player subscribes to, written into a SMIL head's metadata.</summary>
    [XmlType("server")]
    public class Server
    {
        [XmlAttribute("name")]
        public string Name;
        [XmlAttribute("version")]
        public string Version;
        [XmlElement("subscription")]
        public List<ServerSubscription> Subscriptions = new List<ServerSubscription>();

        /// <summary>
        /// Each call appends a subscription, so repeated calls give several subscription elements.
        /// </summary>
        public void AddSubsciption(ServerSubscriptionType type, string uri, ServerSubscriptionMethod method)
        {
            Subscriptions.Add(new ServerSubscription { Type = type, Uri = uri, Method = method });
        }
    }
}

namespace ZennoLix.Adapi.Smil
{
    using ZennoLix.Sign.Translator.Smil.Element;

    public class Meta
    {
        [XmlAttribute("name")]
        public string Name;
        [XmlAttribute("content")]
        public string Content;

        /// <summary>The widget renderer (same value the translator writes).</summary>
        public static Meta Switch2QT()
        {
            // Copies the translator's name and content so both write the same meta element.
            var m = Smil_Meta.CreateWidgetMeta();
            return new Meta { Name = m.Name, Content = m.Content };
        }

        /// <summary>The default renderer.</summary>
        public static Meta Switch2V2()
        {
            var m = Smil_Meta.CreateDefaultMeta();
            return new Meta { Name = m.Name, Content = m.Content };
        }

        /// <summary>Keeps the player's display driver while it plays this SMIL.</summary>
        public static Meta WithoutSwitchDisplayDriver()
        {
            return new Meta { Name = "adapi:switchDisplayDriver", Content = "false" };
        }
    }

    public class AdapiSmilHeader
    {
        /// <summary>
        /// Writes a metadata element that holds one server element per Server in the list.
        /// </summary>
        [XmlArray("metadata")]
        [XmlArrayItem(typeof(Server), ElementName = "server")]
        public List<object> Metadatas = new List<object>();
        /// <summary>
        /// The meta entries are written as repeated meta elements directly inside head.
        /// </summary>
        [XmlElement("meta")]
        public List<Meta> Metas = new List<Meta>();

        public void Add(Meta meta)
        {
            Metas.Add(meta);
        }
    }

    [XmlRoot("smil")]
    public class AdapiSmil
    {
        [XmlElement("head")]
        public AdapiSmilHeader Header = new AdapiSmilHeader();
        /// <summary>
        /// The body is a plain string, so XmlSerializer escapes any markup in it instead of writing
        /// it as elements.
        /// </summary>
        [XmlElement("body")]
        public string Body = string.Empty;
    }
}
