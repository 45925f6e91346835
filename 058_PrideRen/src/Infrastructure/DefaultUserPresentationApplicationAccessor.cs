namespace PrideRen.Infrastructure
{
    /// <summary>
    /// Аксессор <see cref="TorlafenPresentationApp"/>
    /// </summary>
    internal class DefaultUserPresentationApplicationAccessor : IUserPresentationApplicationAccessor
    {
        /// <inheritdoc />
        public TorlafenPresentationApp PresentationApp { get; set; }
    }
}
