// Stand-in for FlexCel's THyperLink (not served by NuGet): only the members this product calls.
namespace FlexCel.Core
{
    public class THyperLink
    {
        /// <param name="aLinkType">The kind of link.</param>
        /// <param name="aText">The target, for a URL the address.</param>
        /// <param name="aDescription">The tip shown for the link.</param>
        /// <param name="aTargetFrame">The frame to open the target in.</param>
        /// <param name="aTextMark">A place inside the target (the part after '#').</param>
        public THyperLink(THyperLinkType aLinkType, string aText, string aDescription, string aTargetFrame, string aTextMark)
        {
            LinkType = aLinkType;
            Text = aText;
            Description = aDescription;
            TargetFrame = aTargetFrame;
            TextMark = aTextMark;
        }

        internal THyperLinkType LinkType { get; }
        internal string Text { get; }
        internal string Description { get; }
        internal string TargetFrame { get; }
        internal string TextMark { get; }
    }
}
