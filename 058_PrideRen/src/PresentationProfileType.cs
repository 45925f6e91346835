/*
 * Profile types with explicit values 1 and 2; the default zero matches no member.
 */
using QuanoLix;

namespace PrideRen
{
public enum PresentationProfileType
{
  Profile = 1,
  Preview = 2
}
}
