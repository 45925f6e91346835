/*
 * Lists the comparison operators available for ad hoc report query conditions.
 */
namespace Briritor.Extensions.Core.ChatBot.FacetSearch.AdHocReport
{
    public enum QueryCondOperator
    {
        Equals,
        NotEquals,
        Like
    }
}
