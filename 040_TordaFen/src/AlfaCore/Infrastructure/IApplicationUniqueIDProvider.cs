/*
 * Contract that exposes the application's unique ID as a string.
 */
namespace AlfaCore.Infrastructure
{
    public interface IApplicationUniqueIDProvider
    {
        string ApplicationUniqueID { get; }

    }
}
