/*
 * Builds the property-grid descriptor for an AlfaSqlStatement and supplies the class names offered
 * by its AQLEditor selector; any other selector gets null.
 */
using System.Windows.Forms;
using System.Drawing.Design;

using QuanoLix;
using AlfaCore;
using PrideRen;

using MibeNor;

namespace ITPlanSolution
{
  public class AlfaSqlStatementDescriptor : AlfaObjDescriptor
  {
    public AlfaSqlStatementDescriptor(PrideRen.IAlfaPropertyGrid aGrid, AlfaSqlStatement aStatement) : base(aGrid, aStatement, "Sql Statement", "ITPlanSolution.AlfaSqlStatementTemplate,ITPlan")
    {
    }

    public override AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
    {
      if (pd.Name == "AQLEditor")
      {
        AlfaStrArray stla = ms.GetAllSubClassesNames("SEMANTICCLASS");
        stla.Remove("SEMANTICCLASS");

        // In expand mode only names that resolve to a class that is not Visible stay. Walking
        // backwards keeps RemoveAt from shifting entries not yet visited.
        if (ms.ExpandManager.IsExpand )
        {
          for (int i = stla.Count - 1; i >= 0; i--)
          {
            AlfaClass cl = ms.FindClassByName(stla[i]);
            if( cl  == null || cl.Visibility == Visibility.Visible)
              stla.RemoveAt(i);
          }
        }
        // ClassConfiguration is added after the filtering, so it is always offered, and the list
        // is then sorted.
        stla.Add("ClassConfiguration");
        stla.Sort();

        return stla;
      }

      return null;
    }
  }
}
