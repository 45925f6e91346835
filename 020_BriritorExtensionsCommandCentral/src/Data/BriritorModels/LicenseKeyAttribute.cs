/*
 * One name/value entry with a node id and a parent id, both nullable, so either id can be absent.
 */
namespace Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels
{
    public class LicenseKeyAttribute
    {
        public int? NodeId { get; set; }

        public string NodeName { get; set; }

        public string NodeValue { get; set; }

        public int? ParentNodeId { get; set; }
    }
}
