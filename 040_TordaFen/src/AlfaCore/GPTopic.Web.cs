namespace AlfaCore
{
    public partial class GPTopic
    {
        /// <summary>
        /// The web page's tab index after the 101 positions the renderer keeps for the topic's
        /// included object: the included view's controls take the indexes from TabIndex - 100 on.
        /// Set while the page is rendered; not saved.
        /// </summary>
        public int TabIndex { get; set; }
    }
}
