/*
 * SVG path commands: L is line-to and M is move-to, as in SVG path syntax.
 */
namespace PrideRen
{
  public enum SvgPathOperation
  {
    L,
    M
  }
}
