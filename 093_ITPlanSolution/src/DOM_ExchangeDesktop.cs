/*
 * Shows two domains side by side in a matrix for one object type and lets the user move or copy
 * objects between them. The column at iStartCol is the base (left) domain and the next column is
 * the exchange domain named in the context. Row 0 holds the headers, row 1 the primary objects
 * linked through their own Domain relation, and row 2 the associated objects held in the domain's
 * association relation. OnGetData stores the domains, object type and column offset in fields that
 * OnExecuteAction, OnMoveItem and OnDetachInstance read later, so it must run first. The Align,
 * Join and Squeeze toggles persist between loads and drive the layout.
 */
using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class DOM_ExchangeDesktop : AlfaExecutable
  {
    /// <summary>
    /// Layout toggles flipped by OnExecuteAction and applied on the next OnGetData. Join and
    /// Squeeze only take effect together with Align.
    /// </summary>
    private bool bAlign;
    private bool bJoin;
    private bool bSqueeze;

    /// <summary>
    /// Set on every load. The right domain is Empty when the context names no exchange domain or
    /// names the base domain itself.
    /// </summary>
    private AlfaReference leftDomain = AlfaReference.Empty;
    private AlfaReference rightDomain = AlfaReference.Empty;

    private DomainManager mngr;
    /// <summary>
    /// Set to 0 when the matrix has no label column, or 1 when column 0 holds the Primary and
    /// Associated labels.
    /// </summary>
    private int iStartCol;
    /// <summary>
    /// Class name of the objects being exchanged, read from the context. While it is empty, no
    /// matrix content is built.
    /// </summary>
    private string objectType = "";


    public DOM_ExchangeDesktop()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaMatrix anObject)
    {
      try
      {
        mngr = new DomainManager(Cntx);

        SetButtons(anObject);

        leftDomain = anObject.BaseReference;
        rightDomain = Cntx.GetRefValue(anObject.ContextReference, "ExchangeDomain");

        // Comparing a domain with itself is treated as having no right-hand domain.
        if (rightDomain.Equals(leftDomain))
        {
          rightDomain = AlfaReference.Empty;
        }

        objectType = Cntx.GetStrValue(anObject.ContextReference, "ObjectType");

        if (objectType == "")
        {
          return;
        }

        AlfaDataSet leftDs = mngr.GetDomainObjectsDataSet(leftDomain, objectType, null, null);
        AlfaDataSet rightDs = null;

        if (!rightDomain.IsEmpty)
        {
          rightDs = mngr.GetDomainObjectsDataSet(rightDomain, objectType, null, null);
        }

        // Without a left data set nothing is drawn, even if the right domain has objects.
        if (leftDs == null)
        {
          return;
        }

        // The stereotype of the left domain decides whether associated objects are shown, for both
        // columns.
        ArtifactStereotype stereo = mngr.GetObjectStereotype(leftDomain);

        if (stereo == null)
        {
          anObject.CaptionBarString = SolTr.Translate("The domain stereotype does not exist.");
          anObject.CaptionBarType = CaptionBarType.Error;
          return;
        }

        AlfaMatrixItem item = null;

        // Without associated objects, or for FunctionalModule, there are only the two domain
        // columns, starting at 0. Otherwise column 0 carries the row labels and the domains start
        // at column 1.
        if (!stereo.GetBoolProperty("AllowAssociatedObjects") || objectType == "FunctionalModule")
        {
          anObject.MatrixSize = new Size(3, 2);
          iStartCol = 0;
        }
        else
        {
          anObject.MatrixSize = new Size(3, 3);
          iStartCol = 1;

          item = anObject.CreateItem(1, 0, SolTr.Translate("Primary"));
          item = anObject.CreateItem(2, 0, SolTr.Translate("Associated"));
        }

        string name = Cntx.GetStrValue(leftDomain, "Name");
        AlfaRefImage ri = new AlfaRefImage(leftDomain, name);
        item = anObject.CreateItem(0, iStartCol, ri);

        if (!rightDomain.IsEmpty)
        {
          name = Cntx.GetStrValue(rightDomain, "Name");
          ri = new AlfaRefImage(rightDomain, name);
          item = anObject.CreateItem(0, iStartCol + 1, ri);
        }

        {
          // Primary objects go to row 1 and all others to row 2 with a grey background.
          // Non-primary rows are skipped when the stereotype disallows associated objects. Every
          // left item can be dragged.
          AlfaDataSet ds = leftDs;

          for (int i = 0; i < ds.Count; i++)
          {
            string category = ds[i].Category;
            ri = ds.GetRefImage(i, " ");
            int row = 1;

            if (category != "Primary")
            {
              row = 2;
              if (!stereo.GetBoolProperty("AllowAssociatedObjects"))
              {
                continue;
              }
            }

            item = anObject.CreateItem(row, iStartCol, ri);
            item.CanDrag = true;

            if (category != "Primary")
            {
              item.BColor = Color.Gainsboro;
            }
          }
        }

        if (rightDs != null)
        {
          // Right-hand items can be dragged only when the user has edit rights on the right
          // domain.
          bool hasLocks = Cntx.RightsManager.HasEditRights(rightDomain);

          AlfaDataSet ds = rightDs;

          for (int i = 0; i < ds.Count; i++)
          {
            string category = ds[i].Category;
            ri = ds.GetRefImage(i, " ");
            int row = 1;

            if (category != "Primary")
            {
              row = 2;
              if (!stereo.GetBoolProperty("AllowAssociatedObjects"))
              {
                continue;
              }
            }

            item = anObject.CreateItem(row, iStartCol + 1, ri);
            item.CanDrag = hasLocks;

            if (category != "Primary")
            {
              item.BColor = Color.Gainsboro;
            }
          }
        }

        anObject.FixedColCount = 0;
        
        MatrixUtil mu = new MatrixUtil();

        // Join is applied only while Align is on, and Squeeze is passed on to the join.
        if (bAlign)
        {
          mu.OptimizeLayoutHor(anObject, "Image");

          if (bJoin)
          {
            mu.JoinItemsHor(anObject, bSqueeze);
          }
        }

        anObject.CaptionBarString = SolTr.Translate("Click the Action menu or use drag-and-drop to move objects between domains.");
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // The toggles keep Squeeze ⇒ Join ⇒ Align. Example: turning Squeeze on sets all three,
        // turning Align off clears all three, and turning Join off also clears Squeeze.
        switch (anInfo.Name)
        {
          case "Align":
            bAlign = !bAlign;
            if (!bAlign)
            {
              bJoin = false;
              bSqueeze = false;
            }
            break;
          case "Join":
            bJoin = !bJoin;
            if (bJoin)
            {
              bAlign = true;
            }
            else
              bSqueeze = false;
            break;
          case "Squeeze":
            bSqueeze = !bSqueeze;
            if (bSqueeze)
            {
              bAlign = true;
              bJoin = true;
            }
            break;
          case "MoveAllRight":
            {
              // Nothing happens unless both domains are set, which requires the exchange domain to
              // differ from the base domain.
              if (leftDomain.IsEmpty || rightDomain.IsEmpty)
              {
                return;
              }

              if (!Cntx.RightsManager.HasEditRights(rightDomain))
              {
                throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to edit the selected domain."));
              }

              // Each primary object's Domain link is moved from left to right. When the
              // association relation name is non-empty, every associated object is moved as well.
              string rel = GetAssocRelation();

              AlfaRefArray objOfThisType = GetPrimaryObjects(leftDomain, objectType);

              int i;
              for (i = 0; i < objOfThisType.Count; i++)
              {
                Cntx.RemoveRelation(objOfThisType[i], "Domain", leftDomain);
                Cntx.AddRelation(objOfThisType[i], "Domain", rightDomain);
              }

              if (rel != "")
              {
                objOfThisType = Cntx.GetRefArrayValue(leftDomain, rel);

                for (i = 0; i < objOfThisType.Count; i++)
                {
                  Cntx.RemoveRelation(leftDomain, rel, objOfThisType[i]);
                  Cntx.AddRelation(rightDomain, rel, objOfThisType[i]);
                }
              }

              break;
            }
          case "MoveAllLeft":
            {
              if (leftDomain.IsEmpty || rightDomain.IsEmpty)
              {
                return;
              }

              if (!Cntx.RightsManager.HasEditRights(rightDomain))
              {
                throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to edit the selected domain."));
              }

              // This direction always uses AssociatedObjects as the association relation, so the
              // empty-name check below always passes.
              string rel = "AssociatedObjects";

              AlfaRefArray objOfThisType = GetPrimaryObjects(rightDomain, objectType);

              for (int i = 0; i < objOfThisType.Count; i++)
              {
                Cntx.RemoveRelation(objOfThisType[i], "Domain", rightDomain);
                Cntx.AddRelation(objOfThisType[i], "Domain", leftDomain);
              }

              if (rel != "")
              {
                objOfThisType = Cntx.GetRefArrayValue(rightDomain, rel);

                for (int i = 0; i < objOfThisType.Count; i++)
                {
                  Cntx.RemoveRelation(rightDomain, rel, objOfThisType[i]);
                  Cntx.AddRelation(leftDomain, rel, objOfThisType[i]);
                }
              }

              break;
            }
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
    public virtual void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (rightDomain.IsEmpty)
        {
          return;
        }

        // anInfo's Row and Column give the source cell, and the drop argument's Row and Column
        // give the target. Drags from the header row and drops onto the same cell are refused.
        AlfaActionDropInfo info = (AlfaActionDropInfo)anInfo.Argument;

        if (anInfo.Row == 0 || (info.Column == anInfo.Column && info.Row == anInfo.Row))
        {
          throw new AlfaSolutionException(SolTr.Translate("Invalid operation."));
        }

        int fromRow = anInfo.Row;
        int toRow = info.Row;

        int fromCol = anInfo.Column;
        int toCol = info.Column;

        AlfaReference cls = anInfo.Reference;

        string rel = GetAssocRelation();

        AlfaReference menuDom = AlfaReference.Empty;
        AlfaReference mouseDom = AlfaReference.Empty;

        // The column at iStartCol maps to the left domain, and any other column maps to the right
        // domain.
        if (fromCol == iStartCol)
        {
          menuDom = leftDomain;
        }
        else
        {
          menuDom = rightDomain;
        }

        if (toCol == iStartCol)
        {
          mouseDom = leftDomain;
        }
        else
        {
          mouseDom = rightDomain;
        }

        bool hasLocks = Cntx.RightsManager.HasEditRights(rightDomain);

        // Within one domain, a drag from row 1 to row 2 turns a primary object into an associated
        // one, and a drag from row 2 to row 1 does the reverse. Any other same-domain drop does
        // nothing.
        if (mouseDom.Equals(menuDom))
        {
          if (fromRow == 1 && toRow == 2)
          {
            Cntx.RemoveRelation(cls, "Domain", mouseDom);
            Cntx.AddRelation(mouseDom, rel, cls);
          }
          if (fromRow == 2 && toRow == 1)
          {
            Cntx.RemoveRelation(mouseDom, rel, cls);
            Cntx.AddRelation(cls, "Domain", mouseDom);
          }

          return;
        }

        // Refuses a drop that would list the object twice in the target domain, either as primary
        // or as associated.
        if (GetPrimaryObjects(mouseDom, objectType).Contains(cls))
        {
          throw new AlfaSolutionException(SolTr.Translate("The object has already been included as a primary object in the target domain."));
        }

        if (Cntx.GetRefArrayValue(mouseDom, rel).Contains(cls))
        {
          throw new AlfaSolutionException(SolTr.Translate("The object has already been included as an associated object in the target domain."));
        }

        // Primary to primary replaces the object's Domain link on the source with one on the
        // target.
        if (fromRow == 1 && toRow == 1)
        {
          Cntx.RemoveRelation(cls, "Domain", menuDom);
          Cntx.AddRelation(cls, "Domain", mouseDom);
        }
        // Requires edit rights on the right domain. A copy keeps the source Domain link, while a
        // move removes it before adding the object to the target's association relation.
        if (fromRow == 1 && toRow == 2)
        {
          if (!hasLocks)
          {
            throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to edit the selected domain."));
          }
          if (!info.Copy)
          {
            Cntx.RemoveRelation(cls, "Domain", menuDom);
          }
          Cntx.AddRelation(mouseDom, rel, cls);
        }
        // Edit rights are checked only when not copying, because only then is the source
        // association removed.
        if (fromRow == 2 && toRow == 1)
        {
          if (!info.Copy)
          {
            if (!hasLocks)
            {
              throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to edit the selected domain."));
            }
            Cntx.RemoveRelation(menuDom, rel, cls);
          }
          Cntx.AddRelation(cls, "Domain", mouseDom);
        }
        // Associated to associated needs edit rights, and a move also removes the object from the
        // source's association.
        if (fromRow == 2 && toRow == 2)
        {
          if (!hasLocks)
          {
            throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to edit the selected domain."));
          }
          if (!info.Copy)
          {
            Cntx.RemoveRelation(menuDom, rel, cls);
          }
          Cntx.AddRelation(mouseDom, rel, cls);
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaReference cls = anInfo.Reference;

        string rel = GetAssocRelation();

        AlfaReference sourceDom = AlfaReference.Empty;

        // The column picks the domain, and detaching from the right domain needs edit rights. Row
        // 1 removes the object's Domain link, and any other row removes it from the domain's
        // association relation.
        if (anInfo.Column == iStartCol)
        {
          sourceDom = leftDomain;
        }
        else
        {
          if (!Cntx.RightsManager.HasEditRights(rightDomain))
          {
            throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to edit the selected domain."));
          }
          sourceDom = rightDomain;
        }

        if (anInfo.Row == 1)
        {
          Cntx.RemoveRelation(cls, "Domain", sourceDom);
        }
        else
        {
          Cntx.RemoveRelation(sourceDom, rel, cls);
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Mirrors the toggles on their buttons. With Join on the view is read-only. Otherwise edit
    /// mode is set only with rights on the left domain, and without them ViewMode is left
    /// unchanged.
    /// </summary>
    protected void SetButtons(AlfaPresentationObject anObject)
    {
      anObject.SetButtonCheckState("Align", bAlign);
      anObject.SetButtonCheckState("Join", bJoin);
      anObject.SetButtonCheckState("Squeeze", bSqueeze);

      if (bJoin)
      {
        anObject.ViewMode = AppViewMode.ReadOnly;
      }
      else if (Cntx.RightsManager.HasEditRights(leftDomain))
      {
        anObject.ViewMode = AppViewMode.Edit;
      }
    }

    /// <summary>
    /// An empty result means there is no association relation, and MoveAllRight then skips the
    /// associated objects.
    /// </summary>
    private string GetAssocRelation()
    {
      if (objectType == "Functional Module")
      {
        return "";
      }

      return "AssociatedObjects";
    }

    /// <summary>
    /// Primary objects of a domain are the instances of the class whose Domain relation contains
    /// the domain reference.
    /// </summary>
    private AlfaRefArray GetPrimaryObjects(AlfaReference aDomainRef, string aClassName)
    {
      AlfaSql sql = new AlfaSql(aClassName, "");
      sql.Where = "Domain CONTAINS '" + aDomainRef + "'";

      AlfaDataSet ds = Cntx.GetDataSet(sql);
      AlfaRefArray result = ds.GetRowsReferences();

      return result;
    }
  }
}
