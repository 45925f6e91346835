/*
 * Builds user session states from login info, either synchronously or asynchronously, and starts a
 * password reset that returns success plus an error message.
 */
using AlfaCore;
using System.Threading.Tasks;


namespace PrideRen.Infrastructure
{
    public interface IUserSessionStateFactory
    {
        IUserSessionState Create(AlfaLoginInfo loginInfo);

        Task<IUserSessionState> CreateAsync(AlfaLoginInfo loginInfo);

        Task<(bool bSucceed, string errorMessage)> CreateResetPasswordAsync(string sUserName);
    }
}
