using QuanoLix;
using AlfaCore;

namespace AlfaDesign
{
  /// <summary>
  /// The aliases of an alias file in their order, which the user rearranges with Up and Down.
  /// Aliases is the new order, the same aliases as the list given (which stays as it was).
  /// </summary>
  public class AlfaOrderObjectsDlg : AlfaReorderObjectsDlg
  {
    public AlfaOrderObjectsDlg(AlfaMSAliasArray anAliases)
      : base(anAliases, Tr.Translate("Sort"), anAlias => ((AlfaMSAlias)anAlias).Name)
    {
    }

    /// <summary>The aliases in the order the user left them.</summary>
    public AlfaMSAliasArray Aliases
    {
      get
      {
        AlfaMSAliasArray aliases = new AlfaMSAliasArray(Reordered.Count);
        foreach (AlfaMSAlias alias in Reordered)
          aliases.Add(alias);
        return aliases;
      }
    }
  }
}
