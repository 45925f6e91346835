/*
 * Carries a user name and secret, both nullable, for a login request.
 */
namespace MibeNor.Model.Request;

public class LoginRequestModel
{
    public string? UserName { get; set; }

    public string? UserSecret { get; set; }
}
