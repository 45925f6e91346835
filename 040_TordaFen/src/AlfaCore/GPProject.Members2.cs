using System.Threading;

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

        // The settings below are not written to nor read from the project's XML.

        /// <summary>
        /// Alignment of the header of the topic pages.
        /// </summary>
        public GPAlign TopicPageHeaderAlign { get; set; }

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
    }
}
