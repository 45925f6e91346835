/*
 * Stores and reads the current AlfaUser and AlfaDbRestrictedUser in HttpContext.Items, so the
 * values last only for the current request. A getter returns null when its key was never set, and
 * its direct cast throws InvalidCastException if a value of another type is stored under that key.
 */
using System.Web;
using AlfaCore;

namespace SolnoLor.Common
{

  public static partial class HttpContextExtensions
  {
    public static AlfaUser GetUser(this System.Web.HttpContext context)
    {
      return (AlfaUser) context.Items["AlfaUser"];
    }

    public static void SetUser(this System.Web.HttpContext context, AlfaUser alfaUser)
    {
      context.Items["AlfaUser"] = alfaUser;
    }

    public static AlfaDbRestrictedUser GetDbRestrictedUser(this System.Web.HttpContext context)
    {
      return (AlfaDbRestrictedUser) context.Items["AlfaDbRestrictedUser"];
    }

    public static void SetDbRestrictedUserr(this System.Web.HttpContext context, AlfaDbRestrictedUser alfaUser)
    {
      context.Items["AlfaDbRestrictedUser"] = alfaUser;
    }
  }
}
