/*
 * Maps a class name to the manager that handles its instances, recording the class name and the
 * matching SolutionManagerType. Each supported name fills exactly one manager field. Project,
 * Demand, ITPolicy and Feature managers are initialized right away, and the others are only
 * constructed. An unknown name returns null instead of an info object.
 */
using ITPlanSolution;

namespace Briritor.Extensions.Core.DCT
{
  public class SolutionManagerInfo
  {
    /// <summary>
    /// Tells callers which of the manager fields below is set; the others stay null.
    /// </summary>
    public SolutionManagerType SolutionManagerType;
    public string ClassName;
    public ProjectManager ProjectManager;
    public ValueManager ValueManager;
    public FeatureManager FeatureManager;
    /// <summary>
    /// Holds the Domain, Demand, ITPolicy, ServiceProduct, ICTObject and OrgaUnit managers through
    /// their shared base type.
    /// </summary>
    public SolutionStereotypeManager SolutionStereotypeManager;

    public static SolutionManagerInfo GetSolutionManagerInfo(
      AlfaCore.IAlfaContext Cntx,
      string className)
    {
      SolutionManagerInfo solutionManagerInfo = new SolutionManagerInfo();
      solutionManagerInfo.ClassName = className;
      // Matching is exact and case-sensitive, so "project" falls through to the default case and
      // returns null.
      switch (className)
      {
        case "Project":
          solutionManagerInfo.SolutionManagerType = SolutionManagerType.ProjectManager;
          solutionManagerInfo.ProjectManager = new ProjectManager(Cntx);
          solutionManagerInfo.ProjectManager.Init();
          break;
        case "ValueArc":
          solutionManagerInfo.SolutionManagerType = SolutionManagerType.ValueManager;
          solutionManagerInfo.ValueManager = new ValueManager(Cntx);
          break;
        case "Domain":
          solutionManagerInfo.SolutionManagerType = SolutionManagerType.DomainManager;
          // For example, "Domain" gives DomainManager stored as a SolutionStereotypeManager, with
          // no Init call.
          solutionManagerInfo.SolutionStereotypeManager = (SolutionStereotypeManager) new DomainManager(Cntx);
          break;
        case "Demand":
          solutionManagerInfo.SolutionManagerType = SolutionManagerType.Demand;
          solutionManagerInfo.SolutionStereotypeManager = (SolutionStereotypeManager) new DemandManager(Cntx);
          ((SolutionXmlManager) solutionManagerInfo.SolutionStereotypeManager).Init();
          break;
        case "ITPolicy":
          solutionManagerInfo.SolutionManagerType = SolutionManagerType.ITPolicy;
          solutionManagerInfo.SolutionStereotypeManager = (SolutionStereotypeManager) new ITPolicyManager(Cntx);
          ((SolutionXmlManager) solutionManagerInfo.SolutionStereotypeManager).Init();
          break;
        case "ServiceProduct":
          solutionManagerInfo.SolutionManagerType = SolutionManagerType.ServiceProductManager;
          solutionManagerInfo.SolutionStereotypeManager = (SolutionStereotypeManager) new ServiceProductManager(Cntx);
          break;
        case "ICTObject":
          solutionManagerInfo.SolutionManagerType = SolutionManagerType.ICTObjectManager;
          solutionManagerInfo.SolutionStereotypeManager = (SolutionStereotypeManager) new ICTObjectManager(Cntx);
          break;
        case "OrgaUnit":
          solutionManagerInfo.SolutionManagerType = SolutionManagerType.OrganizationManager;
          solutionManagerInfo.SolutionStereotypeManager = (SolutionStereotypeManager) new OrgaUnitManager(Cntx);
          break;
        case "Feature":
          solutionManagerInfo.SolutionManagerType = SolutionManagerType.FeatureManager;
          solutionManagerInfo.FeatureManager = new FeatureManager(Cntx);
          ((SolutionXmlManager) solutionManagerInfo.FeatureManager).Init();
          break;
        default:
          // The info object built so far is discarded, so callers must handle a null result.
          return (SolutionManagerInfo) null;
      }
      return solutionManagerInfo;
    }
  }
}
