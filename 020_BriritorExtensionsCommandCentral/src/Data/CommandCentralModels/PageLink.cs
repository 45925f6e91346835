/*
 * One paging link, whose Href and Relation the runtime component unmarshaller fills from @href and
 * @rel.
 */
namespace Briritor.Extensions.CommandCentralDataImport.Data.CommandCentralModels
{
    public class PageLink
    {
        public string Href { get; set; }

        public string Relation { get; set; }
    }
}
