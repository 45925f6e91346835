/*
 * Base contract giving every session state a string session ID.
 */
namespace PrideRen.Infrastructure
{
    public interface ISessionStateBase
    {
        string SessionID { get; }
    }
}
