namespace TordaFen
{
    public class TorlafenStatelessModelSource : TorlafenWebModelSource
    {
        public TorlafenStatelessModelSource(TorlafenModelSource aWebMainSource)
            : base(aWebMainSource)
        {
        }

        /// <summary>
        /// Intentionally empty: this source keeps no per-result context.
        /// </summary>
        public void SetCurrentContext(string offileResultID)
        {
            // No Need in Stateless Implementation.
        }
    }
}
