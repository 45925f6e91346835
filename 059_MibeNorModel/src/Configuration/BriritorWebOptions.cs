#region Using directives

using MibeNor.Factories;

#endregion Using directives

namespace MibeNor.Model.Configuration
{
    /// <summary>
    /// Web host options, read from the BriritorWebConfig section.
    /// </summary>
    public class BriritorWebOptions
    {
        /// <summary>
        /// Gets the default name for the configuration section. This option is used in checking whether configuration is applicable for this object initialization
        /// </summary>
        public const string DefaultConfigurationSectionName = "BriritorWebConfig";

        /// <summary>
        /// Gets ot sets the Fully Qualified type name of the Presentation Session manager builder. This type must implement the <see cref="IPresentationSessionManagerBuilder">IPresentationSessionManagerBuilder</see> interface.
        /// </summary>
        public string presentationSessionManagerBuilder { get; set; }

        /// <summary>
        /// Gets ot sets start view overriding the definition in the Briritor Studio or PSM master settings
        /// </summary>
        public string start_view { get; set; }
        /// <summary>
        /// Gets ot sets a value whether the Content Security Policy response header should be omitted
        /// </summary>
        public bool? disableContentSecurityPolicyHeader { get; set; }

        /// <summary>
        /// Gets or sets a value whether NLog logging framework should be used
        /// - default value is null meaning taking this value from the Runtime (Server side settings)
        /// </summary>
        public bool? useNLog { get; set; }

        /// <summary>
        /// Content Security Policy (CSP) response Header Value
        /// </summary>
        public string ContentSecurityPolicyValue { get; set; }

        /// <summary>
        /// Gets or sets a URL base for CDN scripts
        /// </summary>
        public string cdnDomainUrl { get; set; }

        /// <summary>
        /// Gets or sets a value whether Briritor PSM Service Web API should be used
        /// </summary>
        public bool usePSMService { get; set; }

        /// <summary>
        /// Returns a new instance on every get, so callers can change it without affecting others.
        /// Only the builder and start_view are set.
        /// </summary>
        public static BriritorWebOptions DefaultOptions
        {
            get
            {
                return new BriritorWebOptions
                {
                    presentationSessionManagerBuilder = "QualeRex.Integrated.IntegratedPresentationSessionManagerBuilder, QualeRex",
                    start_view = "AlfaView"
                };
            }
        }
    }
}
