/*
 * Produces buttons for class operations whose owning class is the factory's class and that have no
 * source or target class, styled as single-select import actions. GetADIFDetails turns an ADIF
 * operation into a button description read from its named scheme, plus a set of user arguments
 * parsed from the operation's argument string.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using System.Collections.Specialized;

namespace PrideRen.Model
{
    public class ADIFButtonFactory : ClassOperationButtonFactory
    {
        public ADIFButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference, AlfaReference cntxReference, string currentObject, string stereotype, string className)
            : base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className)
        {
        }

        /// <summary>
        /// Fixed settings regardless of the operation: an action button shown in both locations,
        /// applied to the source, with multi-select off.
        /// </summary>
        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            buttonConfig.Type = AlfaButtonType.Action;
            buttonConfig.IsStandard = false;
            buttonConfig.Picture = "alfa alfa-icon-import";
            buttonConfig.MultiSelect = false;
            buttonConfig.ApplyTo = ClassOperSources.Source.ToString();
            buttonConfig.Location = ButtonLocation.Both;
        }
        protected override bool IsButtonAllowed(ClassOperation classOperation, AlfaClass baseClass, AlfaClass operationClass)
        {
            // Both source and target class must be empty, and the operation's class name must
            // equal _className exactly, since string.Equals compares ordinally.
            if (classOperation.SourceClass.IsEmptyOrNull() && classOperation.TargetClass.IsEmptyOrNull() && _className.Equals(operationClass.Name))
            {
                return true;
            }

            return false;
        }

        private static ADIF_Button CreateAdifButton(AlfaModelSource ms, string adifName)
        {
            ADIF_SchemeManager mgr = new ADIF_SchemeManager(ms);
            ADIF_Scheme adifscheme = mgr.ReadScheme(adifName);
            ADIF_Button adifButton = new ADIF_Button();
            adifButton.Scheme = adifscheme.Name;
            // Import schemes take the file requirement from ImportDataRequired; any other scheme
            // is handled as an export and asks ExportZipRequired.
            if (adifscheme is ADIF_ImportScheme)
            {
                ADIF_ImportScheme scheme = adifscheme as ADIF_ImportScheme;
                adifButton.FileRequired = scheme.ImportDataRequired;
                adifButton.Type = "Import";
            }
            else
            {
                ADIF_ExportScheme scheme = adifscheme as ADIF_ExportScheme;
                adifButton.FileRequired = scheme.ExportZipRequired();
                adifButton.Type = "Export";
            }

            adifButton.Synchron = false;
            return adifButton;
        }

        private static ADIF_Arguments ParseArguments(string args)
        {
            ADIF_Arguments adifargs = new ADIF_Arguments();
            NameValueCollection userargs = new NameValueCollection();
            // Blank or whitespace-only input returns arguments whose UserArgs was never set.
            if (args.Trim() == "")
            {
                return adifargs;
            }
            AlfaStrArray arr = new AlfaStrArray(args, ',');
            for (int i = 0; i < arr.Count; i++)
            {
                AlfaStrArray ar = new AlfaStrArray(arr[i], '=');
                // Entries that do not split into exactly two parts, or whose trimmed name is
                // empty, are skipped; a repeated name keeps its last value. For example,
                // "mode=full, dry = 1" yields mode→full and dry→1.
                if (ar.Count == 2)
                {
                    string name = ar[0].Trim();
                    string val = ar[1].Trim();
                    if (name != "")
                    {
                        userargs[name] = val;
                    }
                }
            }

            adifargs.UserArgs = userargs;
            return adifargs;
        }

        /// <summary>
        /// Returns a pair of nulls for any operation that is not ADIF_Operation, so callers must check
        /// before use.
        /// </summary>
        public static (ADIF_Button adifButton, ADIF_Arguments adifArgs) GetADIFDetails(AlfaModelSource ms, ClassOperation classOperation)
        {
            if (classOperation.Type != ButtonOperation.ADIF_Operation)
                return (null, null);

            // The operation's View holds the scheme name read by CreateAdifButton.
            ADIF_Button adifButton = CreateAdifButton(ms, classOperation.View);
            ADIF_Arguments adifArgs = ParseArguments(classOperation.Arguments);
            return (adifButton, adifArgs);
        }
    }
}
