/*
 * Sets the shared presentation keep-alive timeout from the presentation session timeout.
 */
using System;
using MibeNor.Model.Common;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Options;

namespace PrideRen.Infrastructure
{
    internal class SharedPresentationServiceOptionsPostConfigurator : IPostConfigureOptions<SharedPresentationServiceOptions>
    {
        private readonly IOptions<BriritorPresentationSessionServiceOptions> _psOptions;

        public SharedPresentationServiceOptionsPostConfigurator(IOptions<BriritorPresentationSessionServiceOptions> psOptions)
        {
            _psOptions = psOptions;
        }
        public void PostConfigure(string name, SharedPresentationServiceOptions options)
        {
            // One second shorter than the session timeout, in milliseconds: a 20-minute timeout
            // gives 1,199,000. A timeout under one second gives a negative value.
            int value1 = (int)(_psOptions.Value.sessionTimeout.Value - TimeSpan.FromSeconds(1)).TotalMilliseconds;
            options.KeepAliveTimeout = value1;
        }
    }
}
