namespace PrideRen.Infrastructure
{
    /// <summary>
    /// Аксессор <see cref="TorlafenPresentationApp"/>
    /// </summary>
    internal class DefaultUserPresentationApplicationAccessor : IUserPresentationApplicationAccessor
    {
        /// <inheritdoc />
        public AlfaPresentationApp PresentationApp { get; set; }
    }
}
