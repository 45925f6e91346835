/*
 * Rescan modes with explicit values: Normal 1, Profile 2, Archive 3; zero matches no member.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
public enum PORescanMode
{
  Normal = 1,
  Profile = 2,
  Archive = 3
}
}
