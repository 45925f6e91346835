namespace QuanoLix
{
    public partial class AlfaButton
    {
        /// <summary>
        /// The ApplyTo value of a system action, a button the application itself creates
        /// (not one defined in the meta-model).
        /// </summary>
        public const string SystemActionName = "System";

        /// <summary>
        /// The ApplyTo value of a button that acts on the whole system rather than on an object.
        /// </summary>
        public static string ButtonApplyToSystem = "System";

        /// <summary>
        /// ApplyTo values a button can take.
        /// </summary>
        public static class ApplyMode
        {
            /// <summary>The button acts on the base object of its view.</summary>
            public const string BaseInstance = "BaseInstance";
        }
    }
}
