/*
 * Chooses the demands shown in a portfolio graphic for the similarity view. Init resets the object
 * state and reads the portfolio objects and the ITPortfolio reference from the context. It then
 * narrows the objects to demands linked through DemandArch to those of the base object's
 * architecture elements whose class is in SimilaritiesSet, optionally filtered by status.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution {
  [AlfaClass( "PresentationObjectHandler" )]
  public class DEM_SimilarDemandsPortfolioSvg : GroupObjectsPortfolioSvg {

    public DEM_SimilarDemandsPortfolioSvg() {
    }

    protected override void Init( AlfaPresentationBusinessGraphics anObject ) {

      objectState = "";

      semObjects = GetPortfolioObjects( anObject );

      portfolioRef = Cntx.GetRefValue( anObject.ContextReference, "ITPortfolio" );

      string sSimilaritiesSet = ( string )Cntx.GetStrValue( anObject.ContextReference, "SimilaritiesSet" );
      // With no similarity set, only the base object is shown.
      if ( sSimilaritiesSet == "" ) {
        semObjects = new AlfaRefArray( anObject.BaseReference );
        return;
      }

      string sStatuses = ( string )Cntx.GetStrValue( anObject.ContextReference, "Statuses", false );
      AlfaStrArray asaStatuses = new AlfaStrArray();
      asaStatuses.SetFromText( sStatuses );

      sSimilaritiesSet = sSimilaritiesSet.Replace( "Organization", "OrgaUnit" );
      AlfaStrArray asaSimilaritiesSets = new AlfaStrArray();
      asaSimilaritiesSets.SetFromText( sSimilaritiesSet );

      // select all elements in the current descedants of the selected object.
      AlfaRefArray araArchitecturElements = DemandManager.GetArchitectureElements( Cntx, anObject.BaseReference );
      for (int i = araArchitecturElements.Count - 1; i >= 0; i--) {
        AlfaReference aElementRef = (AlfaReference) araArchitecturElements[i];
        string sClassName = Cntx.GetClassName(aElementRef);
        if (asaSimilaritiesSets.IndexOf(sClassName) == -1) {
          araArchitecturElements.RemoveAt(i);
        }
      }

      // If no element matches, semObjects keeps the value returned by GetPortfolioObjects.
      if (araArchitecturElements.Count == 0) {
        return;
      }

      AlfaSql anSql = new AlfaSql( "Demand", "" );
      anSql.UniqueRows = true;
      anSql.Join = "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR";
      anSql.Where = "(AND ";
      anSql.Where = anSql.Where + "DemandArch.Object CONTAINSOR '" + araArchitecturElements.ToCommaString() + "'";
      if ( asaStatuses.Count > 0 )
      {
        anSql.Where = anSql.Where + " Demand.Status IN " + asaStatuses.ToString_NativeSql();
      }
      anSql.Where += ")";

      AlfaDataSet ads = Cntx.GetDataSet( anSql );
      // Unlike the data set handler, this does not remove the base object's own reference.
      semObjects = ads.GetRowsReferences();
      semObjects.RemoveDuplications();
    }

  }
}
