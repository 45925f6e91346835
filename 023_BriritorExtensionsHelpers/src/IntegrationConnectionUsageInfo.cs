/*
 * Records one use of a connection by an object. The references start as AlfaReference.Empty and
 * the strings as empty text, so these fields start non-null. IsMaster starts false.
 */
using QuanoLix;
using System;

namespace Briritor.Extensions.Helpers
{
    public class IntegrationConnectionUsageInfo
    {
        public AlfaReference Reference = AlfaReference.Empty;
        public AlfaReference Connection = AlfaReference.Empty;
        public string ConnectionClass = "";
        public AlfaReference Object = AlfaReference.Empty;
        public string ExternalID = "";
        public string Name = "";
        public string Type = "";
        public string UseCase = "";
        public bool IsMaster;
    }
}
