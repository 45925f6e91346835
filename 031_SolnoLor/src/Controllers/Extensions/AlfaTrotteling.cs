/*
 * Per-client-IP rate limiter that counts requests in the ASP.NET cache. Once a client exceeds
 * AlfaWebApplication.MaxApiRequestsPerSecond within one window, it writes a 403.8 response and
 * returns true. Each counter expires one second after it was created, so the window is fixed from
 * the first request, not sliding. Low cache priority also lets the cache evict a counter early,
 * which restarts the count.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Web;
using System.Web.Caching;
using System.Threading;

namespace SolnoLor.Controllers.Extensions
{
    public static class AlfaTrotteling
    {
        internal class Counter
        {
            /// <summary>
            /// Starts at 1 because the request that creates the counter is itself counted.
            /// </summary>
            public int CurrentRequests = 1;
        }
        public static bool LimitRequestCount()
        {
            int MaxApiRequestsPerSecond = AlfaWebApplication.MaxApiRequestsPerSecond;
            try
            {
                string ipAddress = HttpContext.Current.Request.UserHostAddress;
                if (!string.IsNullOrWhiteSpace(ipAddress))
                {
                    Counter cnt = (Counter)HttpContext.Current.Cache[ipAddress];
                    if (cnt != null)
                    {
                        Interlocked.Increment(ref cnt.CurrentRequests);
                    }
                    else
                    {
                        cnt = new Counter();
                        // Cache.Add does not replace an existing entry and returns it instead. So
                        // if another request stored a counter for this IP in between, that counter
                        // is incremented and the new one is dropped.
                        Counter existing = (Counter)HttpContext.Current.Cache.Add(ipAddress, cnt, null,
                                                      DateTime.Now.AddSeconds(1),
                                                      System.Web.Caching.Cache.NoSlidingExpiration,
                                                      CacheItemPriority.Low,
                                                      null);
                        if (existing != null)
                        {
                            cnt = existing;
                            Interlocked.Increment(ref cnt.CurrentRequests);
                        }
                    }

                    // With a limit of 10, the eleventh request inside the window brings the count
                    // to 11 and is rejected. Every later request in that window is rejected too,
                    // as the count keeps rising.
                    if (cnt.CurrentRequests > MaxApiRequestsPerSecond)
                    {
                        LogHelper.WriteWarning(LogSubjects.Presentation, string.Format("Exceeded number of Api Rest calls per second, current {0} , defined {1}", cnt.CurrentRequests, MaxApiRequestsPerSecond));
                        if (HttpContext.Current.Response.IsClientConnected)
                        {
                            HttpContext.Current.Response.Clear();
                            HttpContext.Current.Response.StatusCode = 403;
                            HttpContext.Current.Response.SubStatusCode = 8;
                            HttpContext.Current.Response.StatusDescription = "403.8 Too many requests per second";
                            HttpContext.Current.Response.Flush();
                        }
                        return true;
                    }
                }
            }
            catch (System.Exception) { }

            // An empty address, a count within the limit, or any exception while counting all let
            // the request through.
            return false;
        }
    }
}
