/*
 * Defines an ASP.NET health-monitoring error event that passes its arguments straight to
 * WebErrorEvent and also serves as a custom rule evaluator that approves every firing.
 */
using System;
using System.Web;
using System.Web.Management;

namespace TelriFen
{
    public class AlfaWebError : System.Web.Management.WebErrorEvent , System.Web.Management.IWebEventCustomEvaluator
    {
        public AlfaWebError(String msg, Object eventSource, int eventCode, System.Exception ex): base(msg, eventSource, eventCode, ex)
        { }

        public bool CanFire(WebBaseEvent e, RuleFiringRecord rule)
        {
            return true;
        }

        /// <summary>
        /// Raises the event it is given, not necessarily this instance, through the static
        /// WebBaseEvent.Raise.
        /// </summary>
        public void CustomRaise(WebBaseEvent evnt)
        {
            System.Web.Management.WebBaseEvent.Raise(evnt);
        }
    }
}
