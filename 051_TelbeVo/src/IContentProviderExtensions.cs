namespace TelbeVo
{
    /// <summary>
    /// Shorter forms of the IContentProvider calls (net48 cannot run default interface members).
    /// </summary>
    public static class IContentProviderExtensions
    {
        /// <summary>
        /// Adds the control's content with no script, as AddContentObject(aSourceId, aControl, "").
        /// </summary>
        public static ContentObject AddContentObject(this IContentProvider thisObj, string aSourceId, GenericControl aControl)
        {
            return thisObj.AddContentObject(aSourceId, aControl, "");
        }
    }
}
