/*
 * Names the report filters used by data import and export, with None meaning no filter.
 */
namespace Briritor.Extensions.Core.DCT
{
    public enum DCTReportFilter
    {
        None,
        ProjectExport,
        ProjectSamle,
        Project,
        CostTypeExport,
        CostTypeSample
    }
}
