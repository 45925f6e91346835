using System.Collections.Generic;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.JIRAIntegration.Exceptions
{
    /// <summary>
    /// Custom data types of the configuration that match (by tracker type, array item and custom
    /// type) a data type the integration already defines.
    /// </summary>
    public class DuplicateCustomDataTypeException : IntegrationException
    {
        public List<string> DataTypeNames { get; private set; }

        public DuplicateCustomDataTypeException(List<string> dataTypeNames)
            : base(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.DuplicateCustomDataTypes), string.Join(",", dataTypeNames)))
        {
            DataTypeNames = dataTypeNames;
        }
    }
}
