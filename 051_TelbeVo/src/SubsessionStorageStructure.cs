namespace TelbeVo {
    /// <summary>
    /// stores string constants used for client-side subsession storage
    /// </summary>
    public static class SubsessionStorageStructure {
        /// <summary>
        /// name of item in local web storage where subsession id is stored
        /// </summary>
        public const string ClientSessionStorageItemName = "subsessionid";

        /// <summary>
        /// in order to be able to add all attributes in rest requests to server we have to
        /// add them to all hrefs and script calls in form of name=%name% and then call replace...
        /// 
        /// adding subsession id and profileid in such form simplifies the localization of the subsessionid
        /// </summary>
        public const string AjaxSubsessionAttributeName = "sp_tag";
    }
}
