/*
 * Declares a parameterless factory that yields an AutoSuggestSearchList instance.
 */
namespace PrideRen.AutoSuggestLists
{
  public interface IAutoSuggestSearchListFactory
  {
    AutoSuggestSearchList Create();
  }
}
