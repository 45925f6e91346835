/*
 * Token-request form with public fields; grant type, username and password are required, while
 * access and account type are optional.
 */
using System.ComponentModel.DataAnnotations;
namespace TalriVio.Code.Authentication;

public class LoginUser
{
    [Required] public string grant_type ;
    [Required] public string username ;
    [Required] public string password ;
    public string access_type ;
    public string account_type;
}
