/*
 * Lists domains for a presentation object and keeps the domain hierarchy consistent when domains
 * are created, added, deleted or detached. When the base object is itself a domain, the list shows
 * the domains that belong to it. Otherwise it shows the owner-less domains, limited by the user's
 * mandate mask. OnGetData caches the base class name, creates the DomainManager and configures the
 * buttons on its first call, and the later handlers branch on that cached state, so it is expected
 * to run first. Parent/child links go through the ConsistsOf relation, and when the manager
 * reports stereotypes, allowed child stereotypes are checked against it. Failures are recorded on
 * the object's error state rather than rethrown.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class DOM_DomainsDataSet : ObjectRelationDataSet
  {
    /// <summary>
    /// Stays null until the first OnGetData call, and its null value is also how that first call is
    /// detected.
    /// </summary>
    private DomainManager domMngr;
    /// <summary>
    /// Cached class name of the base reference: "Domain" selects sub-domain mode in every handler,
    /// and any other value selects root-domain mode.
    /// </summary>
    private string baseClassName = "";

    public DOM_DomainsDataSet()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Runs once per handler instance, so the class name, manager and button setup are reused
        // on later refreshes.
        if (domMngr == null)
        {
          baseClassName = Cntx.GetClassName(anObject.BaseReference);
          domMngr = new DomainManager(Cntx);
          EnableButtons(anObject);
        }

        ReadDefinition(anObject);

        // Cleared before querying so that, if an exception is thrown below, the object keeps no
        // data set instead of the previous one.
        anObject.DataSet = null;

        string showProps = vx.GetClassShowProps("Domain");
        string sortProps = vx.GetClassSortProps("Domain");

        // An empty configured sort falls back to sorting by level number, then by name.
        if (sortProps == "")
        {
          sortProps = "LevelIDNum,Name";
        }

        // LevelIDNum is queried so it can be sorted on, but it is kept out of the visible column
        // infos built below. ReviseProperties may rewrite all three values.
        AlfaStrArray exclCols = new AlfaStrArray("LevelIDNum");
        (showProps, sortProps, exclCols) = ReviseProperties(showProps, sortProps, exclCols);

        AlfaDataSet ds = null;

        // In sub-domain mode the query selects domains whose BelongsTo contains the base domain,
        // with no mandate filter. In root mode it selects domains with no owner, restricted by the
        // user's mandate mask.
        if (baseClassName == "Domain")
        {
          AlfaSql sql = new AlfaSql("Domain", showProps, sortProps);
          sql.Where = "BelongsTo Contains '" + anObject.BaseReference + "'";
          ds = Cntx.GetDataSet(sql);
        }
        else
        {
          AlfaSql sql = new AlfaSql("Domain", showProps, sortProps);
          sql.Where = "BelongsTo IS NULL";
          sql.Mandates = Cntx.UserMandateMask;
          ds = Cntx.GetDataSet(sql);
        }

        // Column infos follow the show-property order, and each column's index is looked up by
        // name in the returned data set.
        AlfaStrArray showStrings = new AlfaStrArray(showProps, ',');
        ds.Info = new AlfaDataSetInfo();
        ds.Info.FixedColCount = vx.NumberOfFixedColumns;

        for (int i = 0; i < showStrings.Count; i++)
        {
          if (!exclCols.Contains(showStrings[i]))
          {
            string propAlias = vx.GetClassPropertyAlias("Domain", showStrings[i]);
            int defWidth = GetDataSetColDefaultWidth("Domain", showStrings[i]);
            ds.Info.CreateColInfo(Tr.Translate(propAlias), ds.Columns.IndexOf(showStrings[i]), defWidth);
          }
        }

        // Rewrites the Stereotype column values into their translated display form.
        CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");

        anObject.DataSet = ds;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // In sub-domain mode the new domain is linked under the base domain via ConsistsOf and
        // takes over the base domain's mandates. In root mode only the stereotype is applied.
        if (baseClassName == "Domain")
        {
          string stereotype = "";
          // ParseClassName fills the stereotype through the ref argument. It stays empty when the
          // class name carries none, and then SetStereotypeAndID is skipped.
          AlfaClass.ParseClassName(anInfo.ClassName, ref stereotype);

          Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
          int mandates = Cntx.ModelSource.GetInstanceMandates(anObject.BaseReference);
          anInfo.Instance.Mandates = mandates;

          if (!string.IsNullOrEmpty(stereotype))
          {
            anInfo.Instance.SetStereotypeAndID(stereotype);
          }
        }
        else
        {
          string stereotype = "";
          AlfaClass.ParseClassName(anInfo.ClassName, ref stereotype);

          if (!string.IsNullOrEmpty(stereotype))
          {
            anInfo.Instance.SetStereotypeAndID(stereotype);
          }
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      AlfaClass cls = Cntx.FindClassById(anObject.BaseReference.ClassId);

      // The import action is handled before any class check and ends the call.
      if (anInfo.Name == "ImportCapabilityMap")
      {
        CapabilityManager cpbMngr = new CapabilityManager(Cntx);
        cpbMngr.ImportCapabilityMap(anInfo.Reference);
        return;
      }

      // Enable-check pass: if the selected domain already has an owner, an ActionEnableException
      // carrying a question about changing the owner is thrown. Otherwise nothing is changed. The
      // relation is only added in a call where EnableAction is false.
      if (cls.Name.Equals("Domain") && anInfo.EnableAction)
      {
        if (!Cntx.GetRefValue(anInfo.Reference, "BelongsTo").IsEmpty)
        {
          throw new ActionEnableException(string.Format(SolTr.Translate("Would you like to change the owner of the selected {0}?"), Tr.TranslateMM(CommonUtil.GetClassTrCaption(Cntx, anObject.BaseReference))));
        }
        return;
      }

      try
      {
        if (cls.Name.Equals("Domain"))
        {
          // Collects every domain reached from the base domain along BelongsTo, which covers its
          // owners up the chain. If the selected domain is among them, the link would form a
          // cycle. Example: A owns B, and adding A under B finds A in B's chain.
          if (((ArrayList)Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo")).Contains(anInfo.Reference))
          {
            throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the domain model hierarchy. Please select a subordinate domain."));
          }

          // With stereotypes defined, the child's stereotype must be one of the sub-stereotypes
          // allowed for the parent's stereotype.
          if (domMngr.HasStereotypes)
          {
            string parentStereo = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
            string childStereo = Cntx.GetStrValue(anInfo.Reference, "Stereotype");

            if (!domMngr.GetSubStereotypeNames(parentStereo).Contains(childStereo))
            {
              throw new AlfaSolutionException(SolTr.Translate("A domain of this stereotype cannot be added to the selected domain."));
            }
          }

          Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
    public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // A domain referenced by any FunctionalModule, or owning any domain, is refused by
        // recording an error. An empty show-property list is enough because only the row count is
        // used.
        AlfaSql sql = new AlfaSql("FunctionalModule", "");
        sql.Where = "Domain Contains '" + anInfo.Reference + "'";

        if (Cntx.GetDataSet(sql).Count != 0)
        {
          throw new AlfaSolutionException(SolTr.Translate("The domain contains functional modules and therefore cannot be deleted."));
        }

        sql = new AlfaSql("Domain", "");
        sql.Where = "BelongsTo Contains '" + anInfo.Reference + "'";

        if (Cntx.GetDataSet(sql).Count != 0)
        {
          throw new AlfaSolutionException(SolTr.Translate("The domain contains sub-domains and cannot be deleted."));
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        string stereotype = Cntx.GetStrValue(anInfo.Reference, "Stereotype");
        // Without stereotypes any domain may be detached. With stereotypes, only domains whose
        // stereotype is a root stereotype may be detached.
        if (domMngr.HasStereotypes && !domMngr.GetRootStereotypeNames().Contains(stereotype))
        {
          throw new AlfaSolutionException(SolTr.Translate("A domain of this stereotype cannot be detached from the selected domain."));
        }

        Cntx.RemoveRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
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
        // After numbering, the list is refreshed and a confirmation message is set. Every other
        // action goes to the base class.
        if (anInfo.Name == "NumerateCapabilities")
        {
          CapabilityManager cpbMngr = new CapabilityManager(Cntx);
          cpbMngr.NumerateCapabilities();
          anInfo.NextOperation = ButtonOperation.Refresh;
          anInfo.Message = SolTr.Translate("The business capabilities have been enumerated.");
        }
        else
        {
          base.OnExecuteAction(anObject, anInfo);
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Hides the import button from non-master users. It then sets the create and move buttons to
    /// offer exactly the stereotypes allowed at this level, with their translated captions joined
    /// into the button text.
    /// </summary>
    private void EnableButtons(AlfaPresentationObject anObject)
    {
      AlfaButton but = anObject.FindButtonByName("ImportCapabilityMap");
      if (but != null && !Cntx.ModelSource.User.IsMaster)
      {
        but.Visible = false;
      }

      if (baseClassName == "Domain")
      {
        // Without stereotypes, the create and move buttons keep their default settings.
        if (!domMngr.HasStereotypes)
        {
          return;
        }

        string objStereo = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
        ArtifactStereotypeArray childs = domMngr.GetSubStereotypes(objStereo);

        // A stereotype with no allowed children leaves nothing to create or move here, so both
        // buttons are disabled.
        if (childs.Count == 0)
        {
          anObject.EnableButton("CreateDomain", false);
          anObject.EnableButton("MoveDomain", false);
          return;
        }

        string captions = "";
        AlfaStrArray stereotypes = new AlfaStrArray();

        // Builds the caption text and the stereotype names in the same order. Example: children
        // captioned X and Y give "X, Y", so the button reads "Create New X, Y ...".
        for (int i = 0; i < childs.Count; i++)
        {
          if (captions != "")
          {
            captions += ", ";
          }

          captions += Tr.TranslateMM(childs[i].Caption);
          stereotypes.Add(childs[i].Name);
        }

        but = anObject.FindButtonByName("CreateDomain");

        if (but != null)
        {
          but.ClassName = "Domain";
          but.Stereotypes.Set(stereotypes);
          but.Caption = string.Format(SolTr.Translate("Create New {0} ..."), captions);
        }

        but = anObject.FindButtonByName("MoveDomain");
        if (but != null)
        {
          but.ClassName = "Domain";
          but.Stereotypes.Set(stereotypes);
          but.Caption = string.Format(SolTr.Translate("Move the Existing {0} Here..."), captions);
        }

        return;
      }
      else
      {
        // In root mode only the create button is set up, offering every stereotype the manager
        // knows. The move button is left untouched.
        but = anObject.FindButtonByName("CreateDomain");

        if (but != null)
        {
          but.ClassName = "Domain";
          AlfaStrArray stereotypes = new AlfaStrArray();

          string captions = "";

          for (int i = 0; i < domMngr.Stereotypes.Count; i++)
          {
            if (captions != "")
            {
              captions += ", ";
            }

            captions += Tr.TranslateMM(domMngr.Stereotypes[i].Caption);
            stereotypes.Add(domMngr.Stereotypes[i].Name);
          }

          but.Stereotypes.Set(stereotypes);
          but.Caption = string.Format(SolTr.Translate("Create New {0} ..."), captions);
        }
      }
    }
  }
}
