// Stand-in for FlexCel's TProtection (not served by NuGet): only the members this product calls.
using FlexCel.XlsAdapter;

namespace FlexCel.Core
{
    public class TProtection
    {
        private readonly XlsFile workbook;

        internal TProtection(XlsFile aWorkbook)
        {
            workbook = aWorkbook;
        }

        /// <summary>Protects the active sheet with a password and the given options.</summary>
        public void SetSheetProtection(string aPassword, TSheetProtectionOptions anOptions)
        {
            workbook.CurrentSheet.ProtectionPassword = aPassword;
            workbook.CurrentSheet.ProtectionOptions = anOptions;
        }
    }
}
