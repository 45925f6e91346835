/*
 * Limits REST calls per client IP to the configured maximum per second, using a counter object
 * kept in the ASP.NET cache under the IP address. LimitRequestCount returns true when the caller
 * should stop processing. In that case it has also written a 403.8 response if the client is still
 * connected.
 */
using System;
using System.Web.Caching;
using QuanoLix;
using AlfaCore;
using AlfaWebApplication = SolnoLor.AlfaWebApplication;

namespace SolnoLor.Controllers.Extensions
{
  public static class AlfaTrotteling
  {
    internal class Counter
    {
      /// <summary>
      /// Starts at 1 because the object is created for the request that opens the window.
      /// </summary>
      public int CurrentRequests = 1;
    }

    public static bool LimitRequestCount()
    {
      int maxApiCallsPerSecond = AlfaWebApplication.MaxApiRequestsPerSecond;
      try
      {
        string ipAddress = System.Web.HttpContext.Current.Request.UserHostAddress;
        if (!string.IsNullOrWhiteSpace(ipAddress))
        {
          Counter counter;
          if (System.Web.HttpContext.Current.Cache[ipAddress] != null)
          {
            counter = (Counter)System.Web.HttpContext.Current.Cache[ipAddress];
            // The cached object is changed in place, so the window still ends one second after the
            // first request rather than restarting.
            counter.CurrentRequests++;
          }
          else
          {
            counter = new Counter();
            // add new cache item and set it to expire after 1 second
            System.Web.HttpContext.Current.Cache.Add(ipAddress, counter, null, DateTime.Now.AddSeconds(1), Cache.NoSlidingExpiration, CacheItemPriority.Low, null);
          }

          // check request counter for current user for the time window
          if (counter.CurrentRequests > maxApiCallsPerSecond)
          {
            QuanoLix.LogHelper.WriteWarning(LogSubjects.REST, String.Format("Exceeded number of Api Rest calls per second, current {0} , defined {1}", counter.CurrentRequests, maxApiCallsPerSecond));
            if (System.Web.HttpContext.Current.Response.IsClientConnected)
            {
              System.Web.HttpContext.Current.Response.Clear();
              System.Web.HttpContext.Current.Response.StatusCode = 403;
              System.Web.HttpContext.Current.Response.SubStatusCode = 8;
              System.Web.HttpContext.Current.Response.StatusDescription = "403.8 Too many requests per second";
              System.Web.HttpContext.Current.Response.Flush();
            }
            return true;
          }
        }
      }
      catch (Exception)
      {
      }
      // Reached when the limit is not exceeded, when there is no client address, and after any
      // exception, such as a missing current HTTP context; all of these let the request through.
      return false;
    }
  }
}
