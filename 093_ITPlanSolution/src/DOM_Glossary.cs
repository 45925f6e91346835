/*
 * Lists the glossary items of the base object that match the context's search string, limited to a
 * fixed number of rows, and provides actions to create or clear the glossary. Navigating from a
 * row opens the artifact the item points to instead of the item itself. OnGetData creates the
 * DomainManager that OnExecuteAction reuses, while the remote CreateGlossary entry creates its
 * own.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class DOM_Glossary : ObjectRelationDataSet
  {
    private DomainManager mngr;
    /// <summary>
    /// Passed to the query as its row limit and shown in the caption next to the number of rows
    /// found.
    /// </summary>
    private int maxRecCount = 300;

    public DOM_Glossary()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        anObject.DataSet = null;

        ReadDefinition(anObject);

        string showProps = vx.GetClassShowProps("GlossaryItem");

        AlfaStrArray showArr = new AlfaStrArray(showProps, ',');
        // Alias is adjoined to the configured show properties before they are turned back into a
        // comma list.
        showArr.Adjoin("Alias");
        showProps = showArr.ToCommaString();

        string sortProps = vx.GetClassSortProps("GlossaryItem");

        mngr = new DomainManager(Cntx);

        string pattern = Cntx.GetStrValue(anObject.ContextReference, "SearchStr");

        // The search manager adds its automatic wildcard to the raw search text before the query.
        pattern = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(pattern);

        AlfaDataSet ds = mngr.GetGlossaryDataSet(anObject.BaseReference, pattern, showProps, sortProps, maxRecCount);

        // The reference column is only needed for navigation. Removing the "GlossaryItem." prefix
        // leaves plain property names as column titles.
        ds.RemoveColumn("GlossaryItem.ArtifactReference");
        ds.Columns.RemovePrefix("GlossaryItem.");

        anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found. The limit is set to {1}."), ds.Count, maxRecCount);
        anObject.DataSet = ds;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
    public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Replaces the navigation target with the artifact the glossary item refers to.
        AlfaReference artifRef = Cntx.GetRefValue(anInfo.Reference, "ArtifactReference");
        anInfo.Reference = artifRef;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        switch (anInfo.Name)
        {
          // Creating refreshes the list and shows a message. Clearing sets neither, and other
          // actions go to the base class.
          case "CreateGlossary":
            mngr.CreateGlossary(anObject.BaseReference);
            anInfo.NextOperation = ButtonOperation.Refresh;
            anInfo.Message = SolTr.Translate("The glossary has been created/updated.");
            break;
          case "ClearGlossary":
            mngr.ClearGlossary(anObject.BaseReference);
            break;
          default:
            base.OnExecuteAction(anObject, anInfo);
            break;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Remote entry point: the arguments are read as the architecture reference, and any failure is
    /// passed on to the caller.
    /// </summary>
    public void CreateGlossary(AlfaRPCObject rpcObject)
    {
      try
      {
        AlfaReference architecture = new AlfaReference(rpcObject.Args);

        mngr = new DomainManager(Cntx);
        mngr.CreateGlossary(architecture);
      }
      catch
      {
        throw;
      }
    }
  }
}
