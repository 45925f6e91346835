/*
 * Limits the inherited portfolio graphic to the projects that are similar to the base project.
 * Init reads the portfolio, the similarity set and the statuses from the context instance. It then
 * fills semObjects with the distinct similar projects and the base project itself.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class PRJ_SimilarProjectsPortfolio : GroupObjectsPortfolioSvg
  {
    public PRJ_SimilarProjectsPortfolio()
    {
    }

    protected override void Init(AlfaPresentationBusinessGraphics anObject)
    {
      this.objectState = "";
      this.portfolioRef = cntx.GetRefValue(anObject.ContextReference, "ITPortfolio");
      string similaritiesSet = cntx.GetStrValue(anObject.ContextReference, "SimilaritiesSet");
      string statusText = cntx.GetStrValue(anObject.ContextReference, "Statuses", false);
      AlfaStrArray statuses = new AlfaStrArray();
      statuses.SetFromText(statusText);
      // Reset first, so semObjects stays empty when no similar project is found.
      this.semObjects = new AlfaRefArray();
      ProjectSimilarityHelper similarityHelper = new ProjectSimilarityHelper(cntx);
      AlfaDataSet similarityDataSet = similarityHelper.GetSimilarityDataSet(anObject.BaseReference, similaritiesSet, statuses);
      if (AlfaDataSet.IsNullOrEmpty(similarityDataSet))
      {
          return;
      }
      // There can be one row per architecture link, so duplicate references are removed before the
      // base project is adjoined.
      this.semObjects = similarityDataSet.GetRowsReferences();
      this.semObjects.RemoveDuplications();
      this.semObjects.Adjoin(anObject.BaseReference);
    }
  }
}
