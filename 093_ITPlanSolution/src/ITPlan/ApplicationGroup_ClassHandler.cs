/*
 * Builds a class handler whose application manager comes from SolutionFactory with the handler's
 * context, created only on first read.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ITPlanSolution;
using System;

namespace ITPlan
{
    [AlfaClass("ClassHandler")]
    public class ApplicationGroup_ClassHandler : ClassHandler_Standard
    {
        Lazy<ApplicationManager> _lazyAppManager;

        private ApplicationManager ApplicationManager => _lazyAppManager.Value;

        public ApplicationGroup_ClassHandler()
        {
            // The factory call waits until the ApplicationManager property is first read, so
            // constructing the handler does no work and needs no ready context.
            _lazyAppManager = new Lazy<ApplicationManager>(() => init());
        }

        private ApplicationManager init()
        {
            return SolutionFactory.CreateApplicationManager(Cntx);
        }
    }
}
