namespace QuanoLix
{
    public partial class AlfaViewScheme
    {
        /// <summary>
        /// True when the view scheme is private (its Accessibility is Private): such schemes are
        /// offered and edited only by a developer.
        /// </summary>
        public bool IsPrivate
        {
            get { return accessibility == AlfaAccessibility.Private; }
        }
    }
}
