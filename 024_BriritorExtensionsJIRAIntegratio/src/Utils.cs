using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.JIRAIntegration
{
    /// <summary>
    /// Checks of the extension's configuration shared by its handlers and managers.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Validates the XML object JIRAIntegrationConfig against its XSD, as the import handler
        /// does: the errors (message, line, position) are listed in one AlfaDataGetterException;
        /// XML that cannot be read throws it with the reader's message.
        /// </summary>
        public static void ValidateConfigAgainstXsd(AlfaXmlObject config)
        {
            try
            {
                List<string> errors = new List<string>();
                XmlHelper.ValidateXmlAgainstXsd(config.XmlDef, config.XmlXsd, (of, a) =>
                {
                    if (a.Severity == XmlSeverityType.Error)
                        errors.Add(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.XmlValidationErrorDetails), a.Message, a.Exception.LineNumber, a.Exception.LinePosition));
                });

                if (errors.Count > 0)
                {
                    StringBuilder message = new StringBuilder();
                    message.AppendLine(ExtensionsTr.Tr(Constants.Messages.Error.XmlValidationErrorIntro));
                    foreach (string err in errors)
                        message.AppendLine(err);
                    throw new AlfaDataGetterException(message.ToString());
                }
            }
            catch (XmlException ex)
            {
                throw new AlfaDataGetterException(ex.GetCombinedMessageFromExceptions());
            }
        }
    }
}
