/*
 * Translated validation messages for an invalid resource name and operation id, built once at
 * class initialization.
 */
using static Briritor.Extensions.Helpers.ExtensionsTr;

namespace Briritor.Extensions.APIIntegration
{
    public class OASErrorMsg
    {
        public static readonly string InvalidResourceName = "Define valid resource name.".Translate();
        public static readonly string InvalidOperationId = "Define valid operation id.".Translate();
    }
}
