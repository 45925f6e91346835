/*
 * Names the three sections a parameter can be read from, Response, Header and Request, each with a
 * caption translated once at class initialization.
 */
using AlfaCore;
using QuanoLix;
using static Briritor.Extensions.Helpers.ExtensionsTr;

namespace Briritor.Extensions.APIIntegration
{
    public class ParamReadSection
    {
        public static readonly string ResponseCAP = "Response".Translate();
        public static readonly string HeaderCAP = "Header".Translate();
        public static readonly string RequestCAP = "Request".Translate();

        public const string Response = "Response";
        public const string Header = "Header";
        public const string Request = "Request";

        /// <summary>
        /// Builds a new one-column data set, column Name, with one row per section in the order
        /// Response, Header, Request; the rows hold the untranslated keys, not the captions.
        /// </summary>
        public static AlfaDataSet GetDataSet()
        {
            AlfaDataSet ds = new AlfaDataSet();

            // Add columns the data set
            ds.AddColumn("Name", AlfaValueType.String);

            // Add Rows the data set
            AlfaDataSetRow row = ds.AddEmptyRow();
            row[0].Set(Response);

            row = ds.AddEmptyRow();
            row[0].Set(Header);

            row = ds.AddEmptyRow();
            row[0].Set(Request);

            return ds;
        }
    }
}
