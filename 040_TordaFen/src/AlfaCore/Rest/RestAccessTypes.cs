/*
 * Kinds of REST access, and the parameter names used in a REST token request.
 */
namespace AlfaCore.Rest
{
    public enum RestAccessTypes
    {
        Custom,
        Internal,
        Licensing
    }

  public static class RestCommon
  {    
      /// <summary>
      /// grant_type, username and password are the standard OAuth 2.0 token request fields; the
      /// last two are extra.
      /// </summary>
      public const string GRANT_TYPE = "grant_type"; 
      public const string USERNAME = "username";
      public const string PASSWORD = "password";
      public const string ACCESS_TYPE = "access_type";
      public const string ACCOUNT_TYPE = "account_type";
  }
}
