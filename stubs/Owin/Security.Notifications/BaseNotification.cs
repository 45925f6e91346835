// Stand-in for Microsoft.Owin.Security.Notifications.BaseNotification (not served by NuGet): the
// request, options and outcome of one authentication notification.
using System;

namespace Microsoft.Owin.Security.Notifications
{
    public class BaseNotification<TOptions>
    {
        protected BaseNotification(IOwinContext context, TOptions options)
        {
            OwinContext = context ?? throw new ArgumentNullException(nameof(context));
            Options = options;
        }

        public IOwinContext OwinContext { get; }

        public IOwinResponse Response => OwinContext.Response;

        public TOptions Options { get; }

        /// <summary>True once a handler has written the response itself.</summary>
        public bool HandledResponse { get; private set; }

        public void HandleResponse()
        {
            HandledResponse = true;
        }
    }
}
