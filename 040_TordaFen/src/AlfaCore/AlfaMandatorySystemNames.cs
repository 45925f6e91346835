namespace AlfaCore
{
    /// <summary>
    /// Names of the meta-model that every repository has: system properties and system classes.
    /// </summary>
    public static class AlfaMandatorySystemNames
    {
        /// <summary>
        /// System property names.
        /// </summary>
        public static class PropName
        {
            /// <summary>
            /// The reference of the object, stored as text.
            /// </summary>
            public const string REFSTR = "REFSTR";
        }

        /// <summary>
        /// System class names.
        /// </summary>
        public static class ClassName
        {
            /// <summary>
            /// The class of user projects.
            /// </summary>
            public const string UserProject = "USERPROJECT";
        }
    }
}
