/*
 * Three small change notices implement IPresentationDataChanged, and each reports a fixed
 * ChangedType. The thumbnail notice has an empty ID, while the element and group notices carry the
 * id passed to their constructors.
 */
namespace ZennoLix.Sign.Model
{
    internal class PresentationThumbnailChanged : IPresentationDataChanged
    {
        public string ID
        {
            // A thumbnail change names no single item, so ID is the empty string rather than null.
            get { return string.Empty; }
        }

        public ChangedType ChangedType
        {
            get { return ChangedType.Thumbnail; }
        }
    }

    internal class PresentationElementChanged : IPresentationDataChanged
    {
        private string _id;

        public string ID
        {
            get { return _id; }
            private set { _id = value; }
        }

        public ChangedType ChangedType
        {
            get { return ChangedType.Element; }
        }

        public PresentationElementChanged(string id)
        {
            ID = id;
        }
    }

    internal class PresentationGroupChanged : IPresentationDataChanged
    {
        private string _id;

        public string ID
        {
            get { return _id; }
            private set { _id = value; }
        }

        public ChangedType ChangedType
        {
            get { return ChangedType.Group; }
        }

        public PresentationGroupChanged(string group)
        {
            ID = group;
        }
    }
}
