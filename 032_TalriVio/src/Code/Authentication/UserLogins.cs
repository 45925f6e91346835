/*
 * Token-request model that accepts either username and password or client_id and client_secret
 * form fields.
 */
namespace TalriVio.Code.Authentication;

using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;

public class UserLogins
{
    public string Access_Type { get; set; }
    public string Account_Type { get; set; }
    public string Grant_Type { get; set; }

    [FromForm(Name = "client_id")] public string ClientId { get; set; }

    [FromForm(Name = "username")] public string UserNameField { get; set; }

    /// <summary>
    /// Required applies to these computed values: username wins when both are posted and client_id
    /// is used only without it; Password falls back to client_secret the same way.
    /// </summary>
    [Required] public string Username => UserNameField ?? ClientId;

    [FromForm(Name = "client_secret")] public string ClientSecret { get; set; }

    [FromForm(Name = "password")] public string PasswordField { get; set; }

    [Required] public string Password => PasswordField ?? ClientSecret;
}
