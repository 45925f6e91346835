using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    public partial class GPProject
    {
        private GPstylesContainer styles;

        /// <summary>
        /// The styles of the project.
        /// </summary>
        public GPstylesContainer Styles
        {
            get
            {
                if (styles == null)
                    styles = new GPstylesContainer(this);
                return styles;
            }
        }

        /// <summary>
        /// Translates a text of the guide pages into the culture of the current thread.
        /// </summary>
        public string TranslateGP(string anOriginal)
        {
            return Tr.TranslateGP(anOriginal, Thread.CurrentThread.CurrentCulture.LCID);
        }

        // The settings below are the project's layout settings of the designer's property grid;
        // WriteSettingsXml/ReadSettingsXml keep them in the project element's attributes.

        /// <summary>
        /// The culture (LCID) the project's texts are written in: that of the session that created
        /// the project.
        /// </summary>
        public int DefaultLanguage { get; private set; } = Thread.CurrentThread.CurrentCulture.LCID;

        /// <summary>
        /// Alignment of the header and of the text of the topic pages.
        /// </summary>
        public GPAlign TopicPageHeaderAlign { get; set; }
        public GPAlign TopicPageTextAlign { get; set; }

        /// <summary>
        /// Whether the navigator draws its grid lines also between the items of an expansion.
        /// </summary>
        public bool DrawGridInExpantion { get; set; }

        /// <summary>
        /// Bullet image (and its alt text) of an expanded navigator item.
        /// </summary>
        public string NavItemOpenedSrc { get; set; } = "";
        public string NavItemOpenedAlt { get; set; } = "";

        /// <summary>
        /// Bullet image (and its alt text) of a collapsed navigator item.
        /// </summary>
        public string NavItemClosedSrc { get; set; } = "";
        public string NavItemClosedAlt { get; set; } = "";

        /// <summary>
        /// Bullet image (and its alt text) of a navigator item without children.
        /// </summary>
        public string NavItemLeafSrc { get; set; } = "";
        public string NavItemLeafAlt { get; set; } = "";

        /// <summary>
        /// Horizontal alignment of the topics' headers and vertical alignment of their pictures.
        /// </summary>
        public GPAlign TopicHeaderAlign { get; set; }
        public GPValign TopicPictureAlign { get; set; }

        /// <summary>
        /// Whether the contents of the topic cells are centred.
        /// </summary>
        public bool CenterTopicCellContent { get; set; }

        /// <summary>
        /// Whether a click on a navigator item's text (not only on its bullet) expands it.
        /// </summary>
        public bool ClickOnTextExpand { get; set; }

        /// <summary>
        /// Picture shown on a start page that has no sections.
        /// </summary>
        public string SolutionSplashScreenImg { get; set; } = "";

        private void WriteSettingsXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteAttributeString("defaultLanguage", DefaultLanguage.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("topicPageHeaderAlign", TopicPageHeaderAlign.ToString());
            xmlWriter.WriteAttributeString("topicPageTextAlign", TopicPageTextAlign.ToString());
            xmlWriter.WriteAttributeString("topicHeaderAlign", TopicHeaderAlign.ToString());
            xmlWriter.WriteAttributeString("topicPictureAlign", TopicPictureAlign.ToString());
            xmlWriter.WriteAttributeString("centerTopicCellContent", CenterTopicCellContent.ToString());
            xmlWriter.WriteAttributeString("drawGridInExpantion", DrawGridInExpantion.ToString());
            xmlWriter.WriteAttributeString("clickOnTextExpand", ClickOnTextExpand.ToString());
            xmlWriter.WriteAttributeString("navItemOpenedSrc", NavItemOpenedSrc);
            xmlWriter.WriteAttributeString("navItemOpenedAlt", NavItemOpenedAlt);
            xmlWriter.WriteAttributeString("navItemClosedSrc", NavItemClosedSrc);
            xmlWriter.WriteAttributeString("navItemClosedAlt", NavItemClosedAlt);
            xmlWriter.WriteAttributeString("navItemLeafSrc", NavItemLeafSrc);
            xmlWriter.WriteAttributeString("navItemLeafAlt", NavItemLeafAlt);
            xmlWriter.WriteAttributeString("solutionSplashScreenImg", SolutionSplashScreenImg);
        }

        /// <summary>
        /// Reads the settings of the project element the reader stands on; missing attributes keep
        /// their values.
        /// </summary>
        private void ReadSettingsXml(XmlReader xmlReader)
        {
            int lcid;
            if (Int32.TryParse(xmlReader.GetAttribute("defaultLanguage"), NumberStyles.Integer, CultureInfo.InvariantCulture, out lcid))
                DefaultLanguage = lcid;
            GPAlign align;
            if (Enum.TryParse<GPAlign>(xmlReader.GetAttribute("topicPageHeaderAlign") ?? "", true, out align))
                TopicPageHeaderAlign = align;
            if (Enum.TryParse<GPAlign>(xmlReader.GetAttribute("topicPageTextAlign") ?? "", true, out align))
                TopicPageTextAlign = align;
            if (Enum.TryParse<GPAlign>(xmlReader.GetAttribute("topicHeaderAlign") ?? "", true, out align))
                TopicHeaderAlign = align;
            GPValign valign;
            if (Enum.TryParse<GPValign>(xmlReader.GetAttribute("topicPictureAlign") ?? "", true, out valign))
                TopicPictureAlign = valign;
            bool flag;
            if (Boolean.TryParse(xmlReader.GetAttribute("centerTopicCellContent"), out flag))
                CenterTopicCellContent = flag;
            if (Boolean.TryParse(xmlReader.GetAttribute("drawGridInExpantion"), out flag))
                DrawGridInExpantion = flag;
            if (Boolean.TryParse(xmlReader.GetAttribute("clickOnTextExpand"), out flag))
                ClickOnTextExpand = flag;
            NavItemOpenedSrc = xmlReader.GetAttribute("navItemOpenedSrc") ?? NavItemOpenedSrc;
            NavItemOpenedAlt = xmlReader.GetAttribute("navItemOpenedAlt") ?? NavItemOpenedAlt;
            NavItemClosedSrc = xmlReader.GetAttribute("navItemClosedSrc") ?? NavItemClosedSrc;
            NavItemClosedAlt = xmlReader.GetAttribute("navItemClosedAlt") ?? NavItemClosedAlt;
            NavItemLeafSrc = xmlReader.GetAttribute("navItemLeafSrc") ?? NavItemLeafSrc;
            NavItemLeafAlt = xmlReader.GetAttribute("navItemLeafAlt") ?? NavItemLeafAlt;
            SolutionSplashScreenImg = xmlReader.GetAttribute("solutionSplashScreenImg") ?? SolutionSplashScreenImg;
        }
    }
}
