/*
 * Selects whether reference filtering applies to stereotypes, reports or everything.
 */
namespace Briritor.Extensions.Core.DCT
{
    public enum DCTReferenceFilterType
    {
        Stereotype,
        Report,
        All
    } 
}
