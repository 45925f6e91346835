/*
 * Exposes a settable AlfaPresentationApp for code working with presentations.
 */
namespace PrideRen.Infrastructure
{
    public interface IUserPresentationApplicationAccessor
    {
        AlfaPresentationApp PresentationApp { get; set; }
    }
}
