/*
 * Lists facet kinds: free text, a range, single selection, or multiple selection.
 */
namespace PrideRen.Facets
{
  public enum FacetType
  {
    Text,
    Range,
    SingleSelect,
    Multiselect
  }
}
