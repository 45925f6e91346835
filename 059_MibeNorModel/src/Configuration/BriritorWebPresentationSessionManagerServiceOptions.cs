#region Using directives

using System;

#endregion Using directives

namespace MibeNor.Model.Configuration
{
    /// <summary>
    /// Options for reaching a remote presentation session manager service.
    /// </summary>
    public class BriritorWebPresentationSessionManagerServiceOptions
    {
        /// <summary>
        /// Gets the default name for the configuration section. This option is used in checking whether configuration is applicable for this object initialization
        /// </summary>
        public const string DefaultConfigurationSectionName = "BriritorWebPresentationSessionManagerServiceOptions";

        /// <summary>
        /// Default value for HTTP request timeout
        /// </summary>
        public readonly static TimeSpan DefaultRequestTimeout = TimeSpan.FromMinutes(20);

        /// <summary>
        /// Gets ot sets URL of PresentationSession management service, which is seen by the Briritor PSM protocol. This could be an IIS hosted HTTPS scheme URL.
        /// </summary>
        public string psmServiceUrl { get; set; }

        /// <summary>
        /// Assembly-qualified type name of the presentation session manager builder.
        /// </summary>
        public string presentationSessionManagerBuilder { get; set; }
        /// <summary>
        /// Gets or sets timeout of HTTP requests
        /// </summary>
        public TimeSpan? psmRequestTimeout { get; set; }

        /// <summary>
        /// Returns a new instance on every get. Only the builder type name is set.
        /// </summary>
        public static BriritorWebPresentationSessionManagerServiceOptions DefaultOptions
        {
            get
            {
                return new BriritorWebPresentationSessionManagerServiceOptions
                {
                    presentationSessionManagerBuilder = "QualeRex.Integrated.IntegratedPresentationSessionManagerBuilder, QualeRex"
                };
            }
        }

        }
}
