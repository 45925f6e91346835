/*
 * Builds the configuration and the run details for buttons that launch ADIF import or export
 * schemes. SetButtonConfig fills in the fixed look and placement of the button. GetADIFDetails is
 * static and is called separately from the factory pipeline. It reads the scheme named by the
 * class operation, decides whether the button imports or exports, and parses the operation's
 * argument string into key/value pairs. It returns a null pair for any other kind of operation.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using ObdaLix;
using MibeNor;
using Microsoft.Extensions.FileProviders;
using System;
using System.Collections.Specialized;
using System.Web;

namespace PrideRen
{
    public class ADIFButtonFactory : ClassOperationButtonFactory
    {public ADIFButtonFactory(IUserSessionModelSourceAccessor ma) : base(ma)
        {
        }

        protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
        {
            // ApplyTo is always forced to System, even when a value is already set;
            // AEMFButtonFactory keeps an existing non-blank value instead.
            buttonConfig.Type = AlfaButtonType.Action;
            buttonConfig.IsStandard = false;
            buttonConfig.Picture = "torlafen torlafen-icon-import";
            buttonConfig.MultiSelect = false;
            buttonConfig.ApplyTo = ClassOperSources.System.ToString();
            // An explicit location is kept; only NoPreference is replaced, with EndForm.
            buttonConfig.Location = buttonConfig.Location == ButtonLocation.NoPreference ? ButtonLocation.EndForm : buttonConfig.Location;
        }
        /// <summary>
        /// The scheme type decides the button kind: an import scheme gives "Import", and anything
        /// else is treated as an export scheme.
        /// </summary>
        private static ADIF_Button CreateAdifButton(AlfaModelSource ms, string adifName)
        {
            ADIF_Scheme adifScheme = new ADIF_SchemeManager(ms).ReadScheme(adifName);
            ADIF_Button adifButton = new ADIF_Button();

            adifButton.Scheme = adifScheme.Name;
            if (adifScheme is ADIF_ImportScheme)
            {
                var importScheme = (adifScheme as ADIF_ImportScheme);
                adifButton.FileRequired = importScheme.ImportDataRequired;
                adifButton.Type = "Import";
            }
            else
            {
                var exportScheme = (adifScheme as ADIF_ExportScheme);

                
                adifButton.FileRequired = exportScheme.ExportZipRequired();
                adifButton.Type = "Export";
            }
            adifButton.Synchron = false;

            return adifButton;
        }
        /// <summary>
        /// Splits on commas, then splits each piece on '='. For example, "mode=full, limit = 10"
        /// yields mode→"full" and limit→"10". Pieces without exactly two parts, such as "a=b=c" or
        /// "flag", are dropped, as are blank keys. A repeated key keeps its last value.
        /// </summary>
        private static ADIF_Arguments ParseArguments(string args)
        {
            var adifArgs = new ADIF_Arguments();
            NameValueCollection argsCollection = new NameValueCollection();
            // When the input is blank, UserArgs is left as the constructor set it and is not given
            // an empty collection.
            if (args.Trim() == "")
            {
                return adifArgs;
            }
            AlfaStrArray pairs = new AlfaStrArray(args, ',');
            for (int i = 0; i < pairs.Count; i++)
            {
                AlfaStrArray parts = new AlfaStrArray(pairs[i], '=');
                if (parts.Count == 2)
                {
                    string key = parts[0].Trim();
                    string value = parts[1].Trim();
                    if (key != "")
                    {
                        argsCollection[key] = value;
                    }
                }
            }
            adifArgs.UserArgs = argsCollection;
            return adifArgs;
        }
        /// <summary>
        /// classOperation.View carries the scheme name and classOperation.Arguments carries the
        /// argument string.
        /// </summary>
        public static (ADIF_Button, ADIF_Arguments) GetADIFDetails(AlfaModelSource ms, ClassOperation classOperation)
        {
            if (classOperation.Type != ButtonOperation.ADIF_Operation)
            {
                return (null, null);
            }

            ADIF_Button adifButton = CreateAdifButton(ms, classOperation.View);
            ADIF_Arguments adifArgs = ParseArguments(classOperation.Arguments);
            return (adifButton, adifArgs);
        }
        public override ButtonOperation OperationType => ButtonOperation.ADIF_Operation;

    }
}
