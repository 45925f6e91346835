using System;

namespace PrideRen
{
    /// <summary>
    /// Names shared by the content area customization: the table that stores the customizations of
    /// the users (one row per owner and customized object, holding the serialized definition and its
    /// layout), which definition to read, and the form of the names of pages the users add.
    /// </summary>
    public static class CA_CustomizationManagerDef
    {
        /// <summary>
        /// Table (and meta-model class) of the content area customizations.
        /// </summary>
        public const string CA_CSTMZ_TABLE_NAME = "ALFA_CONTENTAREA_USAGE";

        /// <summary>
        /// Column holding the reference of the user the customization belongs to.
        /// </summary>
        public const string OWNER_COL = "OWNER";

        /// <summary>
        /// Column holding the reference of the customized object view or workspace definition.
        /// </summary>
        public const string OBJECT_COL = "OBJECT";

        /// <summary>
        /// Column holding the serialized customized definition.
        /// </summary>
        public const string CONTENT_COL = "CONTENT";

        /// <summary>
        /// Column holding the serialized layout of the customized definition.
        /// </summary>
        public const string LAYOUT_COL = "LAYOUT";

        /// <summary>
        /// Prefix of the names of the pages a user adds to a content area.
        /// </summary>
        private const string CustomPagePrefix = "UserPage_";

        /// <summary>
        /// Which definition is read: the registered one (Original) or the one a user stored (User).
        /// </summary>
        public enum DefinitionSource
        {
            Original,
            User
        }

        /// <summary>
        /// The prefix every name made by GetNewCustomPageName starts with.
        /// </summary>
        public static string GetPagePrefix()
        {
            return CustomPagePrefix;
        }

        /// <summary>
        /// A new, unique name for a page a user adds: the page prefix followed by a new GUID.
        /// </summary>
        public static string GetNewCustomPageName()
        {
            return CustomPagePrefix + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// True when aName has the form of a user page name (see GetNewCustomPageName) and is not the
        /// name of the content area definition caName itself.
        /// </summary>
        public static bool IsCustomPageName(string aName, string caName)
        {
            return !string.IsNullOrEmpty(aName)
                && aName.Length > CustomPagePrefix.Length
                && aName.StartsWith(CustomPagePrefix, StringComparison.Ordinal)
                && !string.Equals(aName, caName, StringComparison.Ordinal);
        }
    }
}
