using System;
using System.Globalization;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// This is the base class for all types of topics - normal topics, quick and condensed help, and topic groups.
    /// Managed in the context of a GuidePage.
    /// </summary>
    public abstract class GPTopicBase : GPDesignerNode
    {
        public const int IncludedObjectTabIndexGap = 100;
        protected const string TopicTextXmlTagName = "topictext";

        protected bool bPasting;

        protected string name = "";
        protected string header = "";
        protected string topicText = "";
        protected string pictureSource = "";
        protected string pictureAlt = "";

        /// <summary>
        /// A topic can have a different frame to the one set at the page level.
        /// This causes problems unless we store the overriding frame within the topic.
        /// </summary>
        private string frameToUse = "";

        private bool bFrameBorderOff; // if true we will NOT draw a border around the frame for this topic (or topic group)

        public GPTopicBase(GPProject aProject) : base(aProject)
        {
            // These abstract calls run before the derived constructor body, so implementations
            // must not rely on derived fields.
            name = GetInitialName();
            header = GetInitialTopicHeader();
        }

        public abstract string GetInitialTopicHeader();

        override public string DisplayName { get { return name; } }

        public virtual string Name
        {
            get { return name; }
            set { }
        }

        public bool FrameBorderOff
        {
            get { return bFrameBorderOff; }
            set { bFrameBorderOff = value; }
        }

        protected abstract string GetInitialName();

        public virtual void Dispose()
        {
            if (PictureSource != "")
            {
                try
                {
                    project.ImageFiles.RemoveImage(PictureSource);
                }
                catch (Exception ex)
                {
                    // A failure to release the picture is logged and swallowed so disposal still
                    // finishes.
                    LogHelper.WriteDebug(LogSubjects.Jobs, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Allows a topic to remove itself from its parent and from the AllTopics dictionary
        /// </summary>
        public virtual void Remove(ITopicsParent parentItem)
        {
            parentItem.Topics.Remove(this);
            if (this is GPTopic)
            {
                // Only GPTopic instances are kept in AllTopics. Other topic kinds are removed from
                // their parent only.
                project.AllTopics.RemoveTopic(this as GPTopic);
            }
        }

        public override GPDesignerNodeType Type
        {
            get
            {
                return GPDesignerNodeType.Topic;
            }
        }

        public string Header 
        { 
            get { return header; }
            set { header = value; }
        }

        public string TopicText 
        {   get { return topicText; }
            set { topicText = value; }
        }

        public bool HasPicture
        {
            get
            {
                return pictureSource != "";
            }
        }

        public string PictureSource
        {
            get { return pictureSource; }
            // Setting this goes through AddTopicPicture so the project's image files stay in step
            // with the topic. Assigning "" removes the current picture.
            set { AddTopicPicture(value); }
        }

        public string PictureAlt
        {
            get { return pictureAlt; }
            set { pictureAlt = value; }
        }

        public string FrameToUse
        {
            get { return frameToUse; }
            set { frameToUse = value; }
        }

        /// <summary>
        /// Convert to a string (for example, to write to a listbox).
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            base.WriteStartElement(xmlWriter);
            xmlWriter.WriteAttributeString("header", header);
            xmlWriter.WriteAttributeString("pictureSource", pictureSource);
            xmlWriter.WriteAttributeString("pictureAlt", pictureAlt);
            // The invariant culture writes "True" or "False", which bool.TryParse reads back.
            xmlWriter.WriteAttributeString("bFrameBorderOff", bFrameBorderOff.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("frameToUse", frameToUse);
        }

        protected void ReadBaseTopicXmlAttributes(XmlTextReader xmlReader)
        {
            header = GetXmlAttributeString(xmlReader, "header");
            pictureSource = GetXmlAttributeString(xmlReader, "pictureSource");
            pictureAlt = GetXmlAttributeString(xmlReader, "pictureAlt");
            frameToUse = GetXmlAttributeString(xmlReader, "frameToUse");

            if (pictureSource != "")
            {
                // Loading registers the stored picture so the later RemoveImage in Dispose or
                // RemoveTopicPicture has a matching entry.
                project.ImageFiles.AddImageFromImgSource(pictureSource);
            }

            var framed = GetXmlAttributeString(xmlReader, "bFrameBorderOff");
            // A missing or empty attribute keeps the current value. An unparsable one sets it to
            // false, because bool.TryParse writes false on failure.
            if(!string.IsNullOrEmpty(framed))
            {
                bool.TryParse(framed, out bFrameBorderOff);
            }
        }

        protected override void WriteXmlContent(AlfaXmlWriter xmlWriter)
        {
            // Empty text writes no node at all.
            if (topicText != "")
            {
                WriteXmlPlainTextNode(xmlWriter, TopicTextXmlTagName, topicText);
            }            
        }

        public void AddTopicPicture(string pictureFileName)
        {
            if (HasPicture)
            {
                // The old image is released before the new one is registered, so replacing a
                // picture leaves only one registered. A blank or whitespace-only name therefore
                // just clears the picture.
                RemoveTopicPicture();
            }
            if (pictureFileName.Trim() != "")
            {
                // The stored source is whatever the image registry returns, not the file name
                // passed in.
                pictureSource = project.ImageFiles.AddImage(pictureFileName);
            }
        }

        public void RemoveTopicPicture()
        {
            project.ImageFiles.RemoveImage(pictureSource);
            pictureSource = "";
        }

        public override void ChangeParentProject(GPProject aNewProject)
        {
            base.ChangeParentProject(aNewProject);
        }

        ///////////////////////////////////////end of GPTopicBase class
    }
}
