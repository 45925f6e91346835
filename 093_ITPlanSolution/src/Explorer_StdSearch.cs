/*
 * Serves a search-results view inside an explorer. It fetches the parent explorer's search result,
 * shows its data set with a found-count caption, and rebuilds the presentation definition so that
 * only navigable artifact classes appear as items. Navigating an explorer node starts a new search
 * through the same parent explorer.
 */
using System;

using QuanoLix;
using AlfaCore;

using PrideRen;


namespace ITPlanSolution
{
  [AlfaClass("ViewHandler")]
  public class Explorer_StdSearch : AlfaExecutable
  {
    public Explorer_StdSearch ()
    {
    }

    [AlfaMethod("ViewHandler", "OnEnterView")]
    public virtual void OnEnterView (IAlfaView aView)
    {
    }

    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public virtual void OnGetSearchDataSet (AlfaPresentationDataSet anObject)
    {
      try
      {
        // Cleared first so that an early return or an exception leaves the view without a data set
        // rather than keeping one from before.
        anObject.DataSet = null;

        AlfaPresentationExplorer pn = anObject.GetParentExplorer();
        if (pn is null)
          return;

        ExplorerSearchResult res = pn.GetSearchResult(anObject.View);
        // A null result, a missing data set and zero rows all show the same caption, and no items
        // are built.
        if (res is null || res.DataSet is null || res.DataSet.Count == 0)
        {
          anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
          return;
        }

        anObject.DataSet = res.DataSet;
        anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), res.DataSet.Count);

        InitPresentationObject(anObject, res.Classes);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
        anObject.CaptionBarString = e.Message;
      }
    }

    [AlfaMethod("ViewHandler", "OnNavigateToExplorerNode")]
    public virtual void OnNavigateToExplorerNode (AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaPresentationExplorer pn = anObject.GetParentExplorer();
        if (pn is null)
          return;

        pn.StartSearch(anInfo);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
        anObject.CaptionBarString = e.Message;
      }
    }

    /// <summary>
    /// Assigns the object a copy of its definition with the item list emptied, then adds one
    /// navigable item per accepted class name.
    /// </summary>
    protected void InitPresentationObject (AlfaPresentationObject anObject, AlfaStrArray aClassNames)
    {
      AlfaPresentationDef srcpo_def = anObject.ObjectDef;
      AlfaPresentationDef po_def = Cntx.ModelSource.ViewManager.CopyPresentationDef(srcpo_def);
      po_def.Items.Clear();

      anObject.ObjectDef = po_def;

      for (int i = 0; i < aClassNames.Count; i++)
      {
        if (Cntx.ModelSource.Solution.IsClassExcluded(aClassNames[i]))
          continue;

        AlfaClass c = Cntx.ModelSource.FindClassByName(aClassNames[i]);
        // A class is skipped when the solution excludes it, when it is unknown, when it does not
        // derive from "Artifact", or when its navigation view cannot be found.
        if (c is null || !c.HasParent("Artifact"))
          continue;

        string prf = "";
        (AlfaViewType aNavViewType, string aNavigationViewName) = Cntx.ModelSource.Solution.GetClassNavigationView(aClassNames[i]);

        // Object and table views also supply the preview profile, and a program view only has to
        // exist. Other view types pass with an empty preview.
        if (aNavViewType == AlfaViewType.ObjectView || aNavViewType == AlfaViewType.TableView)
        {
          AlfaObjectViewDef ovDef = Cntx.ModelSource.ViewManager.GetObjectViewDef(aNavigationViewName);
          if (ovDef is null)
            continue;

          prf = ovDef.Profile;
        }

        if (aNavViewType == AlfaViewType.Program)
        {
          if (Cntx.ModelSource.ViewManager.GetGuidedDataViewDef(aNavigationViewName) is null)
            continue;
        }

        AlfaPresentationItemDef itdef = new AlfaPresentationItemDef(aClassNames[i]);
        po_def.Items.Add(itdef);
        itdef.CanNavigate = true;
        itdef.Preview = prf;
        itdef.NavigatorView = AlfaObjectDef.CreateViewLink(aNavViewType, aNavigationViewName);
      }
    }
  }
}
