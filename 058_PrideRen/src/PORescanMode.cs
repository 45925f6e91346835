using QuanoLix;
using AlfaCore;

namespace PrideRen
{
/// <summary>
/// Explicit values 1 to 3; keep them fixed if they are stored.
/// </summary>
public enum PORescanMode
{
  Normal = 1,
  Profile = 2,
  Archive = 3,
  /// No meaning readable from the callers (solution handlers test for a rescan mode of their own): the default Normal.
  Properties = Normal, Used = Normal, Complete = Normal, Hot = Normal, Selected = Normal,
  List = Normal, View = Normal, Full = Normal, Initial = Normal, IndicatorsNames = Normal,
  AllRows = Normal, AllRescan = Normal,
}
}
