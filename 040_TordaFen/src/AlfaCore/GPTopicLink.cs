namespace AlfaCore
{
    /// <summary>
    /// Base class of the links that a topic, a menu item or a navigator item can lead to
    /// (application links and external links).
    /// </summary>
    public abstract class GPTopicLink : GPLink
    {
        public GPTopicLink(GPProject aProject) : base(aProject)
        {
        }
    }
}
