using static Briritor.Extensions.Helpers.ExtensionsTr;

namespace Briritor.Extensions.APIIntegration
{
    /// <summary>
    /// Translated messages shown when a resource name or operation id is not defined.
    /// </summary>
    public class OASErrorMsg
    {
        public static readonly string InvalidResourceName = Translate("Define valid resource name.");
        public static readonly string InvalidOperationId = Translate("Define valid operation id.");
    }
}
