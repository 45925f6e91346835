namespace QuanoLix
{
    public partial class AlfaButton
    {
        /// <summary>
        /// The ApplyTo value of a system action, a button the application itself creates
        /// (not one defined in the meta-model).
        /// </summary>
        public const string SystemActionName = "System";
    }
}
