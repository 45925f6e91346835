namespace SolnoLor.Code.JWT
{
  using AlfaCore;
  using AlfaCore.Rest;

  /// <summary>
  /// The caller a bearer token names (ApiBearearHelper.ReadTokenUser): the user name, the REST
  /// end point the token was issued for and the kind of account (Briritor user or system user).
  /// </summary>
  public class JwtUser
  {
    public string Username { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public RestEndPoints AccessType { get; set; }
    public AlfaUserAccounts AccountType { get; set; }
  }
}
